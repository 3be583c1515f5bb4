/*
 * Lists the XML files in a Yandex Disk folder and lets the user tick which ones to download. The
 * constructor starts GetAllFiles, which pages through the folder listing, keeps files ending in
 * ".xml", sorts them and binds Database items to DatabasesListBox. The select-all and select-none
 * buttons set each item's Selected flag, and Database raises PropertyChanged so the list can
 * refresh. After the submit button closes the window with true, ReturnSelectedDatabases reads the
 * ticked names back from the same ItemsSource.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using YandexDisk.Client.Http;

namespace ElmeDor.API
{
    public partial class SelectDatabaseToDownload : Window
    {
        /// <summary>
        /// Page size for each listing request, and also the divisor that sets how many pages
        /// GetAllFiles asks for.
        /// </summary>
        private int limit = 20;
        public SelectDatabaseToDownload()
        {
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            string yandexToken = "YANDEX_OAUTH_TOKEN";

            this.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait);
            try
            {
                GetAllFiles(yandexToken, "/Paid");

            }
            finally
            {
                this.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow);
            }
        }
        private async Task GetAllFiles(string Token, string fromFolder)
        {
            List<Database> databases = new List<Database>();

            try
            {
                var diskApi = new DiskHttpApi(Token);

                // This first request only reads Embedded.Total, the folder's item count, which
                // counts subfolders as well as files.
                var fooResourceDescription = await diskApi.MetaInfo.GetInfoAsync(new YandexDisk.Client.Protocol.ResourceRequest { Path = $"{fromFolder}" });

                int total = fooResourceDescription.Embedded.Total;

                // Requests total / limit + 1 pages: with total 45 and limit 20 that is 3 pages at
                // offsets 0, 20 and 40, and total 40 also gives 3 pages, the last one empty.
                for (int i = 0; i < (total / limit) + 1; i++)
                {
                    var page = await diskApi.MetaInfo.GetInfoAsync(new YandexDisk.Client.Protocol.ResourceRequest { Path = $"{fromFolder}", Limit = limit, Offset = i * limit });
                    // Folders are dropped here, so a page can add fewer than limit names even
                    // before the .xml filter.
                    var allFilesInFolder = page.Embedded.Items.Where(item => item.Type == YandexDisk.Client.Protocol.ResourceType.File);
                    foreach (var file in allFilesInFolder)
                    {
                        if (file.Name.EndsWith(".xml"))
                        {
                            databases.Add(new Database(false, file.Name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Error", MessageBox.MessageBoxButton.OK);
            }
            // Any failure above is shown to the user, and the list, empty or partial, is still
            // sorted and shown. The grid lists names alphabetically, so the returned selection
            // follows that order too.
            databases = databases.OrderBy(x => x.DatabaseName).ToList();
            DatabasesListBox.ItemsSource = databases;
        }

        private void SelectAllBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If ItemsSource is still null the loop throws and the empty catch leaves the
                // window unchanged; only items whose flag actually changes raise PropertyChanged.
                foreach (Database dk in DatabasesListBox.ItemsSource)
                {
                    dk.Selected = true;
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
                // Mirrors SelectAllBTN_Click, clearing every flag; a null ItemsSource is absorbed
                // by the empty catch the same way.
                foreach (Database dk in DatabasesListBox.ItemsSource)
                {
                    dk.Selected = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // Closes with the result true; the selection stays on the list items, where
            // ReturnSelectedDatabases reads it.
            Close(true);
        }

        /// <summary>
        /// return list of selected base for download
        /// </summary>
        /// <returns></returns>
        public List<string> ReturnSelectedDatabases()
        {
            List<string> selectedList = new List<string>();
            // Returns an empty list when nothing is ticked or the listing has not been shown yet.
            foreach (Database dk in DatabasesListBox.ItemsSource ?? Array.Empty<Database>())
            {
                if (dk.Selected)
                {
                    selectedList.Add(dk.DatabaseName);
                }
            }
            return selectedList;
        }
    }

    /// <summary>
    /// Row model for the list: a file name plus its tick state, each raising PropertyChanged only
    /// when its value changes.
    /// </summary>
    public class Database : INotifyPropertyChanged
    {
        private bool _selected;
        private string _databaseName;

        public string DatabaseName
        {
            get => _databaseName;
            set
            {
                if (_databaseName != value)
                {
                    _databaseName = value;
                    OnPropertyChanged(nameof(DatabaseName));
                }
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    OnPropertyChanged(nameof(Selected));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Database(bool sel, string str)
        {
            // Goes through the property setters, but no handler is attached yet, so the events
            // raised here reach nobody.
            Selected = sel;
            DatabaseName = str;
        }
    }
}
