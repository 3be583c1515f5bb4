/*
 * Builds a machine identifier by joining the user name, the machine name and the MAC address of
 * the first network interface that is up, separated by colons. It then hashes the result with
 * SHA-256 into a 64-character uppercase hex string.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace ElmeDor.Additional;
public static class Fingerprint
{
    public static string GetMachineIdentifier()
    {
        string username = Environment.UserName;
        string machine = Environment.MachineName;
        string mac = GetMacAddress();

        string raw = $"{username}:{machine}:{mac}";
        return Sha256Hash(raw);
    }

    private static string GetMacAddress()
    {
        var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up);

        // With no interface up, a fixed fallback string takes the MAC address's place in the
        // hashed text.
        return nic?.GetPhysicalAddress().ToString() ?? "00:00:00:00:00:00";
    }

    private static string Sha256Hash(string input)
    {
        using var sha = SHA256.Create();
        var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
        return BitConverter.ToString(bytes).Replace("-", "");
    }
}
