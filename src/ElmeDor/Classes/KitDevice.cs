namespace ElmeDor.Classes
{
    /// <summary>
    /// A device in a kit.
    /// </summary>
    public class KitDevice
    {
        public string ID { get; set; }
        public string KitID { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Quantity { get; set; }
    }
}
