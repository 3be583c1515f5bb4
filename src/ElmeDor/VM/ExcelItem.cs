/*
 * Plain data holder for one row: manufacturer, model and quantity, all kept as strings.
 */
namespace ElmeDor.VM
{
    public class ExcelItem
    {
        public ExcelItem()
        {

        }

        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Quantity { get; set; }
    }
}
