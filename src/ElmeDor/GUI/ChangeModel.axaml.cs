/*
 * A dialog window that lets the user pick a manufacturer and a model and enter a quantity, then
 * hands those choices to the caller through getters. Manufacturers are the file names found in the
 * current database folder. Picking one runs a query on that manufacturer's database for its Model
 * column, and the results fill the model box. The three constructors set up the same controls and
 * differ in what they preselect. Both submit buttons store the selections and close with true,
 * differing only in the show-again flag; until a submit succeeds, the getters return empty strings
 * and false.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeDor.GUI
{
    public partial class ChangeModel : Window
    {
        /// <summary>
        /// Folder holding one database file per manufacturer; every file lookup below combines
        /// paths with it.
        /// </summary>
        string _addressOfBases;
        /// <summary>
        /// Model names for the selected manufacturer, replaced on each manufacturer change and used
        /// as the model box's items.
        /// </summary>
        List<string> _models = new List<string>();
        List<string> _manufacturers = new List<string>();
        string _fullModel = "";
        string _manufacturer = "";
        string _model = "";
        string _quantity = "";
        bool _showAgain = false;

        public ChangeModel()
        {
            InitializeComponent();
            // Tunnel routing runs the digit filter before the text box inserts the typed text, so
            // rejected characters never appear.
            QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            string path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            _addressOfBases = path;
            // The folder is not checked here, so a missing folder makes Directory.GetFiles throw
            // out of this constructor.
            _manufacturers = GetFilesFromFolder(_addressOfBases);
            // The list shows names without extensions and leaves out the Parameters.sqlite3 file,
            // compared case-insensitively.
            ManufacturerCombobox.ItemsSource = _manufacturers.Where(x => !string.Equals(Path.GetFileName(x), "Parameters.sqlite3", StringComparison.OrdinalIgnoreCase)).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

            // A prefix length of zero lets the drop-down list every item before anything is typed.
            ManufacturerCombobox.MinimumPrefixLength = 0;
            ManufacturerCombobox.MaxDropDownHeight = 400;

            ModelCombobox.MinimumPrefixLength = 0;
            ModelCombobox.MaxDropDownHeight = 400;

            ManufacturerCombobox.GotFocus += (_, _) =>
            {
                // Posting defers opening the drop-down until the focus event has finished, so the
                // box opens as soon as it gains focus.
                Dispatcher.UIThread.Post(() => ManufacturerCombobox.IsDropDownOpen = true);
            };

            ModelCombobox.GotFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() => ModelCombobox.IsDropDownOpen = true);
            };
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                ManufacturerCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                ModelCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                QuantityTextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            }
            // A blank search shows all models; otherwise an item matches on a case-insensitive
            // substring, so "m2" matches "M200".
            ModelCombobox.ItemFilter = (search, item) => string.IsNullOrWhiteSpace(search) ||
                item != null &&
                (item.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false);
        }
        // -- Edit Model --

        public ChangeModel(string manufacturer, string model)
        {
            InitializeComponent();
            QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            string path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            if (path == "" || !System.IO.Directory.Exists(path))
            {
                using (FolderBrowserDialog fd = new FolderBrowserDialog())
                {
                }
            }
            // This constructor fills the list with every file name, including Parameters.sqlite3.
            _addressOfBases = path;
            _manufacturers = GetFilesFromFolder(_addressOfBases);
            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
            // Preselects the given values; they must equal items in the lists as plain strings to
            // be selected.
            ManufacturerCombobox.SelectedItem = manufacturer;
            ModelCombobox.SelectedItem = model;

            ManufacturerCombobox.MinimumPrefixLength = 0;
            ManufacturerCombobox.MaxDropDownHeight = 600;

            ModelCombobox.MinimumPrefixLength = 0;
            ModelCombobox.MaxDropDownHeight = 600;

            ManufacturerCombobox.GotFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() => ManufacturerCombobox.IsDropDownOpen = true);
            };

            ModelCombobox.GotFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() => ModelCombobox.IsDropDownOpen = true);
            };
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                ManufacturerCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                ModelCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                QuantityTextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            }
        }

        // -- Add to stock --

        public ChangeModel(string manufacturer, string model, string quantity)
        {
            InitializeComponent();
            QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            _addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            _manufacturers = GetFilesFromFolder(_addressOfBases);
            ManufacturerCombobox.ItemsSource = _manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
            ManufacturerCombobox.SelectedItem = manufacturer;
            ModelCombobox.SelectedItem = model;
            // Prefills the quantity; this text is set directly and is not passed through the digit
            // filter.
            QuantityTextBox.Text = quantity;
            ManufacturerCombobox.MinimumPrefixLength = 0;
            ManufacturerCombobox.MaxDropDownHeight = 600;

            ModelCombobox.MinimumPrefixLength = 0;
            ModelCombobox.MaxDropDownHeight = 600;

            ManufacturerCombobox.GotFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() => ManufacturerCombobox.IsDropDownOpen = true);
            };

            ModelCombobox.GotFocus += (_, _) =>
            {
                Dispatcher.UIThread.Post(() => ModelCombobox.IsDropDownOpen = true);
            };
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                ManufacturerCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                ModelCombobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                QuantityTextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            }
        }

        private void ManufacturerCombobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            // Clears the old model choice so it cannot be submitted with a different manufacturer.
            ModelCombobox.SelectedItem = "";
            GetModelsFromDatabase();
            ModelCombobox.ItemsSource = _models;
        }

        /// <summary>
        /// Rebuilds _models from the selected manufacturer's database, or leaves it empty if the
        /// lookup fails.
        /// </summary>
        private void GetModelsFromDatabase()
        {
            try
            {
                string command = @"SELECT Model from Full_Table";
                // The database file is chosen by the selected manufacturer's name inside the
                // databases folder. A null selection throws here and ends in the catch.
                string databaseFile = @"Data Source=" + System.IO.Path.Combine(_addressOfBases, ManufacturerCombobox.SelectedItem.ToString() + ".xml") + ";";
                string rowName = "Model";
                // ReturnList reads the "Model" column from every row of Full_Table.
                _models = SQLite.SQLiteMethods.ReturnList(databaseFile, command, rowName);
            }
            catch (Exception ex)
            {
                string pesan = ex.Message;
                // Any failure, such as a missing file or no selection, leaves the model list empty
                // instead of keeping the previous manufacturer's models.
                _models.Clear();
                ModelCombobox.ItemsSource = _models;
            }
        }

        private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // If either box has no selection, SelectedItem is null, ToString throws, and the
                // catch keeps the window open with a message.
                _manufacturer = (string.IsNullOrEmpty(ManufacturerCombobox.SelectedItem.ToString()) ? "" : ManufacturerCombobox.SelectedItem.ToString());
                _model = string.IsNullOrEmpty(ModelCombobox.SelectedItem.ToString()) ? "" : ModelCombobox.SelectedItem.ToString();
                // For example, "Maker" and "M200" give the full model "Maker M200".
                _fullModel = string.Format("{0} {1}", _manufacturer, _model);
                // The quantity is not checked here beyond the digit filter, so it may be empty.
                _quantity = QuantityTextBox.Text;
                _showAgain = false;
            }
            catch (Exception)
            {
                MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            this.Close(true);
        }

        private void CancelBTN_Click(object? sender, RoutedEventArgs e)
        {
            // Closing with false leaves every stored field at its previous value.
            this.Close(false);
        }

        public string GetFullModel()
        {
            return _fullModel;
        }

        public string GetManufacturer()
        {
            // ToString on a selection can yield null, so these getters turn null into an empty
            // string.
            if (_manufacturer == null) return "";
            return _manufacturer;
        }

        public string GetModel()
        {
            if (_model == null) return "";
            return _model;
        }
        public string GetQuantity()
        {
            return _quantity;
        }
        public bool GetShowAgain()
        {
            return _showAgain;
        }

        /// <summary>
        /// Returns bare file names, not full paths, skipping names that start with a dot, in
        /// ascending order from the default string comparer.
        /// </summary>
        private List<string> GetFilesFromFolder(string folder)
        {
            List<string> files = new List<string>();
            var list = System.IO.Directory.GetFiles(folder);
            foreach (var item in list)
            {
                if (Path.GetFileName(item).StartsWith("."))
                {
                    continue;
                }
                files.Add(System.IO.Path.GetFileName(item));
            }
            files = files.OrderBy(x => x).ToList();
            return files;
        }

        private void SubmitAndAddBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                _manufacturer = (string.IsNullOrEmpty(ManufacturerCombobox.SelectedItem.ToString()) ? "" : ManufacturerCombobox.SelectedItem.ToString());
                _model = string.IsNullOrEmpty(ModelCombobox.SelectedItem.ToString()) ? "" : ModelCombobox.SelectedItem.ToString();
                _fullModel = string.Format("{0} {1}", _manufacturer, _model);
                _quantity = QuantityTextBox.Text;
                // The only difference from SubmitBTN_Click is that this sets the show-again flag.
                _showAgain = true;
            }
            catch (Exception)
            {
                MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            this.Close(true);
        }

        private void QuantityTextBox_TextInput(object? sender, TextInputEventArgs e)
        {
            // Lets through control characters and digits. Only the first character of each input
            // event is checked, so an event carrying "5a" is accepted whole.
            if (!char.IsControl(e.Text, 0) && !char.IsDigit(e.Text, 0))
            {
                e.Handled = true;
            }
        }
        private void QuantityTextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            // Disallow spaces
            if (e.Key == Avalonia.Input.Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
