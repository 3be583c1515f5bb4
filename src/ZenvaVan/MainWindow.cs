/*
 * Builds the main window of a device database editor in which three list boxes drill down from a
 * database file to a table to a device model. Each database is a file with an .xml extension that
 * the code opens as an SQLite database in the folder held in _addressOfBases. The constructor
 * settles that folder, copying bundled files into a new default one on first use, and then fills
 * the three lists and selects the first entry of each. The selection handlers repeat that cascade,
 * and the lookup helpers read single columns of the row whose Manufacturer equals the database
 * name and whose Model equals the device.
 */
using Avalonia.Controls;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.IO;
using Avalonia.Input;
using ElmeDor.Additional;
using ElmeDor;
using System.Collections.ObjectModel;

namespace ZenvaVan;

public partial class MainWindow : Window
{
    /// <summary>
    /// Name of the selected database file without its extension; the lookup helpers also bind it as
    /// the Manufacturer value, so a file named Kramer.xml matches rows whose Manufacturer is
    /// 'Kramer'.
    /// </summary>
    static string Database;
    /// <summary>
    /// Name of the selected table inside the current database.
    /// </summary>
    static string Table;
    /// <summary>
    /// Model of the selected device, compared with the Model column.
    /// </summary>
    static string Device;
    static string Description_Of_Device;
    static string ShortName;
    static string ShortModel;
    static string Sysname;
    static string INs;
    static string OUTs;
    static string Power;
    static string Options;
    static string Hard_Options;
    static string Block_Form;
    static string Fullname;
    /// <summary>
    /// Folder that holds the database files; every connection string is built by combining it with
    /// the database name plus ".xml".
    /// </summary>
    static string _addressOfBases;
    ElmeDor.GUI.ProgressBarWindow? pbw = null;
    private ObservableCollection<Item> _searchEverywhere = new ObservableCollection<Item>();
    List<string> models = new List<string>();
    /// <summary>
    /// Both selection handlers do nothing while this is not true.
    /// </summary>
    bool updateListboxes = true;

    public MainWindow()
    {
        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // The shared database folder is created if it is missing, before any other path is
        // checked.
        if (!Directory.Exists(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath())) Directory.CreateDirectory(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath());

        // The verbatim literal is the text C:\\ with two backslashes, and the default folder is
        // set up only when the stored path equals it exactly. If the default folder already
        // exists, nothing is saved or copied, and the stored path keeps that value.
        if (ApplicationSettingsManager.Current.GetCurrentDatabasePath() == @"C:\\")
        {
            string defaultPath = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "AVCAD",
                "Databases"
            );

            if (!Directory.Exists(defaultPath))
            {
                Directory.CreateDirectory(defaultPath);

                // The new path is saved before any file is copied. If a copy below fails, that is
                // reported and the window opens on the new folder; the copy is not retried on a
                // later start.
                ApplicationSettingsManager.Current.SetCurrentDatabasePath(defaultPath);
                ApplicationSettingsManager.Save();

                // The source paths are relative, so they resolve against the process working
                // directory. Because overwrite is false, a file already at the target raises
                // IOException, and the first failure of any kind skips every copy after it.
                try
                {
                    File.Copy(@"..\..\Database\Databases Resources\AJA.xml", Path.Combine(defaultPath, "AJA.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Biamp.xml", Path.Combine(defaultPath, "Biamp.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\BlackmagicDesign.xml", Path.Combine(defaultPath, "BlackmagicDesign.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Bosch.xml", Path.Combine(defaultPath, "Bosch.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Crestron.xml", Path.Combine(defaultPath, "Crestron.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Extron.xml", Path.Combine(defaultPath, "Extron.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Gefen.xml", Path.Combine(defaultPath, "Gefen.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\GrassValley.xml", Path.Combine(defaultPath, "GrassValley.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Kramer.xml", Path.Combine(defaultPath, "Kramer.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Qlogic.xml", Path.Combine(defaultPath, "Qlogic.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\QSC.xml", Path.Combine(defaultPath, "QSC.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Samsung.xml", Path.Combine(defaultPath, "Samsung.xml"), false);
                    File.Copy(@"..\..\Database\Databases Resources\Sennheiser.xml", Path.Combine(defaultPath, "Sennheiser.xml"), false);
                }
                catch (IOException ex)
                {
                    MessageBox.Show("The default databases could not be copied: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
                }
            }
        }

        // The path is read again because the block above may have replaced it.
        var address = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        // The folder must be known before the lists are filled, because each fill method builds
        // its file path from it.
        _addressOfBases = address;
        CheckFolderExist(_addressOfBases);
        CheckFolderForFalseStart(_addressOfBases);

        // The named controls exist only after InitializeComponent, so every access to the lists
        // and buttons comes after this call.
        InitializeComponent();

        // Both add buttons start disabled; the selection handlers enable them once the list above
        // each button is non-empty.
        Button_Tables_Add.IsEnabled = false;
        Button_Devices_Add.IsEnabled = false;

        // Version and path are joined with no separator between them.
        MW.Title = StaticProperties.Version + address + "                    Mode: Device edit";

        List<string> list = new List<string>();

        // The database names shown are the .xml file names in the folder without extension, in
        // default string order, so Biamp.xml appears as Biamp and sorts before Bosch.
        string[] xmls = Directory.GetFiles(_addressOfBases, "*.xml");

        list = xmls.ToList().OrderBy(x => x).ToList();

        foreach (string xml in list) Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(xml));

        // Each level of the cascade is filled only when the level above has items, and the first
        // entry is selected when none is selected yet, so an empty folder leaves all three lists
        // empty.
        if (Listbox_Base.Items.Count != 0)
        {
            if (Listbox_Base.SelectedIndex == -1) Listbox_Base.SelectedIndex = 0;
            Database = Listbox_Base.SelectedValue.ToString();
            FillDataComboBases(Database, Listbox_Tables);
        }

        if (Listbox_Tables.Items.Count != 0)
        {
            if (Listbox_Tables.SelectedIndex == -1) Listbox_Tables.SelectedIndex = 0;
            if (Listbox_Tables.SelectedValue != null)
            {
                Table = Listbox_Tables.SelectedValue.ToString();
                // Unlike the selection handler, the constructor does not catch errors from this
                // query, so a failing table read leaves the constructor.
                FillDataComboTables(Database, Table, Listbox_Devices);
            }
        }

        if (Listbox_Devices.Items.Count != 0)
        {
            if (Listbox_Devices.SelectedIndex == -1) Listbox_Devices.SelectedIndex = 0;
            if (Listbox_Devices.SelectedValue != null)
            {
                Device = Listbox_Devices.SelectedValue.ToString();
                Description_Of_Device = GetDescriptionOfDevice(Database, Table, Device);
                Textbox_Description.Text = Description_Of_Device;
            }
        }
        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        // Only the exact values "Dark" and "Light" change the tab header colour; any other theme
        // value keeps the default foreground.
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            TabItem_MainInfo.Foreground = new SolidColorBrush(Color.Parse("Snow"));
            TabItem_Parameters.Foreground = new SolidColorBrush(Color.Parse("Snow"));
        }
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
        {
            TabItem_MainInfo.Foreground = new SolidColorBrush(Color.Parse("#202020"));
            TabItem_Parameters.Foreground = new SolidColorBrush(Color.Parse("#202020"));
        }

    }



    /// <summary>
    /// Lists the user table names of the given database file in name order, leaving out
    /// sqlite_sequence and the three tables Options, Options_Hard and Full_Table, and makes them
    /// the items of the given list box. Any error is shown in a message box, and the list then
    /// keeps its previous items.
    /// </summary>
    private void FillDataComboBases(string database, ListBox LB)
    {
        try
        {
            List<string> comboSource = new List<string>();

            string dbPath = Path.Combine(_addressOfBases, database + ".xml");

            using (var connection = new SqliteConnection($"Data Source={dbPath}"))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                    @"
                    SELECT name 
                    FROM sqlite_master 
                    WHERE type='table' 
                      AND name NOT IN ('sqlite_sequence', 'Options', 'Options_Hard', 'Full_Table')
                    ORDER BY name";

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            comboSource.Add(reader.GetString(0));
                        }
                    }
                }
            }

            LB.ItemsSource = comboSource;
        }
        catch (Exception ex)
        {
            ElmeDor.MessageBox.Show(ex.Message, "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
        }
    }


    /// <summary>
    /// Reacts to a new database choice by refilling the table list and selecting its first table.
    /// An active search-everywhere mode is turned off and its text cleared first, so the lists
    /// return to browsing one database.
    /// </summary>
    private void Listbox_Base_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (updateListboxes == true)
        {
            if (SearchEverywhereCheckBox.IsChecked == true)
            {
                SearchEverywhereCheckBox.IsChecked = false;
                TextBox_Find_Device.Text = string.Empty;
            }

            try
            {

                if (Listbox_Base.Items.Count != 0)
                {
                    if (Listbox_Base.SelectedIndex == -1) Listbox_Base.SelectedIndex = 0;

                    if (Listbox_Base.SelectedValue != null)
                    {
                        Database = Listbox_Base.SelectedValue.ToString();
                        FillDataComboBases(Database, Listbox_Tables);

                        if (Listbox_Tables.SelectedIndex == -1) Listbox_Tables.SelectedIndex = 0;
                    }
                }
                // The add-table button is enabled exactly when the database list has at least one
                // entry.
                if (Listbox_Base.Items.Count == -1 || Listbox_Base.Items.Count == 0)
                {
                    Button_Tables_Add.IsEnabled = false;
                }
                else
                {
                    Button_Tables_Add.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                ElmeDor.MessageBox.Show(ex.Message, "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
            }
        }
    }

    /// <summary>
    /// Fills the list box with the Model column of every row in the table, sorted by model. The
    /// table name is put in double quotes with each inner double quote doubled, so a name such as
    /// Video "HD" becomes "Video ""HD""". Exceptions are not caught here and pass to the caller.
    /// </summary>
    private void FillDataComboTables(string database, string table, ListBox LB)
    {
        List<string> comboSource = new List<string>();
        string dbPath = Path.Combine(_addressOfBases, database + ".xml");

        using (var connection = new SqliteConnection($"Data Source={dbPath}"))
        {
            connection.Open();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = $"SELECT Model FROM \"{table?.Replace("\"", "\"\"")}\" ORDER BY Model";

                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        comboSource.Add(reader.GetString(0));
                    }
                }
            }
        }

        LB.ItemsSource = comboSource;
    }

    private void FillDataComboTables(ListBox LB)
    {
        // An empty string is an enumerable with no characters, so the list box is left with no
        // items.
        LB.ItemsSource = "";
    }

    /// <summary>
    /// Reacts to a new table choice by filling the device list from it, or emptying the device
    /// list, canvas and description when there are no tables, and then selects the first device.
    /// </summary>
    private void Listbox_Tables_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (updateListboxes == true)
        {
            if (SearchEverywhereCheckBox.IsChecked == true)
            {
                SearchEverywhereCheckBox.IsChecked = false;
                // The chosen table is saved before the search text is cleared and restored
                // afterwards, so the table the user clicked stays selected.
                var item = Listbox_Tables.SelectedItem;
                TextBox_Find_Device.Text = string.Empty;
                Listbox_Tables.SelectedItem = item;
            }

            try
            {

                if (Listbox_Tables.Items.Count != 0)
                {
                    if (Listbox_Tables.SelectedIndex == -1) Listbox_Tables.SelectedIndex = 0;

                    if (Listbox_Tables.SelectedValue != null)
                    {
                        Table = Listbox_Tables.SelectedValue.ToString();
                        FillDataComboTables(Database, Table, Listbox_Devices);
                    }
                }
                else
                {
                    FillDataComboTables(Listbox_Devices);
                    Block_Canvas.Children.Clear();
                    Textbox_Description.Text = "";
                }
                if (Listbox_Tables.Items.Count == -1 || Listbox_Tables.Items.Count == 0)
                {
                    Button_Devices_Add.IsEnabled = false;
                }
                else
                {
                    Button_Devices_Add.IsEnabled = true;
                }
                // The canvas and description are cleared on every table change, not only when the
                // list is empty.
                Block_Canvas.Children.Clear();
                Textbox_Description.Text = string.Empty;
                if (Listbox_Devices.Items.Count > 0)
                {
                    // The first device is selected only when a table name has been set.
                    if (!String.IsNullOrEmpty(Table))
                    {
                        Listbox_Devices.SelectedItem = Listbox_Devices.Items[0];
                    }
                }

            }
            catch (Exception ex)
            {
                ElmeDor.MessageBox.Show(ex.Message, "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
            }
        }
    }

    /// <summary>
    /// Returns the Options_Hard value of the matching row. When no row matches, ExecuteScalar gives
    /// null and ToString throws, so the catch returns "No"; a NULL column comes back as DBNull,
    /// whose text is the empty string.
    /// </summary>
    private String GetHOOfDevice(string Database, string Table, string Device)
    {
        try
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {

                    // The table name goes into single quotes with inner single quotes doubled, and
                    // SQLite reads a quoted name after FROM as the table name. Manufacturer and
                    // model are passed as parameters, and a null argument becomes DBNull.
                    cmd.CommandText = "select Options_Hard  from '" + Table?.Replace("'", "''") + "' WHERE Manufacturer = $manufacturer AND Model = $model";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("$manufacturer", (object?)Database ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$model", (object?)Device ?? DBNull.Value);

                    string Hard_Option = cmd.ExecuteScalar().ToString();
                    return Hard_Option;
                }
            }
        }
        catch (Exception ex)
        {
            return "No";
        }
    }

    /// <summary>
    /// Same lookup as GetHOOfDevice, but it reads the Options column; a missing row or any error
    /// returns "No", and a NULL value returns an empty string.
    /// </summary>
    private String GetSOOfDevice(string Database, string Table, string Device)
    {
        try
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {

                    cmd.CommandText = "select Options  from '" + Table?.Replace("'", "''") + "' WHERE Manufacturer = $manufacturer AND Model = $model";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("$manufacturer", (object?)Database ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$model", (object?)Device ?? DBNull.Value);

                    string Hard_Option = cmd.ExecuteScalar().ToString();
                    return Hard_Option;
                }
            }
        }
        catch (Exception ex)
        {
            return "No";
        }
    }

    /// <summary>
    /// Same lookup, reading the Comment column that the window shows as the device description. Any
    /// failure, including a missing row, returns an empty string, so the description box is simply
    /// left blank.
    /// </summary>
    private String GetDescriptionOfDevice(string Database, string Table, string Device)
    {
        try
        {
            using (SqliteConnection con = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {

                    cmd.CommandText = "select Comment  from '" + Table?.Replace("'", "''") + "' WHERE Manufacturer = $manufacturer AND Model = $model";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("$manufacturer", (object?)Database ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("$model", (object?)Device ?? DBNull.Value);

                    string Hard_Option = cmd.ExecuteScalar().ToString();
                    return Hard_Option;
                }
            }
        }
        catch (Exception ex)
        {
            return "";
        }
    }
}
