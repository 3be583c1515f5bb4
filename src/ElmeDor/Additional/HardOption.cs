/*
 * Plain property container for a hardware option of a given manufacturer and model, with its own
 * input, output and power strings.
 */
namespace ElmeDor.Additional
{
    public class HardOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OptName { get; set; }

        public string Comment { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public string Power { get; set; }

        public HardOption() { }
    }
}
