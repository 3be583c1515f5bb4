namespace ElmeDor.Classes
{
    /// <summary>
    /// An additional item in a kit.
    /// </summary>
    public class KitAdditional
    {
        public string ID { get; set; }
        public string KitID { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
    }
}
