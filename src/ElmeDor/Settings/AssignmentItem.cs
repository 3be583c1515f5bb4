/*
 * Plain data holder pairing a family and its description with an integer quantity.
 */
namespace ElmeDor.Settings;

public class AssignmentItem
{
    public string Family { get; set; }
    public string Description { get; set; }
    public int Quantity { get; set; }
}
