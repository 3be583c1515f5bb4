/*
 * Shows device models read from a manufacturer's database file, limited to models flagged for hard
 * or soft options depending on the constructor flag. The constructor queries the file once, keeps
 * the result in _devices and binds it to the list box. It also attaches a one-item context menu
 * that opens an OptionsList dialog for the selected model. Typing in the search box rebinds the
 * list box to a filtered copy of _devices, so the stored list is not changed by searching.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using ElmeDor.SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeDor.GUI;

public partial class DeviceList : Window
{
    private bool _hard = false;
    private string _address = "";
    private string _manufacturer = "";
    private string _oldModel = "";
    private string _table = "";
    /// <summary>
    /// Unfiltered constructor result that the search filter reads from; stays empty when the
    /// parameterless constructor is used.
    /// </summary>
    private List<string> _devices = new List<string>();

    /// <summary>
    /// Loads no list and attaches no context menu, since the fields keep their defaults.
    /// </summary>
    public DeviceList()
    {
        InitializeComponent();
    }

    public DeviceList(bool hard, string address, string manufacturer, string oldModel, string table)
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        _hard = hard;
        _address = address;
        _manufacturer = manufacturer;
        _oldModel = oldModel;
        _table = table;

        // The flag picks both the column tested (Options_Hard or Options) and which click handler
        // the menu item gets.
        if (_hard == true)
        {
            string query = @"SELECT Model from Full_Table WHERE Options_Hard='Yes'ORDER BY Model";
            // For example, address "C:\db" and manufacturer "X" give "Data Source=C:\db\X.xml;".
            string connectionString = $"Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";";
            string columnName = "Model";
            List<string> list = SQLiteMethods.ReturnList(connectionString, query, columnName);
            DevicesListBox.ItemsSource = list;
            _devices = list;

            ContextMenu contextMenu = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Select Hard Option(s)";

            menuItem.Click += SelectHardOption_Click;

            // Добавляем пункт в контекстное меню
            contextMenu.Items.Add(menuItem);

            // Назначаем контекстное меню для ListBox
            DevicesListBox.ContextMenu = contextMenu;
        }
        else
        {
            string query = @"SELECT Model from Full_Table WHERE Options='Yes' ORDER BY Model";
            string connectionString = $"Data Source=" + Path.Combine(_address, _manufacturer + ".xml") + ";";
            string columnName = "Model";
            List<string> list = SQLiteMethods.ReturnList(connectionString, query, columnName);
            DevicesListBox.ItemsSource = list;
            _devices = list;

            ContextMenu contextMenu = new ContextMenu();

            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Select Soft Option(s)";

            menuItem.Click += SelectSoftOption_Click;

            // Добавляем пункт в контекстное меню
            contextMenu.Items.Add(menuItem);

            // Назначаем контекстное меню для ListBox
            DevicesListBox.ContextMenu = contextMenu;
        }
    }

    private async void SelectHardOption_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // With nothing selected, SelectedItem is null, so ToString throws and the catch shows
            // that message instead of opening the dialog.
            OptionsList ol = new OptionsList(true, _address, _manufacturer, DevicesListBox.SelectedItem.ToString(), _oldModel, _table);

            bool result = await ol.ShowDialog<bool>(this);

            if (result == true)
            {
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    private async void SelectSoftOption_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Same as the hard handler except for the false flag passed to OptionsList.
            OptionsList ol = new OptionsList(false, _address, _manufacturer, DevicesListBox.SelectedItem.ToString(), _oldModel, _table);

            bool result = await ol.ShowDialog<bool>(this);

            if (result == true)
            {
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // An empty box restores the full stored list.
        if (SearchTextBox.Text.Length == 0)
        {
            DevicesListBox.ItemsSource = _devices;
        }
        else
        {
            // Both sides are upper-cased, so "ab" matches "XAB-1"; each keystroke builds a new
            // list.
            DevicesListBox.ItemsSource = _devices.Where(x => x.ToUpper().Contains(SearchTextBox.Text.ToUpper())).ToList();
        }
    }
}
