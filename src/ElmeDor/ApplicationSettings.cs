/*
 * Holds application settings with defaults, including separate database folders for Windows and
 * for every other system. The getters and the setter branch on the same OperatingSystem.IsWindows
 * check, so a path set on one system is read back on that same system. Only the personal path has
 * a setter method; the shared path changes only through its property.
 */
using System.Text.Json;

namespace ElmeDor;
public class ApplicationSettings
{
    public string PathToDatabasesWin { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "AVCAD Databases");

    public string PathToDatabasesMac { get; set; } =
         Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "AVCAD Databases");

    public string PathToDatabasesWinShared { get; set; } =
        Path.Combine("C:", "Users", "Public", "SharedLibrary");

    /// <summary>
    /// This lives under the same ApplicationData root as the Mac personal path, but in a nested
    /// AVCAD/Databases folder, so the two stay distinct.
    /// </summary>
    public string PathToDatabasesMacShared { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AVCAD", "Databases");

    /// <summary>
    /// Stores newPath as given, with no check that the folder exists.
    /// </summary>
    public void SetCurrentDatabasePath(string newPath)
    {
        
        {
            // Windows keeps its own path; every other system uses the Mac one, as the windows do.
            if (OperatingSystem.IsWindows())
            {
                PathToDatabasesWin = newPath;
            }
            else
            {
                PathToDatabasesMac = newPath;
            }
        }
    }

    public string GetCurrentDatabasePath()
    {
        if (OperatingSystem.IsWindows()) return PathToDatabasesWin;
        else return PathToDatabasesMac;
    }

    public string GetCurrentSharedDatabasePath()
    {
        if (OperatingSystem.IsWindows()) return PathToDatabasesWinShared;
        else return PathToDatabasesMacShared;
    }

    public string SystemSettings { get; set; } = "Metric";

    public string OurLicense { get; set; } = "";
    public string AnalogDeviceManufacturer { get; set; } = string.Empty;
    public string AnalogDeviceModel { get; set; } = string.Empty;
    public string PremiumServer { get; set; } = "NEXTCLOUD";
    public string ApplicationTheme { get; set; } = "Light";

}
