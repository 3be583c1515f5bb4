namespace ElmeDor.Classes
{
    /// <summary>
    /// Two devices that can replace each other.
    /// </summary>
    public class Analog
    {
        public string Manufacturer1 { get; set; }
        public string Model1 { get; set; }
        public string Manufacturer2 { get; set; }
        public string Model2 { get; set; }
    }
}
