/*
 * Dialog that adds or edits one row of the KitsAdditional table in Parameters.sqlite3, inside the
 * configured database folder. The constructor used sets the mode. The Kit overload prepares an
 * insert for that kit with quantity 1. The KitAdditional overload pre-fills both fields and
 * switches to update. Submit writes the row and closes with true, cancel closes with false, and
 * submit-and-add also raises a flag read through GetShowAgain.
 */
using ElmeDor.Classes;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;

namespace ElmeDor.Kits.GUI;

public partial class CreateKitAdditional : Window
{
    Classes.KitAdditional _kd;
    Classes.Kit _kit;
    List<string> _models = new List<string>();
    List<string> _manufacturers = new List<string>();
    /// <summary>
    /// When true, SubmitBTN_Click runs the UPDATE branch; only the KitAdditional constructor sets
    /// it.
    /// </summary>
    bool _edit = false;
    string _addressOfBases = "";
    /// <summary>
    /// Only SubmitAndAddBTN_Click sets this.
    /// </summary>
    bool _showAgain = false;


    public CreateKitAdditional()
    {
        InitializeComponent();
        // Tunnel routing runs the filter before the text box inserts the typed text, so marking
        // the event handled drops the character.
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
    }

    public CreateKitAdditional(Kit kit)
    {
        InitializeComponent();
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        string addressBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressBases;
        _edit = false;
        _kit = kit;

        QuantityTextBox.Text = "1";
    }

    public CreateKitAdditional(KitAdditional kd)
    {
        InitializeComponent();
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        _kd = kd;
        string addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressOfBases;

        _edit = true;
        AdditionalTextBox.Text = kd.Description;
        QuantityTextBox.Text = kd.Quantity;
    }

    private static string EscapeSql(string? value)
    {
        // Doubles single quotes so the text fits inside the quoted SQL literals, turning O'Ring
        // into O''Ring; null becomes an empty string.
        return value?.Replace("'", "''") ?? "";
    }

    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        if (_edit is false)
        {
            SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";"}", $"INSERT INTO KitsAdditional(description,quantity,kit_id) VALUES('{EscapeSql(AdditionalTextBox.Text)}','{EscapeSql(QuantityTextBox.Text)}','{_kit.ID}');");

            this.Close(true);
        }
        else
        {
            SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";"}", $"UPDATE KitsAdditional SET description = '{EscapeSql(AdditionalTextBox.Text)}', quantity = '{EscapeSql(QuantityTextBox.Text)}' WHERE id = '{_kd.ID}'");

            this.Close(true);
        }
    }

    private void CancelBTN_Click(object? sender, RoutedEventArgs e)
    {
        this.Close(false);
    }

    private void QuantityTextBox_TextInput(object? sender, TextInputEventArgs e)
    {
        // Only the first character of the input is checked: digits and control characters pass,
        // and anything else is discarded.
        if (Char.IsControl(e.Text, 0) is false && Char.IsDigit(e.Text, 0) is false)
        {
            e.Handled = true;
        }
    }

    public bool GetShowAgain()
    {
        return this._showAgain;
    }

    private void SubmitAndAddBTN_Click(object? sender, RoutedEventArgs e)
    {
        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";"}", $"INSERT INTO KitsAdditional(description,quantity,kit_id) VALUES('{EscapeSql(AdditionalTextBox.Text)}','{EscapeSql(QuantityTextBox.Text)}','{_kit.ID}');");

        // Set before Close so the flag is ready when the caller gets the dialog result.
        _showAgain = true;
        this.Close(true);
    }
}
