using System.Text.Json;
using Avalonia.Styling;

namespace ElmeDor;

/// <summary>
/// Holds the one <see cref="ApplicationSettings"/> of the program and keeps it in a JSON file in
/// the user's application-data folder.
/// </summary>
public static class ApplicationSettingsManager
{
    // Created if missing, before the default settings below look up the same folder (on Linux
    // an application-data folder that does not exist yet is reported as "").
    public static string SettingsFilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ElmeDor", "settings.json");

    public static ApplicationSettings Current { get; private set; } = new ApplicationSettings();

    public static void Load()
    {
        try
        {
            Current = JsonSerializer.Deserialize<ApplicationSettings>(File.ReadAllText(SettingsFilePath)) ?? new ApplicationSettings();
        }
        catch (Exception)
        {
            Current = new ApplicationSettings();
        }
    }

    public static void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath)!);
        File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(Current, new JsonSerializerOptions { WriteIndented = true }));
    }

    public static ThemeVariant GetCurrentTheme() =>
        Current.ApplicationTheme == "Dark" ? ThemeVariant.Dark : ThemeVariant.Light;
}
