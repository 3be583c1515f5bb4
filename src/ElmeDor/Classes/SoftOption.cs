namespace ElmeDor.Classes
{
    /// <summary>
    /// A software option of a device, the sibling of ElmeDor.Additional.HardOption.
    /// </summary>
    public class SoftOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OptName { get; set; }
        public string Comment { get; set; }
    }
}
