/*
 * Holds app-wide static values: a title built from the version text and the database path, version
 * strings, three connection settings and a shared canvas-change flag.
 */
using System;

namespace ElmeDor.Additional;
public static class StaticProperties
{
    /// <summary>
    /// Must stay above Title, because static initializers run in text order and Title reads this
    /// path.
    /// </summary>
    private static string directory = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
    public static string Title = "GALRIRIO Database Manager 3.0.4 " + directory;
    public static string Version = "GALRIRIO Database Manager 3.0.4 ";
    public static string VersionNumber = "3.0.4";
    public static string RefreshToken = "YOUR_DROPBOX_REFRESH_TOKEN";
    public static string Appkey = "YOUR_DROPBOX_APP_KEY";
    public static string Appsecret = "YOUR_DROPBOX_APP_SECRET";
    public static bool GlobalCanvasChange = false;
}
