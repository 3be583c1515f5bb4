/*
 * A dialog for choosing one kit and a quantity, either blank or prefilled from an existing
 * KitQuantity for editing. Both constructors create the Kits table in Parameters.sqlite3 under the
 * current database path if it is missing, then fill the combo box with "title version" strings.
 * Submit stores the choice and closes with true. The caller then reads ReturnKit and
 * ReturnQuantity. Cancel closes with false.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ElmeDor.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeDor.Kits.GUI;

public partial class SelectKit : Window
{
    private string _kit;
    private string _addressOfBases = "";
    private string _quantity = "1";
    private bool _edit = false;

    public SelectKit()
    {
        InitializeComponent();
        // Tunnel routing lets the digit filter see typed text before the TextBox inserts it, so
        // rejected characters never appear.
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        #region Get path of Database
        string path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = path;
        #endregion

        #region Get Kits List
        // The table is created first so the SELECT below has a table to read, even on a new
        // database file.
        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "CREATE TABLE IF NOT EXISTS Kits ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_title VARCHAR(250), kit_version VARCHAR(250))");

        List<Kit> kits = SoftDatabase.ReturnKits($"Data Source={Path.Combine(path, "Parameters.sqlite3")}", "SELECT * FROM Kits");
        KitComboBox.ItemsSource = kits.Select(x => $"{x.KitTitle} {x.KitVersion}").ToList();
        #endregion
        _edit = false;
    }
    public SelectKit(KitQuantity kq)
    {
        InitializeComponent();
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        #region Get path of Database
        string path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = path;
        #endregion

        #region Get Kits List
        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "CREATE TABLE IF NOT EXISTS Kits ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_title VARCHAR(250), kit_version VARCHAR(250))");

        List<Kit> kits = SoftDatabase.ReturnKits($"Data Source={Path.Combine(path, "Parameters.sqlite3")}", "SELECT * FROM Kits");
        KitComboBox.ItemsSource = kits.Select(x => $"{x.KitTitle} {x.KitVersion}").ToList();
        // Selection matches by string equality, so kq.Kit must use the same "title version" form
        // or nothing is selected.
        KitComboBox.SelectedItem = kq.Kit;
        QuantityTextBox.Text = kq.Quantity;
        #endregion
        _edit = true;
    }
    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // With no kit selected, SelectedItem is null and ToString throws; the catch shows the
            // message and keeps the window open.
            _kit = KitComboBox.SelectedItem.ToString();
            _quantity = QuantityTextBox.Text;
        }
        catch (Exception)
        {
            MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
            return;
        }

        this.Close(true);
    }
    public string ReturnKit()
    { 
        return _kit;
    }
    public string ReturnQuantity()
    {
        return _quantity;
    }

    private void CancelBTN_Click(object? sender, RoutedEventArgs e)
    {
        this.Close(false);
    }

    private void QuantityTextBox_TextInput(object? sender, TextInputEventArgs e)
    {
        // Only the first character is tested: typing "a" is blocked, while "7" or backspace pass.
        if (!char.IsControl(e.Text,0) && !char.IsDigit(e.Text, 0))
        {
            e.Handled = true;
        }
    }
}
