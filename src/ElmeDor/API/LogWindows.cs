using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Dropbox.Api;
using ElmeDor.Classes;
using ElmeDor.Merging;
using ElmeDor.UserControls;
using WebDav;
using YandexDisk.Client.Http;

namespace ElmeDor.API;

/// <summary>
/// A window that runs its job as soon as it opens and shows a line for each step. The Close button
/// is enabled when the job has ended and closes the window with true.
/// </summary>
public abstract class LogWindow : Window
{
    protected readonly RichLogBox LogBox = new RichLogBox { Margin = new Avalonia.Thickness(10) };
    private readonly Button _closeButton;

    protected LogWindow(string title)
    {
        Title = title;
        Width = 600;
        Height = 400;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        _closeButton = new Button
        {
            Name = "CloseBTN",
            Content = "Close",
            Width = 120,
            IsEnabled = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Avalonia.Thickness(10),
        };
        _closeButton.Classes.Add("GalririoButton1");
        _closeButton.Click += (_, _) => Close(true);
        var panel = new DockPanel();
        DockPanel.SetDock(_closeButton, Dock.Bottom);
        panel.Children.Add(_closeButton);
        panel.Children.Add(LogBox);
        Content = panel;
        Opened += async (_, _) =>
        {
            try
            {
                await RunAsync();
                LogBox.AppendText("Done", Brushes.Green);
            }
            catch (Exception ex)
            {
                LogBox.AppendText(ex.Message, Brushes.Red);
            }
            _closeButton.IsEnabled = true;
        };
    }

    protected abstract Task RunAsync();
}

/// <summary>
/// Downloads every file of a Nextcloud folder into a local folder.
/// </summary>
public class NextcloudLog : LogWindow
{
    private readonly string _folder;
    private readonly string _remoteFolder;

    public NextcloudLog(string folder, string remoteFolder) : base("Downloading databases")
    {
        _folder = folder;
        _remoteFolder = remoteFolder;
    }

    protected override async Task RunAsync()
    {
        using var client = new WebDavClient(SelectDatabaseToDownloadNextcloud.CreateClient());
        var listing = await client.Propfind("remote.php/dav/files/" + SelectDatabaseToDownloadNextcloud.username + "/" + _remoteFolder);
        if (!listing.IsSuccessful) throw new IOException($"The folder {_remoteFolder} can't be read ({listing.StatusCode}).");
        foreach (var resource in listing.Resources.Where(r => !r.IsCollection))
        {
            string name = Uri.UnescapeDataString(resource.Uri.Split('/').Last());
            await NextcloudLogPaid.Download(client, resource.Uri, Path.Combine(_folder, name));
            LogBox.AppendText("Downloaded " + name);
        }
    }
}

/// <summary>
/// Downloads the chosen files of a remote folder into a temporary folder.
/// </summary>
public abstract class PaidDownloadLog : LogWindow
{
    protected readonly string TempFolder;
    protected readonly string RemoteFolder;
    protected readonly List<string> Names;

    protected PaidDownloadLog(string tempFolder, string remoteFolder, List<string> names) : base("Downloading databases")
    {
        TempFolder = tempFolder;
        RemoteFolder = remoteFolder;
        Names = names;
    }
}

/// <summary>
/// Downloads the chosen files of a Nextcloud folder into a local folder.
/// </summary>
public class NextcloudLogPaid : PaidDownloadLog
{
    public NextcloudLogPaid(string tempFolder, string remoteFolder, List<string> names) : base(tempFolder, remoteFolder, names) { }

    protected override async Task RunAsync()
    {
        using var client = new WebDavClient(SelectDatabaseToDownloadNextcloud.CreateClient());
        foreach (string name in Names)
        {
            await Download(client, "remote.php/dav/files/" + SelectDatabaseToDownloadNextcloud.username + RemoteFolder + "/" + Uri.EscapeDataString(name), Path.Combine(TempFolder, name));
            LogBox.AppendText("Downloaded " + name);
        }
    }

    internal static async Task Download(IWebDavClient client, string requestUri, string localFile)
    {
        using var response = await client.GetRawFile(requestUri);
        if (!response.IsSuccessful) throw new IOException($"{requestUri} can't be downloaded ({response.StatusCode}).");
        await using var file = File.Create(localFile);
        await response.Stream.CopyToAsync(file);
    }
}

/// <summary>
/// Downloads the chosen files of a Yandex Disk folder into a local folder.
/// </summary>
public class YandexLogPaid : PaidDownloadLog
{
    public YandexLogPaid(string tempFolder, string remoteFolder, List<string> names) : base(tempFolder, remoteFolder, names) { }

    protected override async Task RunAsync()
    {
        var diskApi = new DiskHttpApi("YANDEX_OAUTH_TOKEN");
        foreach (string name in Names)
        {
            await diskApi.Files.DownloadFileAsync(RemoteFolder + "/" + name, Path.Combine(TempFolder, name));
            LogBox.AppendText("Downloaded " + name);
        }
    }
}

/// <summary>
/// Downloads the chosen files of a Dropbox folder into a local folder.
/// </summary>
public class DropboxLogPaid : PaidDownloadLog
{
    public DropboxLogPaid(string tempFolder, string remoteFolder, List<string> names) : base(tempFolder, remoteFolder, names) { }

    protected override async Task RunAsync()
    {
        using var dbx = new DropboxClient(Additional.StaticProperties.RefreshToken, Additional.StaticProperties.Appkey, Additional.StaticProperties.Appsecret);
        foreach (string name in Names)
        {
            using var response = await dbx.Files.DownloadAsync(RemoteFolder + "/" + name);
            await File.WriteAllBytesAsync(Path.Combine(TempFolder, name), await response.GetContentAsByteArrayAsync());
            LogBox.AppendText("Downloaded " + name);
        }
    }
}

/// <summary>
/// Merges each downloaded database into the local database of the same name, whatever its case,
/// and keeps the list of what was copied.
/// </summary>
public class MergeDatabaseLog : LogWindow
{
    private readonly List<string> _tempFiles;
    private readonly string _tempFolder;
    private readonly string[] _localFiles;
    private readonly string _folder;
    private readonly List<CopiedDevice> _copied = new List<CopiedDevice>();

    public MergeDatabaseLog(List<string> tempFiles, string tempFolder, string[] localFiles, string folder) : base("Merging databases")
    {
        _tempFiles = tempFiles;
        _tempFolder = tempFolder;
        _localFiles = localFiles;
        _folder = folder;
    }

    public List<CopiedDevice> ReturnCopiedDevices() => _copied;

    protected override Task RunAsync()
    {
        foreach (string tempFile in _tempFiles)
        {
            string name = Path.GetFileNameWithoutExtension(tempFile);
            // A local database whose name differs only in case takes the download, under its own
            // name.
            string local = _localFiles.Select(Path.GetFileNameWithoutExtension)
                .FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)) ?? name;
            string file = Path.Combine(_tempFolder, local + ".xml");
            if (tempFile != file) File.Move(tempFile, file);
            var merge = new MergeDatabases(file, local, _folder, true);
            _copied.AddRange(merge.ReturnList());
            LogBox.AppendText($"{local}: {merge.ReturnList().Count} item(s) copied");
        }
        return Task.CompletedTask;
    }
}
