/*
 * Plain container of strings describing a connector at a named system and location; the
 * constructor sets every field to an empty string.
 */
namespace ElmeDor.Additional
{
    public class ConnectorInfo
    {
        public string Sysname { get; set; }
        public string Location { get; set; }
        public string Connector { get; set; }
        public string Description { get; set; }
        public string Model { get; set; }

        public ConnectorInfo()
        {
            Sysname = ""; Location = ""; Connector = ""; Description = ""; Model = "";
        }
    }
}
