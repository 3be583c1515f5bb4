/*
 * Shows a window listing the hard or soft option names stored for one model, and copies the ticked
 * ones to another model. The constructor reads the names from the Options_Hard or Options table
 * into Option items bound to the list box. The checkboxes keep the list box selection in step. On
 * submit, each selected option record is read, its Model is switched to the target model, and it
 * is written back. The model's row is then flagged, and a summary message is shown.
 */
using ElmeDor.Additional;
using ElmeDor.Classes;
using ElmeDor.SQLite;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace ElmeDor.GUI
{
    public class ManufacturerAlias : INotifyPropertyChanged
    {
        public string Name1 { get; set; }
        public string Name2 { get; set; }

        private bool _useAsDefaultExport;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting the same value
        /// twice notifies once; Name1 and Name2 raise nothing.
        /// </summary>
        public bool UseAsDefaultExport
        {
            get => _useAsDefaultExport;
            set
            {
                if (_useAsDefaultExport != value)
                {
                    _useAsDefaultExport = value;
                    OnPropertyChanged(nameof(UseAsDefaultExport));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    public partial class OptionsList : Window
    {
        #region Variables

        private bool _hard = false;
        private string _address = "";
        private string _manufacturer = "";
        private string _model = "";
        /// <summary>
        /// Target model that selected options are copied to, while _model is the model whose
        /// options are listed.
        /// </summary>
        private string _oldModel = "";
        /// <summary>
        /// Table name used in the UPDATE that flags the target model after copying.
        /// </summary>
        private string _table = "";

        List<string> selectedOptions = new List<string>();

        #endregion

        #region Constructor
        public OptionsList(bool hard, string address, string manufacturer, string model, string oldModel, string table)
        {
            InitializeComponent();
            this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            _hard = hard;
            _address = address;
            _manufacturer = manufacturer;
            _model = model;
            _table = table;
            _oldModel = oldModel;

            // The hard flag decides both the window title and which table (Options_Hard or
            // Options) the names come from, and Submit later reads it again to pick the matching
            // get and create calls.
            if (hard)
            {
                this.Title = "Hard Options";

                #region Take Hard Options
                string selectCommand = string.Format("SELECT OptName from Options_Hard WHERE Model='{0}' ORDER BY OptName", Escape(model));
                // The database path is the address joined with the manufacturer plus ".xml", e.g.
                // address "C:\db" and manufacturer "X" give "Data Source=C:\db\X.xml;".
                string connectionString = string.Format("Data Source=" + System.IO.Path.Combine(_address, _manufacturer + ".xml") + ";");
                string? columnName = "OptName";

                List<string> hardOptions = SQLiteMethods.ReturnList(connectionString, selectCommand, columnName);

                List<Option> options = new List<Option>();

                foreach (string str in hardOptions)
                {
                    // Every item starts unticked; what Submit uses is the list box selection, not
                    // the Selected flag.
                    options.Add(new Option(false, str));
                }

                OptionsListBox.ItemsSource = options;
                #endregion
            }
            else
            {
                this.Title = "Soft Options";

                #region Take Soft Options
                string selectCommand = string.Format("SELECT OptName from Options WHERE Model='{0}' ORDER BY OptName", Escape(model));
                string connectionString = string.Format("Data Source=" + System.IO.Path.Combine(_address, _manufacturer + ".xml") + ";");
                string? columnName = "OptName";

                List<string> softOptions = SQLiteMethods.ReturnList(connectionString, selectCommand, columnName);

                List<Option> options = new List<Option>();

                foreach (string str in softOptions)
                {
                    options.Add(new Option(false, str));
                }

                OptionsListBox.ItemsSource = options;
                #endregion
            }
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. "A'B"
        /// becomes "A''B"; a null input returns null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // Клонирование
            List<string> options = new List<string>();

            foreach (var item in OptionsListBox.SelectedItems)
            {
                options.Add(((Option)item).OptName);
            }

            // Each option is copied on its own, so a failure in one is recorded in errors and the
            // loop goes on with the rest.
            var connectionString = string.Format("Data Source=" + System.IO.Path.Combine(_address, _manufacturer + ".xml") + ";");
            var errors = new List<string>();

            foreach (string option in options)
            {
                try
                {
                    if (_hard)
                    {
                        HardOption selectedOption = SQLiteMethods.GetHardOption(_manufacturer, option, connectionString, true);
                        // Replacing Model before the create call is what turns the fetched record
                        // into a copy that belongs to the target model.
                        selectedOption.Model = _oldModel;
                        SQLiteMethods.CreateHardOption(connectionString, selectedOption);
                    }
                    else
                    {
                        SoftOption selectedOption = SQLiteMethods.GetSoftOption(_manufacturer, option, connectionString);
                        selectedOption.Model = _oldModel;
                        SQLiteMethods.CreateSoftOption(connectionString, selectedOption);
                    }
                }
                catch (Exception)
                {
                    //.. Сохраняем список не копированных опций
                    errors.Add(option);
                }
            }

            // Update model check
            if (errors.Count >= 0 && errors.Count != options.Count)
            {
                // The condition holds only when at least one copy succeeded. With three selected
                // and three failed, or with nothing selected, the flag update is skipped. The flag
                // is set only on rows where User is 'Yes'.
                if (_hard) // Hard
                {
                    SoftDatabase.RunQuery("Data Source=" + System.IO.Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'", Escape(_table), "Yes", Escape(_manufacturer), Escape(_oldModel)));
                }
                else // Soft
                {
                    SoftDatabase.RunQuery("Data Source=" + System.IO.Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("UPDATE '{0}' SET Options = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'", Escape(_table), "Yes", Escape(_manufacturer), Escape(_oldModel)));
                }
            }

            // Failed option names are joined with ", " in the message, so the user sees exactly
            // which ones were not copied.
            if (errors.Count > 0)
                MessageBox.Show(string.Format("There were some issues with these options: {0}", String.Join(", ", errors)), "Information", MessageBox.MessageBoxButton.OK);
            else
                MessageBox.Show("Done.", "Information", MessageBox.MessageBoxButton.OK);

            // The window closes after the message in both the success and the partial-failure
            // case.
            this.Close();
        }

        #region Click events

        /// <summary>
        /// Mirrors a checkbox click into the list box selection. The Contains checks stop an item
        /// being added twice or removed when absent, and a null IsChecked changes nothing.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            var selectedOption = cb.DataContext as Option;

            if(cb.IsChecked == true && !OptionsListBox.SelectedItems.Contains(selectedOption))
            {
                OptionsListBox.SelectedItems.Add(selectedOption);
            }
            else if (cb.IsChecked == false && OptionsListBox.SelectedItems.Contains(selectedOption))
            {
                OptionsListBox.SelectedItems.Remove(selectedOption);
            }
        }
        #endregion
    }

    public class Option
    {
        public bool Selected { get; set; }
        public string OptName { get; set; }

        public Option(bool sel, string str)
        {
            Selected = sel;
            OptName = str;
        }

        /// <summary>
        /// Returning OptName lets any control that shows an Option without a template display its
        /// name.
        /// </summary>
        public override string ToString()
        {
            return OptName;
        }
}
}
