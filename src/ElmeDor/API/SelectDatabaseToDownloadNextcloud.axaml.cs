/*
 * Lists the XML database files in the shared Nextcloud account's Paid folder over WebDAV, shows
 * them sorted by name and all ticked in a list box, and gives back the ticked names once the
 * window closes with true. CreateClient builds the authenticated HttpClient that the nested WebDav
 * wrapper uses for a PROPFIND request. The select buttons flip each Database's Selected flag, and
 * ReturnSelectedDatabases reads those flags.
 */
using ElmeDor.Classes;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using WebDav;
using static ElmeDor.API.SelectDatabaseToDownloadNextcloud;

namespace ElmeDor.API;

public partial class SelectDatabaseToDownloadNextcloud : Window
{
    internal static string username = "<USERNAME>";
    static string password = "<PASSWORD>";
    public SelectDatabaseToDownloadNextcloud()
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        this.Cursor = new Cursor(StandardCursorType.Wait);
        // GetFiles is async void, so this finally block runs as soon as GetFiles reaches its first
        // await, not when the listing has finished.
        try
        {
            GetFiles("/Paid");
        }
        finally
        {
            this.Cursor = new Cursor(StandardCursorType.Arrow);
        }
    }
    private async void GetFiles(string fromFolder)
    {
        this.Cursor = new Cursor(StandardCursorType.Wait);
        var databases = new List<Database>();

        var webdav = new WebDav(CreateClient());

        IEnumerable<Task> downloadingTasks = new List<Task>();

        var folderFiles = await webdav.GetItemsAsync(username, "/Paid");

        foreach (var folderFile in folderFiles.Resources)
        {
            // Only entries whose Uri ends in .xml are kept, each named by its last path segment
            // with %26 turned back into &, so a Uri ending in /Paid/A%26B.xml gives the name
            // A&B.xml.
            if (folderFile.Uri.ToString().EndsWith(".xml"))
            {
                databases.Add(new Database(false, RemoveSpecialCharacters(folderFile.Uri.ToString().Split('/').Last())));
            }
        }

        await Task.WhenAll(downloadingTasks);

        var tempFileName = Path.GetTempFileName();

        // The list is sorted by name before it is bound, and every entry is then ticked so all
        // databases start out selected.
        var sortedDatabases = new System.Collections.ObjectModel.ObservableCollection<Database>(databases.OrderBy(x => x.DatabaseName));

        DatabasesListBox.ItemsSource = sortedDatabases;

        try
        {
            foreach (Database database in DatabasesListBox.ItemsSource)
            {
                database.Selected = true;
            }
        }
        catch (Exception)
        {
            this.Cursor = new Cursor(StandardCursorType.Arrow);
            this.Cursor = null;
        }
        this.Cursor = new Cursor(StandardCursorType.Arrow);
        this.Cursor = null;
    }
    /// <summary>
    /// The HTTP client for the Nextcloud server, signed in as the shared user.
    /// </summary>
    internal static HttpClient CreateClient()
    {
        // The Basic auth value is the Base64 of the UTF-8 bytes of username:password, and it is
        // sent with every request from this client.
        var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));

        var client = new HttpClient();
        client.BaseAddress = new Uri("https://files.example/files/");
        client.DefaultRequestHeaders.Add("OCS-APIRequest", "true");
        //Setting the Authorization header
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encoded);
        return client;
    }
    private string RemoveSpecialCharacters(string input)
    {
        return input.Replace("%26", "&");
    }
    private void SelectAllBTN_Click(object? sender, RoutedEventArgs e)
    {
        // Iterating a null ItemsSource throws, and the empty catch swallows it, so a click before
        // the listing is loaded does nothing.
        try
        {
            foreach (Database database in DatabasesListBox.ItemsSource)
            {
                database.Selected = true;
            }
        }
        catch (Exception)
        {
        }
    }
    private void SelectNoneBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            foreach (Database database in DatabasesListBox.ItemsSource)
            {
                database.Selected = false;
            }
        }
        catch (Exception)
        {
        }
    }
    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        // true is passed back as the window's dialog result.
        Close(true);
    }

    public List<string> ReturnSelectedDatabases()
    {
        var result = new List<string>();

        // Before the listing has been shown, nothing can be ticked.
        foreach (Database database in DatabasesListBox.ItemsSource ?? Array.Empty<Database>())
        {
            if (database.Selected)
            {
                result.Add(database.DatabaseName);
            }
        }
        return result;
    }

    public class WebDav
    {
        private readonly IWebDavClient _webDavClient = null;
        public WebDav(HttpClient client)
        {
            _webDavClient = new WebDavClient(client);
        }

        public async Task<PropfindResponse> GetItemsAsync(string username, string path)
        {
            // The path has no leading slash, so HttpClient resolves it against the BaseAddress set
            // in CreateClient, under remote.php/dav/files/ followed by the username.
            return await _webDavClient.Propfind("remote.php/dav/files/" + username + "/" + path);
        }
    }
}
