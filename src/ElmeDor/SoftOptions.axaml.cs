/*
 * Lists, shows, adds and deletes the software options of one manufacturer and model in a SQLite
 * file, and opens related dialogs for the selected option. The constructor fills the list box and
 * stores the manufacturer, table, model and folder, which every handler then uses to build the
 * same connection string. The add and delete handlers write to the Options table and then set the
 * Options column of the chosen table and of Full_Table, for rows whose User is 'Yes', to match
 * whether any options remain. After each change the list is reloaded from the database and the
 * description is cleared.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ElmeDor;
using ElmeDor.GUI;
using System.IO;
using Microsoft.Data.Sqlite;

namespace ElmeDor;

public partial class SoftOptions : Window
{
    /// <summary>
    /// Each window keeps its own values, which its constructor sets for the handlers.
    /// </summary>
    private string _optName;
    private string _optDescr;
    private bool _optionsExist;
    /// <summary>
    /// Used twice: as the file name in the folder, with ".xml" appended, and as the Manufacturer
    /// value in every query.
    /// </summary>
    private string _database;
    private string _table;
    private string _device;
    private string _address;
    
    /// <summary>
    /// Sets up only the XAML components, so no list is filled and the fields stay unset.
    /// </summary>
    public SoftOptions()
    {
        InitializeComponent();
    }
    
    public SoftOptions(string Database, string Table, string Device, string _addressOfBases)
    {
        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        
        InitializeComponent();
        
        // The list is filled before the fields are assigned, so its arguments are passed in
        // directly.
        FillSoftOptLB(Database, Device, Listbox_SoftOptions, _addressOfBases);
        // ItemCount reflects the ItemsSource that FillSoftOptLB has just assigned, so three stored
        // options make this true and none make it false.
        _optionsExist = Listbox_SoftOptions.ItemCount > 0;
        
        _database = Database;
        _table = Table;
        _device = Device;
        _address = _addressOfBases;
        
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
    }
    
    /// <summary>
    /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
    /// O'Neil becomes O''Neil. A null value becomes an empty string.
    /// </summary>
    private static string EscapeSql(string? value)
    {
        return value?.Replace("'", "''") ?? "";
    }
    
    private void Listbox_SoftOptions_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Any exception is swallowed and the description keeps its old text. One case is a null
        // SelectedValue after a reload clears the selection.
        try
        {
            string optName = Listbox_SoftOptions.SelectedValue.ToString();
            
            TextBlock_Description.Text = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"SELECT Comment FROM Options WHERE OptName = '{EscapeSql(optName)}' AND Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}'");
        }
        catch (Exception)
        {
            return;
        }
    }
    
    public bool ReturnIfOptionsExist()
    {
        // Set when the window opens, by a confirmed add, and back to false when the last option
        // is deleted.
        return _optionsExist;
    }
    
    private async void Add_SoftOption_BTN_Click(object? sender, RoutedEventArgs e)
    {
        // Passes the names currently in the list to the add dialog.
        List<string> opt = new List<string>();
        
        foreach (string item in Listbox_SoftOptions.Items)
        {
            opt.Add(item);
        }

        AddSoftOption AddSoftOpt = new AddSoftOption(opt);
        bool? result = await AddSoftOpt.ShowDialog<bool?>(this);

        // A null result from closing the dialog without a value counts the same as false.
        if (result == true)
        {
            _optName = AddSoftOpt.ReturnOptName();
            _optDescr = AddSoftOpt.ReturnOptDescr();
            
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"INSERT INTO '{"Options"}' (Manufacturer, Model, OptName, Comment, Counter_Options) VALUES ('{EscapeSql(_database)}','{EscapeSql(_device)}','{EscapeSql(_optName)}','{EscapeSql(_optDescr)}','{"No"}')");
            
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"UPDATE '{EscapeSql(_table)}' SET Options = '{"Yes"}' WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}' AND User = '{"Yes"}'");
            
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"UPDATE '{"Full_Table"}' SET Options = '{"Yes"}' WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}' AND User = '{"Yes"}'");
            
            FillSoftOptLB(_database, _device, Listbox_SoftOptions, _address);
            // Reloading the list resets the selection, so the old description would no longer
            // match.
            TextBlock_Description.Text = "";

            _optionsExist = true;
        }
    }
    
    private async void Delete_SoftOption_BTN_Click(object? sender, RoutedEventArgs e)
    {
        MessageBox.MessageBoxResult result = await MessageBox.Show("Do you really want to delete Soft Option?", "Information",
            MessageBox.MessageBoxButton.YesNo);

        // Only an explicit No cancels; any other result goes on to delete.
        if (result == MessageBox.MessageBoxResult.No)
        {
            return;
        }
        
        string? selectedItem = Listbox_SoftOptions.SelectedValue.ToString();
        
        SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
            $"DELETE FROM Options WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}' AND OptName = '{EscapeSql(selectedItem)}'");
        
        //Check if there are at least one option for the database
        string countOfOptName = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
            $"SELECT COUNT(*) FROM '{"Options"}' WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}'");

        // ReturnValue yields the count as text, for example "0", which is parsed here. The flags
        // are cleared only when the last option of this model is gone.
        if (Convert.ToInt32(countOfOptName) == 0)
        {
            _optionsExist = false;
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"UPDATE '{EscapeSql(_table)}' SET Options = '{"No"}' WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}' AND User = 'Yes'");
            
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_address, _database + ".xml") + ";",
                $"UPDATE '{"Full_Table"}' SET Options = '{"No"}' WHERE Manufacturer = '{EscapeSql(_database)}' AND Model = '{EscapeSql(_device)}' AND User = 'Yes'");
        }

        // The list is reloaded whether or not the flags were changed.
        FillSoftOptLB(_database, _device, Listbox_SoftOptions, _address);
        TextBlock_Description.Text = "";
    }
    
    /// <summary>
    /// Uses parameters rather than the fields, so the constructor can call it before
    /// assigning them.
    /// </summary>
    private void FillSoftOptLB(string Database, string Device, ListBox LB, string _addressOfBases)
    {
        List<string> OptName = new List<string>();
        
        // The values are bound as parameters here rather than escaped into the SQL text. The rows
        // are sorted by OptName.
        using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
        {
            conn.Open();

            var cmd = conn.CreateCommand();
            cmd.CommandText = @"SELECT OptName 
          FROM Options 
          WHERE Manufacturer = @manufacturer 
            AND Model = @model
          ORDER BY OptName";
            
            cmd.Parameters.AddWithValue("@manufacturer", Database);
            cmd.Parameters.AddWithValue("@model", Device);

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    OptName.Add(reader.GetString(0));
                }
            }
        }

        // Assigning a new list replaces all items at once and drops the previous selection.
        LB.ItemsSource = OptName;
    }
    
    private async void Parameters_BTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // With nothing selected this throws, and the catch below shows the exception message
            // instead of opening the dialog.
            string SoftOpt = Listbox_SoftOptions.SelectedValue.ToString();

            ParameterValues PV = new ParameterValues(_address, _database, SoftOpt);
            await PV.ShowDialog(this);
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", 
                MessageBox.MessageBoxButton.OK);
        }
    }
    
    private async void CopyBTN_Click(object? sender, RoutedEventArgs e)
    {
        // Passes false as the first argument, together with the folder, manufacturer, model and
        // table of this window.
        DeviceList DL = new DeviceList(false, _address, _database, _device, _table);
        await DL.ShowDialog(this);
        
        // Reloads the list once the dialog closes, so it matches the database as it is then.
        FillSoftOptLB(_database, _device, Listbox_SoftOptions, _address);
    }
}
