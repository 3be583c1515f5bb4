/*
 * Browses and edits hard options stored in a SQLite database file named after the manufacturer
 * with an .xml extension, inside the folder passed in as the address. The constructor fills the
 * list box with option names for one manufacturer and model. Selecting a name reads that option's
 * comment, INs, OUTs, Manuf, Mod and Power columns and hands them to CanvasDraw along with
 * Block_Canvas. Create, edit, copy and remove open dialogs or change rows, then reload the list so
 * it matches the database. Removing the last option for a model also sets the Options_Hard flag to
 * "No" in both the given table and Full_Table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia;
using Avalonia.Media;
using ZenvaVan;
using System.Text;
using ElmeDor.GUI;

namespace ElmeDor
{
    public partial class ShowHardOptions : Window
    {
        /// <summary>
        /// Each window keeps its own manufacturer, model, table and folder.
        /// </summary>
        private string _manufacturer;
        /// <summary>
        /// The device model; it is used with _manufacturer to filter every Options_Hard query.
        /// </summary>
        private string _model;
        /// <summary>
        /// Name of the device table whose Options_Hard flag is reset when the model's last hard
        /// option is deleted.
        /// </summary>
        private string _table;
        /// <summary>
        /// Folder that holds the database files; each connection string joins it with _manufacturer
        /// + ".xml".
        /// </summary>
        private string _address;
        /// <summary>
        /// The most recently selected option name. This field and the two below are only set by the
        /// selection handler.
        /// </summary>
        private string _optName;
        private string INs;
        private string OUTs;

        /// <summary>
        /// Leaves all fields null and loads no list.
        /// </summary>
        public ShowHardOptions()
        {
            InitializeComponent();
        }

        public ShowHardOptions(string Manufacturer, string Device, string TableName, string AddressOfBases)
        {
            InitializeComponent();
            // Applies the theme from the settings manager before the list is filled.
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            _manufacturer = Manufacturer;
            _model = Device;
            _table = TableName;
            _address = AddressOfBases;

            // The manufacturer is passed both as the file name and as the Manufacturer filter.
            FillHardOptLB(_manufacturer, _model, HO_ListBox, _address);
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// O'Neil becomes O''Neil. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private void HO_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any exception ends the handler without a message. This includes a null SelectedValue
            // after the list is refilled, so nothing is shown in that case.
            try
            {
                string selectedItem = HO_ListBox.SelectedValue.ToString();
                // Loads the description first, then each other column with its own query against
                // the same row.
                TextBlock_Description.Text = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT Comment FROM Options_Hard WHERE OptName = '{0}' AND Manufacturer = '{1}' AND Model = '{2}'", EscapeSql(selectedItem), EscapeSql(_manufacturer), EscapeSql(_model)));

                if (HO_ListBox.Items.Count != 0)
                {
                    if (HO_ListBox.SelectedIndex == -1)
                        HO_ListBox.SelectedIndex = 0;
                    _optName = HO_ListBox.SelectedValue.ToString();
                    INs = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT INs FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(_optName)));
                    OUTs = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT OUTs FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(_optName)));

                    string name = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT Manuf FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(_optName)));
                    string model = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT Mod FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(_optName)));
                    string power = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT Power FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(_optName)));

                    // The constructor is given the two strings, the canvas, the option name and
                    // the three label values; the instance itself is not stored.
                    CanvasDraw canvasDraw = new CanvasDraw(INs, OUTs, Block_Canvas, _optName, name, model, power);
                }
            }
            catch (Exception) { }
        }

        private async void CreateHO_BTN_Click(object sender, RoutedEventArgs e)
        {
            // The four-argument HardOptions form is used to create a new option; edit adds the
            // selected name as a fifth argument.
            HardOptions ho = new HardOptions(_manufacturer, _model, _table, _address);
            await ho.ShowDialog(this);
            // Clears the old drawing before the list is reloaded, because the reload does not
            // redraw it.
            Block_Canvas.Children.Clear();
            FillHardOptLB(_manufacturer, _model, HO_ListBox, _address);
        }

        private async void EditHO_BTN_Click(object sender, RoutedEventArgs e)
        {
            string _ho = HO_ListBox.SelectedValue.ToString();
            
            HardOptions ho = new HardOptions(_manufacturer, _model, _table, _address, _ho);
            await ho.ShowDialog(this);
            Block_Canvas.Children.Clear();
            FillHardOptLB(_manufacturer, _model, HO_ListBox, _address);
        }

        /// <summary>
        /// Reads the option names into a new list, sorted by OptName, and replaces ItemsSource with
        /// it. The manufacturer and model are bound as parameters here instead of being escaped
        /// into the SQL text.
        /// </summary>
        private void FillHardOptLB(string database, string device, ListBox LB, string addressOfBases)
        {
            List<string> lb = new List<string>();

            string _path = Path.Combine(addressOfBases, database + ".xml");
            using (var connection = new SqliteConnection("Data Source=" + _path))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"
                SELECT OptName 
                FROM Options_Hard 
                WHERE Manufacturer = @manufacturer 
                  AND Model = @model 
                ORDER BY OptName";
                    command.Parameters.AddWithValue("@manufacturer", database);
                    command.Parameters.AddWithValue("@model", device);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            lb.Add(reader.GetString(0));
                        }
                    }
                }
            }
            LB.ItemsSource = lb;
        }

        private async void RemoveHO_BTN_Click(object sender, RoutedEventArgs e)
        {
            // Stops at this point if the user answers No.
            var result = await MessageBox.Show("Do you really want to delete Hard Option?", "Information", MessageBox.MessageBoxButton.YesNo);
            if (result == MessageBox.MessageBoxResult.No)
                return;

            string selectedItem = HO_ListBox.SelectedValue.ToString();
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("DELETE FROM Options_Hard WHERE Manufacturer = '{0}' AND Model = '{1}' AND OptName = '{2}'", EscapeSql(_manufacturer), EscapeSql(_model), EscapeSql(selectedItem)));

            // COUNT(*) comes back as a string. For example, if the deleted row was the model's
            // only option, it is "0", and Convert.ToInt32 turns it into 0.
            string countOfOptName = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("SELECT COUNT(*) FROM '{0}' WHERE Manufacturer = '{1}' AND Model = '{2}'", "Options_Hard", EscapeSql(_manufacturer), EscapeSql(_model)));
            
            if (Convert.ToInt32(countOfOptName) == 0)
            {
                // The flag is cleared only on rows where User = 'Yes'; the same update is then
                // repeated on Full_Table.
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'", EscapeSql(_table), "No", EscapeSql(_manufacturer), EscapeSql(_model)));
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";", string.Format("UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'", "Full_Table", "No", EscapeSql(_manufacturer), EscapeSql(_model)));
            }

            // Reloading resets the selection, so the description and canvas are cleared after it
            // to match.
            FillHardOptLB(_manufacturer, _model, HO_ListBox, _address);
            TextBlock_Description.Text = "";
            Block_Canvas.Children.Clear();
        }

        private async void Parameters_BTN_Click(object sender, RoutedEventArgs e)
        {
            string _ho = HO_ListBox.SelectedValue.ToString();

            // The dialog gets the folder, the manufacturer and the selected option name, but not
            // the model.
            ParameterValues pv = new ParameterValues(_address, _manufacturer, _ho);
            await pv.ShowDialog(this);
        }

        private async void CopyBTN_Click(object sender, RoutedEventArgs e)
        {
            // The leading true argument and the current context are passed to DeviceList; the list
            // is reloaded after it closes so it picks up any copied options.
            DeviceList dl = new DeviceList(true, _address, _manufacturer, _model, _table);
            await dl.ShowDialog(this);

            FillHardOptLB(_manufacturer, _model, HO_ListBox, _address);
        }
    }
}
