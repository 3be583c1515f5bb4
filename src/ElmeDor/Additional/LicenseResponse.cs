/*
 * Holds a license reply with three nullable status flags, where null differs from false, and five
 * text fields.
 */
namespace ElmeDor.Additional;
public class LicenseResponse
{
    public bool? activated { get; set; }
    public bool? valid { get; set; }
    public bool? deactivated { get; set; }
    public string expiry_date { get; set; }
    public string message { get; set; }
    public string error { get; set; }
    public string product { get; set; }
}
