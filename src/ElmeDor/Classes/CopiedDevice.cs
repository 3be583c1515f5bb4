namespace ElmeDor.Classes
{
    /// <summary>
    /// A device (or option) that a merge copied into a database.
    /// </summary>
    public class CopiedDevice
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }

        public CopiedDevice(string manufacturer, string model)
        {
            Manufacturer = manufacturer;
            Model = model;
        }
    }
}
