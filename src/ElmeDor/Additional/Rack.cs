/*
 * Plain property container for a rack's name, size and view, all held as strings that start null.
 */
namespace ElmeDor.Additional
{
    public class Rack
    {
        public string Rackname { get; set; }
        public string Height { get; set; }
        public string Width { get; set; }
        public string Depth { get; set; }
        public string View { get; set; }

        public Rack() { }
    }
}
