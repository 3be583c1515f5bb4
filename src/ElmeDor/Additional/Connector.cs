/*
 * Holds one parsed connector entry: layer name, quantity or range text, connector type,
 * description, and drawing state.
 */
namespace ElmeDor.Additional
{
    public class Connector
    {
        public string Layer { get; set; }
        public string Quantity { get; set; }
        public string ConnectorInfo { get; set; }
        public string Description { get; set; }
        public bool Visible { get; set; }
        public double ConnectorY { get; set; }
        public int Index { get; set; }
        public bool IsEmpty { get; set; }
        public Connector()
        {
            Layer = ""; Quantity = "";
            ConnectorInfo = ""; Description = "";
            Visible = true;
            ConnectorY = 0;
        }
        /// <summary>
        /// Unlike the parameterless constructor, this one leaves Visible false and takes its type
        /// and description from the ConnectorInfo.
        /// </summary>
        public Connector(ConnectorInfo ci)
        {
            Layer = ""; Quantity = "1";
            ConnectorInfo = ci.Connector; Description = ci.Description;
        }
    }
}
