/*
 * Runs a window that activates, checks and deactivates a serial key against a remote HTTP service,
 * and keeps activated keys as encrypted files in the user's application-data folder. Each action
 * first checks the key's format locally. It then sends the service a SHA-256 fingerprint built
 * from the user name, machine name and network MAC addresses, and reports the outcome in a message
 * box. A successful activation replaces the stored files for the same product, writes a new
 * protected file and saves the key in the application settings. A successful deactivation deletes
 * the stored files for that key, and opening the window decrypts the stored files and deletes any
 * whose key fails the format check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Microsoft.AspNetCore.DataProtection;
using ElmeDor;
using Avalonia.Interactivity;

namespace MeldeRix;

public partial class OurLicenseMain : Window
{
    // Reuse client without disposal
    private static readonly HttpClient client = new HttpClient
    {
        BaseAddress = new Uri("https://licensing.example/licenses/"),
        Timeout = TimeSpan.FromSeconds(30)
    };

    /// <summary>
    /// Per-user folder that holds every stored license file directly, each with the .key extension.
    /// </summary>
    private static readonly string LicenseStorageDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "MeldeRix", "Licenses");

    // Response model
    public class LicenseResponse
    {
        /// <summary>
        /// Flags are nullable so a missing field stays null; callers compare with == true, so null
        /// and false both count as failure. Lower-case names match the response keys because
        /// default System.Text.Json matching is case-sensitive.
        /// </summary>
        public bool? activated { get; set; }
        public bool? valid { get; set; }
        public bool? deactivated { get; set; }
        public string expiry_date { get; set; }
        public string message { get; set; }
        public string error { get; set; }
        public string product { get; set; }
    }

    /// <summary>
    /// Plaintext shape that StoreLicenseData serializes and LoadStoredLicenses reads back, both
    /// with default serializer options, so the property names round-trip.
    /// </summary>
    private class LicenseData
    {
        public string Key { get; set; }
        public string ExpiryDate { get; set; }
        public string Product { get; set; }
    }

    public OurLicenseMain()
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        // A failure here is only logged: LoadStoredLicenses then finds no folder and does nothing,
        // and StoreLicenseData creates the folder again before writing.
        try
        {
            if (!Directory.Exists(LicenseStorageDir))
                Directory.CreateDirectory(LicenseStorageDir);
        }
        catch (Exception dirEx)
        {
            Console.WriteLine(dirEx.Message);
        }

        // Stored files are read before the text box is filled, so a file with a badly formed key
        // is already deleted when the window shows.
        LoadStoredLicenses();
        // Prefills the box with the key saved by the last successful activation.
        SerialKeyTextBox.Text = ApplicationSettingsManager.Current.OurLicense;
    }

    // Client-side key format validation
    private static bool ValidateSerialKey(string key)
    {
        if (string.IsNullOrWhiteSpace(key)) return false;
        // Exactly seven hyphen-separated groups of four upper-case letters or digits, 34
        // characters in all; lower-case input is rejected, so "ab12-…" fails where "AB12-…"
        // passes.
        return System.Text.RegularExpressions.Regex.IsMatch(key, "^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$");
    }

    // Store license data securely
    private static async void StoreLicenseData(string key, string expiryDate, string product)
    {
        try
        {
            Console.WriteLine("StoreLicenseData");
            // Replaces characters that Windows forbids in file names, so a product "A/B" becomes
            // "A_B".
            var safeProduct = System.Text.RegularExpressions.Regex.Replace(product, @"[<>:""/\\|?*]", "_");
            // Parse throws on a null or unparsable expiry; the catch below reports it and no file
            // is written.
            var safeExpiry = System.DateTime.Parse(expiryDate).ToString("yyyy-MM-dd");
            // Gives names like "A_B-<key>-<yyyy-MM-dd>.key"; because the key keeps its hyphens,
            // deactivation's pattern "*-{key}-*.key" and activation's "{product}-*.key" both find
            // this file.
            var fileName = $"{safeProduct}-{key}-{safeExpiry}.key";
            var filePath = Path.Combine(LicenseStorageDir, fileName);

            var licenseData = new LicenseData
            {
                Key = key,
                ExpiryDate = expiryDate,
                Product = product
            };

            var json = JsonSerializer.Serialize(licenseData);
            var dataBytes = Encoding.UTF8.GetBytes(json);

            // Application name and purpose must be the same as in LoadStoredLicenses, because
            // Unprotect only succeeds with a matching protector.
            var provider = DataProtectionProvider.Create("MeldeRix");
            var protector = provider.CreateProtector("LicenseData");
            var encryptedData = protector.Protect(dataBytes);

            // Does nothing if the folder exists; covers a failed creation in the constructor or a
            // folder removed since.
            Directory.CreateDirectory(LicenseStorageDir);
            File.WriteAllBytes(filePath, encryptedData);
        }
        catch (Exception ex)
        {
            // The method is async void, so callers never see this failure; it only appears in the
            // message box.
            await MessageBox.Show($"Failed to save license data: {ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    // Load and validate stored licenses
    private void LoadStoredLicenses()
    {
        try
        {
            if (Directory.Exists(LicenseStorageDir))
            {
                var licenseFiles = Directory.GetFiles(LicenseStorageDir, "*.key");
                if (licenseFiles.Length > 0)
                {
                    var licensesList = "Found licenses:\n\n";
                    foreach (var file in licenseFiles)
                    {
                        // Each file has its own try, so one unreadable file does not stop the
                        // loop. Files that fail decryption or parsing are skipped silently and
                        // left on disk.
                        try
                        {
                            var encryptedData = File.ReadAllBytes(file);
                            var provider = DataProtectionProvider.Create("MeldeRix");
                            var protector = provider.CreateProtector("LicenseData");
                            var decryptedData = protector.Unprotect(encryptedData);
                            string json = Encoding.UTF8.GetString(decryptedData);
                            var licenseData = JsonSerializer.Deserialize<LicenseData>(json);

                            // Only a decrypted key that still matches the format is listed; any
                            // other file is removed from disk.
                            if (ValidateSerialKey(licenseData.Key))
                            {
                                licensesList += $"Product: {licenseData.Product}\n";
                                licensesList += $"Key: {licenseData.Key}\n";
                                licensesList += $"Expiry: {licenseData.ExpiryDate}\n\n";
                            }
                            else
                            {
                                File.Delete(file);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The constructor cannot await, so the message box is started and the result
            // discarded.
            _ = MessageBox.Show($"Failed to load licenses: {ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    // Fingerprint generation
    public static class Fingerprint
    {
        /// <summary>
        /// Uses the first interface that is Up, falling back to a fixed all-zero string when none
        /// is; the result is the 64-character hash of "user:machine:mac".
        /// </summary>
        public static string GetMachineIdentifier()
        {
            string username = Environment.UserName;
            string machinename = Environment.MachineName;
            string macAddress = GetMacAddress();
            string fingerprint = $"{username}:{machinename}:{macAddress}";
            return Sha256Hash(fingerprint);
        }

        /// <summary>
        /// Same recipe with a caller-supplied MAC, so GetMachineIdentifier equals GetMachineId of
        /// the first Up interface's address.
        /// </summary>
        public static string GetMachineId(string mac)
        {
            string username = Environment.UserName;
            string machinename = Environment.MachineName;
            string fingerprint = $"{username}:{machinename}:{mac}";
            return Sha256Hash(fingerprint);
        }

        /// <summary>
        /// Produces one hash per interface in the order the OS returns them, including interfaces
        /// that are down.
        /// </summary>
        public static List<string> GetMachineIdentifiers()
        {
            List<string> hashedMac = new List<string>();
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (var nic in networkInterfaces)
            {
                hashedMac.Add(GetMachineId(nic?.GetPhysicalAddress().ToString() ?? "00:00:00:00:00:00"));
            }

            return hashedMac;
        }

        private static string GetMacAddress()
        {
            var networkInterface = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up);
            string macAddress = networkInterface?.GetPhysicalAddress().ToString() ?? "00:00:00:00:00:00";
            return macAddress;
        }

        /// <summary>
        /// 32 hash bytes become 64 upper-case hex characters once BitConverter's hyphens are
        /// removed.
        /// </summary>
        private static string Sha256Hash(string input)
        {
            using (var sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hashBytes).Replace("-", "");
            }
        }
    }

    // License management methods
    public static async Task<bool> ActivateAsync(string key)
    {
        try
        {
            if (!ValidateSerialKey(key))
            {
                await MessageBox.Show($"Invalid serial key format: {key}", "Information", MessageBox.MessageBoxButton.OK);
                return false;
            }

            // Activation sends every interface hash, joined with commas, while check and
            // deactivation send only the single hash from GetMachineIdentifier.
            List<string> macAddresses = Fingerprint.GetMachineIdentifiers();

            string macAddressesString = string.Join(",", macAddresses);
            var requestData = new { serial_key = key, fingerprint = macAddressesString };
            var jsonContent = JsonSerializer.Serialize(requestData);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            var response = await client.PostAsync("activate/", content);
            var responseData = await response.Content.ReadAsStringAsync();
            // The body is parsed before the status is checked, so an error response's error field
            // can be shown; a body that is not JSON throws and ends in the catch.
            var jsonResponse = JsonSerializer.Deserialize<LicenseResponse>(responseData);

            if (response.IsSuccessStatusCode && jsonResponse?.activated == true)
            {
                await MessageBox.Show($"{jsonResponse.message}\nProduct: {jsonResponse.product}", "Information", MessageBox.MessageBoxButton.OK);

                if (Directory.Exists(LicenseStorageDir))
                {
                    // Deletes this product's earlier files so activation leaves one stored file
                    // per product; the product name is the one the server returned.
                    var existingFiles = Directory.GetFiles(LicenseStorageDir, $"{jsonResponse.product}-*.key");
                    foreach (var file in existingFiles)
                    {
                        File.Delete(file);
                    }
                }

                // Not awaited, but the write still finishes before this returns, since
                // StoreLicenseData's only await is in its error path.
                StoreLicenseData(key, jsonResponse.expiry_date, jsonResponse.product);
                // Settings are saved only after a confirmed activation, so the constructor
                // prefills the last key the server accepted.
                ApplicationSettingsManager.Current.OurLicense = key;
                ApplicationSettingsManager.Save();
                return true;
            }

            await MessageBox.Show($"Activation failed: {response.StatusCode}, Error: {jsonResponse?.error ?? "Unknown error"}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
        catch (Exception ex)
        {
            await MessageBox.Show($"Error during activation: {ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
    }

    public static async Task<bool> CheckLicenseAsync(string key)
    {
        try
        {
            if (!ValidateSerialKey(key))
            {
                await MessageBox.Show($"Invalid serial key format: {key}", "Information", MessageBox.MessageBoxButton.OK);
                return false;
            }

            // Both values are URL-escaped before going into the query string, e.g.
            // "check/?serial_key=AB12-…&fingerprint=3F9A…".
            string fingerprint = Fingerprint.GetMachineIdentifier();
            string encodedKey = Uri.EscapeDataString(key);
            string encodedFingerprint = Uri.EscapeDataString(fingerprint);
            string endpoint = $"check/?serial_key={encodedKey}&fingerprint={encodedFingerprint}";

            var response = await client.GetAsync(endpoint);
            var responseData = await response.Content.ReadAsStringAsync();
            var jsonResponse = JsonSerializer.Deserialize<LicenseResponse>(responseData);

            // Success needs both a 2xx status and valid == true in the body.
            if (response.IsSuccessStatusCode && jsonResponse?.valid == true)
            {
                await MessageBox.Show($"License check successful: Valid until {jsonResponse.expiry_date}\nProduct: {jsonResponse.product}", "Information", MessageBox.MessageBoxButton.OK);
                return true;
            }

            await MessageBox.Show($"License check failed: {response.StatusCode}, Error: {jsonResponse?.error ?? "Unknown error"}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
        catch (Exception ex)
        {
            await MessageBox.Show($"Error during license check: {ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
    }

    public static async Task<bool> DeactivateLicenseAsync(string key)
    {
        try
        {
            if (!ValidateSerialKey(key))
            {
                await MessageBox.Show($"Invalid serial key format: {key}", "Information", MessageBox.MessageBoxButton.OK);
                return false;
            }

            // Sends the single first-Up-interface hash, so deactivation succeeds only if the
            // server accepts that hash for this key.
            string fingerprint = Fingerprint.GetMachineIdentifier();
            var requestData = new { serial_key = key, fingerprint = fingerprint };
            var jsonContent = JsonSerializer.Serialize(requestData);
            var content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            var response = await client.PostAsync("deactivate/", content);
            var responseData = await response.Content.ReadAsStringAsync();
            var jsonResponse = JsonSerializer.Deserialize<LicenseResponse>(responseData);

            if (response.IsSuccessStatusCode && jsonResponse?.deactivated == true)
            {
                await MessageBox.Show($"{jsonResponse.message}\nProduct: {jsonResponse.product}", "Information", MessageBox.MessageBoxButton.OK);

                if (Directory.Exists(LicenseStorageDir))
                {
                    // Removes every stored file for this key whatever its product or expiry; files
                    // are only touched after the server confirms deactivation.
                    var productFiles = Directory.GetFiles(LicenseStorageDir, $"*-{key}-*.key");
                    foreach (var file in productFiles)
                    {
                        File.Delete(file);
                    }
                }

                return true;
            }

            await MessageBox.Show($"Deactivation failed: {response.StatusCode}, Error: {jsonResponse?.error ?? "Unknown error"}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
        catch (Exception ex)
        {
            await MessageBox.Show($"Error during deactivation: {ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
            return false;
        }
    }

    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        // Trimming keeps spaces pasted around the key from failing the format check.
        await CheckLicenseAsync(SerialKeyTextBox.Text.Trim());
    }

    private async void Button_Click_1(object? sender, RoutedEventArgs e)
    {
        // Activation refreshes the stored file and settings, but not the list read when the window
        // opened.
        await ActivateAsync(SerialKeyTextBox.Text.Trim());
    }

    private async void Button_Click_2(object? sender, RoutedEventArgs e)
    {
        // Stored files for the key are deleted, but the saved key in the settings is left as it
        // is.
        await OurLicenseMain.DeactivateLicenseAsync(SerialKeyTextBox.Text.Trim());
    }
}
