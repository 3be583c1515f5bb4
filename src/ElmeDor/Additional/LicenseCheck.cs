/*
 * Checks serial keys against a fixed format, loads stored licenses from a per-user
 * application-data folder, and asks a licensing service whether a key is valid for this machine.
 * Stored licenses are *.key files encrypted with ASP.NET Core Data Protection, and
 * LoadStoredLicenses decrypts each one into LicenseData and records its file path.
 * CheckLicenseAsync runs the same local format check first, so a malformed key never reaches the
 * network, and only then sends the key with a machine fingerprint. Errors are shown through
 * MessageBox and become an empty list or false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.DataProtection;
using Newtonsoft.Json;

namespace ElmeDor.Additional
{
    internal static class LicenseCheck
    {
        /// <summary>
        /// Requests pass relative paths, which resolve against this base address; because the base
        /// ends in a slash, "check/" is appended to it instead of replacing its last segment.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { BaseAddress = new Uri("https://licensing.example/licenses/") };


        /// <summary>
        /// Resolved once per process, under the current user's roaming application-data folder.
        /// </summary>
        public static readonly string LicenseStorageDir =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MeldeRix",
                "Licenses"
            );


        public static List<LicenseData> LoadStoredLicenses()
        {
            var result = new List<LicenseData>();

            try
            {
                // A missing folder and a folder without key files both return an empty list
                // without showing a message.
                if (!Directory.Exists(LicenseStorageDir))
                    return result;

                var files = Directory.GetFiles(LicenseStorageDir, "*.key");
                if (files.Length == 0)
                    return result;

                string message = "Found licenses:\n\n";

                foreach (var file in files)
                {
                    // Each file has its own try, so a file that cannot be read, decrypted or
                    // parsed is skipped and the loop continues.
                    try
                    {
                        byte[] encryptedData = File.ReadAllBytes(file);

                        // Unprotect only succeeds on data protected under the same application
                        // name and purpose string, so these two values must stay the same as the
                        // ones used when the files were written.
                        var dataProtectionProvider =
                            DataProtectionProvider.Create("MeldeRix");

                        var dataProtector =
                            dataProtectionProvider.CreateProtector("LicenseData");

                        byte[] decryptedData =
                            dataProtector.Unprotect(encryptedData);

                        string json =
                            Encoding.UTF8.GetString(decryptedData);

                        var license =
                            JsonConvert.DeserializeObject<LicenseData>(json);

                        // The license is added before the format check, so a key that fails the
                        // check is still returned even though its file is deleted.
                        license.FilePath = file;
                        result.Add(license);

                        if (ValidateSerialKey(license.Key))
                        {
                            message += $"Product: {license.Product}\n";
                            message += $"Key: {license.Key}\n";
                            message += $"Expiry: {license.ExpiryDate}\n\n";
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
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"Failed to load licenses: {ex.Message}",
                    "Information",
                    MessageBox.MessageBoxButton.OK
                );
            }

            return result;
        }


        public static async Task<bool> CheckLicenseAsync(string key)
        {
            if (!ValidateSerialKey(key))
            {
                await MessageBox.Show(
                    $"Invalid serial key format: {key}",
                    "Information",
                    MessageBox.MessageBoxButton.OK
                );

                return false;
            }

            string fp = Fingerprint.GetMachineIdentifier();
            // Both values are escaped so that characters such as '&' or '+' cannot break the query
            // string.
            string url = $"check/?serial_key={Uri.EscapeDataString(key)}&fingerprint={Uri.EscapeDataString(fp)}";

            try
            {
                System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls12;

                HttpResponseMessage response =
                    await client.GetAsync(url).ConfigureAwait(false);

                string content =
                    await response.Content.ReadAsStringAsync();

                var pr = JsonConvert.DeserializeObject<LicenseResponse>(content);

                // Both an HTTP success status and a body whose valid field is true are required; a
                // body that deserializes to null gives false.
                if (response.IsSuccessStatusCode && pr?.valid == true)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                await MessageBox.Show(
                    $"Error during license check: {ex.Message}",
                    "Information",
                    MessageBox.MessageBoxButton.OK
                );

                return false;
            }
        }


        /// <summary>
        /// A key must have seven groups of four uppercase letters or digits joined by dashes, such
        /// as "ABCD-1234-EFGH-5678-IJKL-9012-MNOP". Lowercase letters or a missing group fail the
        /// match, and null or whitespace-only input is rejected before the regex runs.
        /// </summary>
        private static bool ValidateSerialKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return false;

            return Regex.IsMatch(
                key,
                "^[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}-[A-Z0-9]{4}$"
            );
        }
    }
}
