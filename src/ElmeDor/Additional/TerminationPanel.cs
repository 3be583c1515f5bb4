/*
 * Plain property container for a termination panel. Unlike PatchPanel it keeps its connectors as a
 * list of strings, which starts null like every other field.
 */
using System.Collections.Generic;

namespace ElmeDor.Additional
{
    public class TerminationPanel
    {
        public string Sysname { get; set; }
        public List<string> Connectors { get; set; }
        public string A { get; set; }
        public string B { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string Depth { get; set; }
        public string Number { get; set; }

        public TerminationPanel() { }
    }
}
