/*
 * Dialog that lists the .xml files in the Dropbox "/Paid" folder, ticks every one, lets the user
 * change the ticks, and on Submit closes with true. The constructor starts the listing without
 * waiting for it, and the list box fills when the listing finishes. The caller then reads the
 * ticked names through ReturnSelectedDatabases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Dropbox.Api;
using Avalonia.Threading;
using Dropbox.Api.Files;
using ElmeDor.Additional;
using System.Collections.ObjectModel;
using Avalonia.Input;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Imaging;
using Avalonia.Layout;

namespace ElmeDor.API;

public partial class SelectDatabaseToDownloadDropbox : Window
{
    public SelectDatabaseToDownloadDropbox()
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        string Token = StaticProperties.RefreshToken;
        Cursor = new Avalonia.Input.Cursor(StandardCursorType.Wait);
        try
        {
            GetFiles(Token, "/Paid");
        }
        finally
        {
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Arrow);
        }
    }

    /// <summary>
    /// Builds the list-box contents from the Dropbox listing, sorted by name and all ticked.
    /// </summary>
    private async void GetFiles(string Token, string fromFolder)
    {
        List<Database> databases = new List<Database>();

        using (var dbx = new DropboxClient(StaticProperties.RefreshToken, StaticProperties.Appkey, StaticProperties.Appsecret))
        {
            var list = await dbx.Files.ListFolderAsync(path: fromFolder, recursive: false, includeMediaInfo: false, includeDeleted: false, includeHasExplicitSharedMembers: false, includeMountedFolders: true, limit: null, sharedLink: null, includePropertyGroups: null, includeNonDownloadableFiles: true);

            var entries = new List<Metadata>(list.Entries);

            // The first call returns one page only; each continue call uses the previous page's
            // Cursor until HasMore is false, so every entry is gathered.
            while (list.HasMore)
            {
                var ls = await dbx.Files.ListFolderContinueAsync(list.Cursor);
                entries.AddRange(ls.Entries);
                list = ls;
            }

            foreach (Metadata entry in entries)
            {
                // The match is case-sensitive, so "a.XML" is skipped, and entries are not checked
                // for being files.
                if (entry.Name.EndsWith(".xml"))
                {
                    databases.Add(new Database(false, entry.Name));
                }
            }
        }
        // Sorting by name gives a stable order, so ReturnSelectedDatabases returns names
        // alphabetically.
        ObservableCollection<Database> sortedDatabases = new ObservableCollection<Database>(databases.OrderBy(x => x.DatabaseName));
        DatabasesListBox.ItemsSource = sortedDatabases;

        // Every listed database starts ticked, so submitting at once downloads them all.
        try
        {
            foreach (Database Item in DatabasesListBox.ItemsSource)
            {
                Item.Selected = true;
            }
        }
        catch (Exception)
        {
        }
    }

    private void SelectAllBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            foreach (Database Item in DatabasesListBox.ItemsSource)
            {
                Item.Selected = true;
            }
        }
        catch (Exception)
        {
        }
    }

    private void SelectNoneBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            foreach (Database Item in DatabasesListBox.ItemsSource)
            {
                Item.Selected = false;
            }
        }
        catch (Exception)
        {
        }
    }

    private void SubmitBTN_Click(object sender, RoutedEventArgs e)
    {
        // The true result tells the caller that Submit, rather than closing the window, ended the
        // dialog.
        Close(true);
    }

    /// <summary>
    /// Reads the Selected flags the check boxes and the select-all and select-none buttons set,
    /// keeping the list-box order.
    /// </summary>
    public List<string> ReturnSelectedDatabases()
    {
        List<string> selectedDatabases = new List<string>();

        // Before the listing has been shown, nothing can be ticked.
        foreach (Database Item in DatabasesListBox.ItemsSource ?? Array.Empty<Database>())
        {
            if (Item.Selected)
            {
                selectedDatabases.Add(Item.DatabaseName);
            }
        }
        return selectedDatabases;
    }



}
