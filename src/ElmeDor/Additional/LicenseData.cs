/*
 * Plain string holder for a license key, expiry date, product and file path.
 */
namespace ElmeDor.Additional
{
    public class LicenseData
    {
        public string Key { get; set; }
        public string ExpiryDate { get; set; }
        public string Product { get; set; }
        public string FilePath { get; set; }
    }

}
