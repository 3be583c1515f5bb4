/*
 * Adds a device row to a kit, or edits an existing one, by writing to the KitsDevices table of
 * Parameters.sqlite3 in the current database folder. The manufacturer choices are the file names
 * in that folder without their extensions. Choosing a manufacturer opens the matching ".xml"
 * database and loads its Model column into the model box. The Kit constructor sets up insert mode
 * and the KitDevice constructor sets up edit mode; the mode is kept in _edit, which the submit
 * handler reads to pick INSERT or UPDATE. A successful save closes the window with the result
 * true, and the "submit and add" path also sets a flag that callers read through GetShowAgain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeDor.Classes;
using ElmeDor.SQLite;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;

namespace ElmeDor.Kits.GUI;

public partial class CreateKitDevice : Window
{
    /// <summary>
    /// _models holds the models last loaded for the selected manufacturer and serves as the model
    /// box's item source.
    /// </summary>
    private List<string> _models = [];
    private List<string> _manufacturers = [];

    /// <summary>
    /// _kd is set only by the edit constructor; its ID picks the row to update.
    /// </summary>
    private KitDevice _kd;

    /// <summary>
    /// False means insert and true means update; SubmitBTN_Click branches on this value.
    /// </summary>
    private bool _edit = false;

    /// <summary>
    /// _kit is set only by the Kit constructor; its ID is written as kit_id for inserted rows.
    /// </summary>
    private Kit _kit;

    private string _addressOfBases = "";

    /// <summary>
    /// This is set to true only after a successful SubmitAndAddBTN_Click.
    /// </summary>
    private bool _showAgain = false;

    public CreateKitDevice()
    {
        InitializeComponent();
        // Tunnel routing lets the digit filter see typed text before the text box inserts it.
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
    }

    public CreateKitDevice(Kit kit)
    {
        InitializeComponent();
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        var addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressOfBases;
        _edit = false;
        _kit = kit;
        var lst = GetFilesFromFolder(_addressOfBases);
        // Extensions are dropped for display, so "Acme.xml" appears as "Acme";
        // GetModelsFromDatabase adds ".xml" back.
        ManufacturerCombobox.ItemsSource = lst.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        // No manufacturer is selected yet, so SelectedItem is null, the load lands in the catch,
        // and the model list starts empty.
        GetModelsFromDatabase(ManufacturerCombobox, ModelCombobox);
        QuantityTextBox.Text = "1";
        // A prefix length of 0 lets the drop-down list every item while the text is empty.
        ManufacturerCombobox.MinimumPrefixLength = 0;
        ManufacturerCombobox.MaxDropDownHeight = 600;
        ModelCombobox.MinimumPrefixLength = 0;
        ModelCombobox.MaxDropDownHeight = 600;
        // The open is posted to the UI dispatcher so it runs after the focus change has been
        // handled.
        ManufacturerCombobox.GotFocus += (_, __) => Dispatcher.UIThread.Post(() => ManufacturerCombobox.IsDropDownOpen = true);
        ModelCombobox.GotFocus += (_, __) => Dispatcher.UIThread.Post(() => ModelCombobox.IsDropDownOpen = true);

        // An empty search shows every item; otherwise the match is a case-insensitive substring,
        // so "sam" matches "Samsung".
        ManufacturerCombobox.ItemFilter = (search, item) =>
            string.IsNullOrWhiteSpace(search) || item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;

        ModelCombobox.ItemFilter = (search, item) =>
            string.IsNullOrWhiteSpace(search) || item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) == true;
    }

    private void ModelCombobox_TextInput(object? sender, Avalonia.Input.TextInputEventArgs e)
    {
    }

    public CreateKitDevice(KitDevice kd)
    {
        InitializeComponent();
        QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        _kd = kd;
        string addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressOfBases;
        _edit = true;
        var lst = GetFilesFromFolder(_addressOfBases);
        ManufacturerCombobox.ItemsSource = lst.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        GetModelsFromDatabase(ManufacturerCombobox, ModelCombobox);
        // These lines pre-fill the boxes with the stored device values for editing.
        ManufacturerCombobox.SelectedItem = kd.Manufacturer;
        ModelCombobox.SelectedItem = kd.Model;
        QuantityTextBox.Text = kd.Quantity;
        ManufacturerCombobox.MinimumPrefixLength = 0;
        ManufacturerCombobox.MaxDropDownHeight = 600;
        ModelCombobox.MinimumPrefixLength = 0;
        ModelCombobox.MaxDropDownHeight = 600;
        ManufacturerCombobox.GotFocus += (_, __) => Dispatcher.UIThread.Post(() => ManufacturerCombobox.IsDropDownOpen = true);
        ModelCombobox.GotFocus += (_, __) => Dispatcher.UIThread.Post(() => ModelCombobox.IsDropDownOpen = true);
    }

    /// <summary>
    /// The connection string is built from the selected manufacturer plus ".xml". Any exception,
    /// including a null selection, leaves an empty model list instead of failing.
    /// </summary>
    private void GetModelsFromDatabase(AutoCompleteBox manufacturers, AutoCompleteBox models)
    {
        try
        {
            string sql = "SELECT Model from Full_Table";
            string conString = "Data Source=" + Path.Combine(_addressOfBases, $"{manufacturers.SelectedItem.ToString()}" + ".xml") + ";";
            string parameter = "Model";
            _models = SQLiteMethods.ReturnList(conString, sql, parameter);
            models.ItemsSource = _models;
        }
        catch (Exception)
        {
            _models = [];
            models.ItemsSource = _models;
        }
    }

    /// <summary>
    /// Returns bare file names, not full paths, sorted, and skips names that begin with a dot.
    /// </summary>
    private List<string> GetFilesFromFolder(string folder)
    {
        List<string> files = new();
        string[] entries = Directory.GetFiles(folder);
        foreach (var entry in entries)
        {
            if (Path.GetFileName(entry).StartsWith("."))
            {
                continue;
            }

            files.Add(Path.GetFileName(entry));
        }

        files = files.OrderBy(x => x).ToList();
        return files;
    }

    public bool GetShowAgain()
    {
        return _showAgain;
    }

    /// <summary>
    /// Doubles single quotes so the value stays inside its quoted literal, for example O'Neil
    /// becomes O''Neil; null becomes an empty string.
    /// </summary>
    private static string EscapeSql(string? value)
    {
        return value?.Replace("'", "''") ?? "";
    }

    /// <summary>
    /// Any exception, such as a null selection whose ToString throws or a failed query, shows a
    /// message and keeps the dialog open.
    /// </summary>
    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        if (!_edit)
        {
            try
            {
                string conString = "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";";
                string query = "INSERT INTO KitsDevices(manufacturer,model,quantity,kit_id) VALUES('{0}','{1}','{2}','{3}');";
                SoftDatabase.RunQuery(conString, string.Format(query, EscapeSql(ManufacturerCombobox.SelectedItem.ToString()), EscapeSql(ModelCombobox.SelectedItem.ToString()), EscapeSql(QuantityTextBox.Text), EscapeSql(_kit.ID?.ToString())));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            Close(true);
        }
        else
        {
            try
            {
                string conString = "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";";
               // The update matches on the row id and leaves kit_id unchanged.
               string query = "UPDATE KitsDevices SET manufacturer = '{0}', model = '{1}',quantity = '{2}' WHERE id = '{3}'";
                SoftDatabase.RunQuery(conString, string.Format(query, EscapeSql(ManufacturerCombobox.SelectedItem.ToString()), EscapeSql(ModelCombobox.SelectedItem.ToString()), EscapeSql(QuantityTextBox.Text), EscapeSql(_kd.ID?.ToString())));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

            Close(true);
        }
    }

    private void ManufacturerCombobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Reloads the model list whenever a different manufacturer is chosen.
        GetModelsFromDatabase(ManufacturerCombobox, ModelCombobox);
    }

    private void CancelBTN_Click(object? sender, RoutedEventArgs e)
    {
        // Closing without a result lets callers tell a cancel from a save.
        Close();
    }

    private void QuantityTextBox_TextInput(object? sender, Avalonia.Input.TextInputEventArgs e)
    {
        // Only the first character of the input is tested: control characters and digits pass, and
        // anything else is marked handled so it is dropped, for example "7" passes and "x" is
        // blocked.
        if (!char.IsControl(e.Text[0]) && !char.IsDigit(e.Text[0]))
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Runs the same insert as the non-edit submit path and uses _kit, which only the Kit
    /// constructor sets.
    /// </summary>
    private void SubmitAndAddBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            string conString = "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";";
            string query = "INSERT INTO KitsDevices(manufacturer,model,quantity,kit_id) VALUES('{0}','{1}','{2}','{3}');";
            SoftDatabase.RunQuery(conString, string.Format(query, EscapeSql(ManufacturerCombobox.SelectedItem.ToString()), EscapeSql(ModelCombobox.SelectedItem.ToString()), EscapeSql(QuantityTextBox.Text), EscapeSql(_kit.ID?.ToString())));
        }
        catch (Exception ex)
        {
            MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
            return;
        }

        // The flag is set before Close so the caller can read it once the dialog has closed.
        _showAgain = true;
        Close(true);
    }

    private void TextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
    }

    private void ModelCombobox_PreviewKeyUp(object? sender, Avalonia.Input.KeyEventArgs e)
    {
    }
}
