/*
 * Save serializes a CachedLicenseInfo to JSON, encrypts the UTF-8 bytes with an ASP.NET Core data
 * protector and writes them into a folder under the user's application data. Load reads the file
 * back and reverses each step. Both methods build the protector from the same application name and
 * purpose string, and a matching purpose is what lets Load unprotect what Save wrote. Errors are
 * swallowed: Save then writes nothing and Load returns null.
 */
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace ElmeDor.Additional;
public class CachedLicenseInfo
{
    public DateTime LastCheck { get; set; }
}

public static class LicenseCache
{
    private static readonly string CacheDir =
     Path.Combine(
         Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "MeldeRix",
            "Licenses"
     );


    /// <summary>
    /// Builds the path of a cache file in the cache directory with a .cache extension.
    /// </summary>
    /// <param name="fileName">The file name to normalize.</param>
    /// <returns>The cache file path with .cache extension.</returns>
    public static string NormalizeFileName(string fileName)
    {
        // A null, empty or whitespace name falls back to a default base name.
        if (string.IsNullOrWhiteSpace(fileName))
            fileName = "cache";

        // Any directory part and extension are dropped, e.g. "sub/lic.json" becomes "lic.cache"
        // inside the cache folder.
        var originalNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);

        return Path.Combine(CacheDir, originalNameWithoutExt + ".cache");
    }
    public static void Save(CachedLicenseInfo data, string fileName)
    {
        try
        {
            string json = JsonConvert.SerializeObject(data);
            byte[] buffer = Encoding.UTF8.GetBytes(json);

            var provider = DataProtectionProvider.Create("MeldeRix");
            var protector = provider.CreateProtector("LicenseData");

            byte[] encrypted = protector.Protect(buffer);

            // Runs on every save, so a deleted cache folder is recreated; CreateDirectory does
            // nothing if the folder exists.
            Directory.CreateDirectory(CacheDir);
            string filePath = Path.Combine(CacheDir, fileName);
            File.WriteAllBytes(filePath, encrypted);
        }
        catch (Exception)
        {
        }
    }


    public static CachedLicenseInfo Load(string fileName)
    {
        try
        {
            string filePath = Path.Combine(CacheDir, fileName);
            if (!File.Exists(filePath))
                return null;

            byte[] encrypted = File.ReadAllBytes(filePath);

            var provider = DataProtectionProvider.Create("MeldeRix");
            var protector = provider.CreateProtector("LicenseData");

            byte[] decrypted = protector.Unprotect(encrypted);
            string json = Encoding.UTF8.GetString(decrypted);

            return JsonConvert.DeserializeObject<CachedLicenseInfo>(json);
        }
        catch
        {
            return null;
        }
    }


}
