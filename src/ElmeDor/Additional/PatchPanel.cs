/*
 * Plain property container for a patch panel. Every field, including quantity, size and number, is
 * a string, and the constructor sets nothing, so all start null.
 */
namespace ElmeDor.Additional
{
    public class PatchPanel
    {
        public string Sysname { get; set; }
        public string Connector { get; set; }
        public string Quantity { get; set; }
        public string A { get; set; }
        public string B { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Depth { get; set; }
        public string Number { get; set; }

        public PatchPanel() { }
    }
}
