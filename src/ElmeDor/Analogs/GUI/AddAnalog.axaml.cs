/*
 * A dialog window for entering or editing a pair of manufacturer and model values, stored as one
 * row of the Analogs table in Parameters.sqlite3 inside the database folder. Each constructor
 * resolves that folder, asking for one if the saved path is empty or missing, and fills both
 * manufacturer boxes from the names of the files in it. Picking a manufacturer loads its models
 * from the matching file into the model box on the same side. On submit, the four selections are
 * checked against every stored row, in either order, and then inserted, or in edit mode written
 * over the row that matches the original values in _an. _addressOfBases, _edit and _an are set by
 * the constructors and read when the window is submitted.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ElmeDor.SQLite;
using ElmeDor.Classes;


namespace ElmeDor.Analogs.GUI;

/// <summary>
/// AddAnalog window.
/// </summary>
public partial class AddAnalog : Window
{
    /// <summary>
    /// Holds whichever model list GetModelsFromDatabase loaded last, for either side, so it can
    /// belong to the left or the right model box.
    /// </summary>
    private List<string> _models = [];
    private List<string> _manufacturers = [];
    /// <summary>
    /// Chooses INSERT or UPDATE in SubmitBTN_Click; only the editing constructor sets it to true.
    /// </summary>
    private bool _edit = false;
    /// <summary>
    /// The database folder, used both to list manufacturer files and to build every connection
    /// string.
    /// </summary>
    private string _addressOfBases = "";
    /// <summary>
    /// The values being edited, used in the WHERE clause of the UPDATE; it is only set by the
    /// editing constructor.
    /// </summary>
    private Analog _an;
    /// <summary>
    /// This is a constructor for AddAnalog window.
    /// </summary>
    public AddAnalog()
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        // An empty or missing folder triggers the folder picker, because Directory.GetFiles below
        // needs an existing directory.
        var path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        if (path == "" || !Directory.Exists(path))
        {
            using var folder = new FolderBrowserDialog();
            var result = folder.ShowDialog(this);
            // WaitOnDispatcher blocks until the picker closes. If the user cancels, the
            // constructor returns at once and every box stays empty.
            if (result.WaitOnDispatcher() == DialogResult.OK)
            {
                ApplicationSettingsManager.Current.SetCurrentDatabasePath(folder.SelectedPath);
                ApplicationSettingsManager.Save();
                _addressOfBases = folder.SelectedPath;
                path = folder.SelectedPath;
            }
            else
                return;
        }
        _addressOfBases = path;
        _edit = false;
        var manufacturers = GetFilesFromFolder(_addressOfBases);
        // GetFilesFromFolder returns file names with extensions, which are stripped here, so
        // "a.xml" is listed as "a". GetModelsFromDatabase later adds ".xml" back to build the file
        // path.
        Manufacturer1Combobox.ItemsSource = manufacturers.Select(x=>Path.GetFileNameWithoutExtension(x)).ToList();
        Manufacturer2Combobox.ItemsSource = manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        // A prefix length of 0 lets the box offer suggestions before anything is typed, so the
        // full list can be shown as soon as the box gets focus.
        Manufacturer1Combobox.MinimumPrefixLength = 0;
        Manufacturer1Combobox.MaxDropDownHeight = 600;
        Model1Combobox.MinimumPrefixLength = 0;
        Model1Combobox.MaxDropDownHeight = 600;
        Manufacturer1Combobox.GotFocus += (_, __) =>
        {
            // Post queues the drop-down opening to run after the focus event has been handled,
            // rather than inside the handler.
            Dispatcher.UIThread.Post(() => Manufacturer1Combobox.IsDropDownOpen = true);
        };
        Model1Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Model1Combobox.IsDropDownOpen = true);
        };  
        Manufacturer2Combobox.MinimumPrefixLength = 0;
        Manufacturer2Combobox.MaxDropDownHeight = 600;
        Model2Combobox.MinimumPrefixLength = 0;
        Model2Combobox.MaxDropDownHeight = 600;
        Manufacturer2Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Manufacturer2Combobox.IsDropDownOpen = true);
        };
        Model2Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Model2Combobox.IsDropDownOpen = true);
        };
        // With the dark theme, the four boxes get an explicit black background.
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            Manufacturer1Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Model1Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Manufacturer2Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Model2Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
        }
        // An empty or whitespace search keeps every item. Otherwise an item stays if its text
        // contains the search anywhere, ignoring case, so "ab" keeps "XaBc". Null items are
        // dropped.
        Manufacturer1Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Model1Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Manufacturer2Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Model2Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
    }
    
    /// <summary>
    /// This is a constructor for AddAnalog window for editing.
    /// </summary>
    /// <param name="an">
    /// analog's params.
    /// </param>
    public AddAnalog(Analog an)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        
        var path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        if (path == "" || !Directory.Exists(path))
        {
            using var folder = new FolderBrowserDialog();
            var result = folder.ShowDialog(this);
            if (result.WaitOnDispatcher() == DialogResult.OK)
            {
                ApplicationSettingsManager.Current.SetCurrentDatabasePath(folder.SelectedPath);
                ApplicationSettingsManager.Save();
                _addressOfBases = folder.SelectedPath;
                path = folder.SelectedPath;
            }
            else
                return;
        }
        // Reached either with the saved path or with the folder just picked; both cases store it
        // the same way.
        _addressOfBases = path;
        _edit = true;
        _an = an;
        var manufacturers = GetFilesFromFolder(_addressOfBases);
        Manufacturer1Combobox.ItemsSource = manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        Manufacturer2Combobox.ItemsSource = manufacturers.Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        // The order matters on each side: select the manufacturer, load that manufacturer's
        // models, then select the model.
        Manufacturer1Combobox.SelectedItem = an.Manufacturer1;
        // This fills Model1Combobox from the file named by an.Manufacturer1. If that file can't be
        // read, the list is left empty.
        GetModelsFromDatabase(Manufacturer1Combobox, Model1Combobox);
        Model1Combobox.SelectedItem=an.Model1;
        Manufacturer2Combobox.SelectedItem=an.Manufacturer2;
        GetModelsFromDatabase(Manufacturer2Combobox, Model2Combobox);
        Model2Combobox.SelectedItem=an.Model2;
        // The rest repeats the default constructor's setup: suggestions with no typed text,
        // drop-downs that open on focus, a dark background, and substring filtering.
        Manufacturer1Combobox.MinimumPrefixLength = 0;
        Manufacturer1Combobox.MaxDropDownHeight = 600;
        Model1Combobox.MinimumPrefixLength = 0;
        Model1Combobox.MaxDropDownHeight = 600;
        Manufacturer1Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Manufacturer1Combobox.IsDropDownOpen = true);
        };
        Model1Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Model1Combobox.IsDropDownOpen = true);
        };
        Manufacturer2Combobox.MinimumPrefixLength = 0;
        Manufacturer2Combobox.MaxDropDownHeight = 600;
        Model2Combobox.MinimumPrefixLength = 0;
        Model2Combobox.MaxDropDownHeight = 600;
        Manufacturer2Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Manufacturer2Combobox.IsDropDownOpen = true);
        };
        Model2Combobox.GotFocus += (_, __) =>
        {
            Dispatcher.UIThread.Post(() => Model2Combobox.IsDropDownOpen = true);
        };
        
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
        {
            Manufacturer1Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Model1Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Manufacturer2Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            Model2Combobox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
        }
        Manufacturer1Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Model1Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Manufacturer2Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
        Model2Combobox.ItemFilter = (search, item) =>
        {
            if (string.IsNullOrWhiteSpace(search)) return true;
            return item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        };
    }

    /// <summary>
    /// This function retrieves models from the selected manufacturer's database.
    /// </summary>
    /// <param name="manufacturers">
    /// A combobox with a manufacturer's list.
    /// </param>
    /// <param name="models">
    /// An empty combobox for models.
    /// </param>
    private void GetModelsFromDatabase(AutoCompleteBox manufacturers,AutoCompleteBox models)
    {
        try
        {
            // Reads the Model column of Full_Table in the chosen manufacturer's file.
            var sql = """SELECT Model from Full_Table""";
            // The connection string is made from the folder and the selected name plus ".xml". For
            // example, folder "/data" and manufacturer "a" give "Data Source=/data/a.xml;".
            var path = "Data Source=" + Path.Combine(_addressOfBases, manufacturers.SelectedItem.ToString() + ".xml") + ";";
            var value = "Model";
            // The list is assigned both to _models and to the model box, so _models always matches
            // the box that was filled last.
            _models = SQLiteMethods.ReturnList(path, sql, value);
            models.ItemsSource = _models;
        }
        catch (Exception e)
        {
            var message = e.Message;
            // A new empty list, since the last loaded one may still be shown by the other box.
            _models = [];
            models.ItemsSource= _models;
        }
    }
    /// <summary>
    /// This function helps retrieve the file list from the folder.
    /// </summary>
    /// <param name="folder">
    /// The path to where the database files are stored.
    /// </param>
    /// <returns>
    /// Returns a list of file names.
    /// </returns>
    private List<string> GetFilesFromFolder(string folder)
    {
        var files = new List<string>();
        // Only the top level of the folder is listed. Subfolders are ignored.
        var filesDir = Directory.GetFiles(folder);
        foreach (var file in filesDir)
        {
            // Names starting with "." are skipped, so a listing of "b.xml", ".x" and "a.xml"
            // yields "a.xml" and "b.xml".
            if (Path.GetFileName(file).StartsWith("."))
            {
                continue;
            }
            files.Add(Path.GetFileName(file));
        }
        // Sorted with the default string comparer, so both manufacturer boxes show their names in
        // the same order.
        files=  files.OrderBy(x=>x).ToList();
        return files;
    }
    /// <summary>
    /// A manufacturer's combobox has been changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Manufacturer1Combobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Each manufacturer box refreshes only the model box on its own side.
        GetModelsFromDatabase(Manufacturer1Combobox, Model1Combobox);
    }
    /// <summary>
    /// A manufacturer's combobox has been changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Manufacturer2Combobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        GetModelsFromDatabase(Manufacturer2Combobox, Model2Combobox);
    }

    /// <summary>
    /// This function doubles single quotes so a value can be placed inside an SQL string literal.
    /// </summary>
    /// <param name="value">
    /// The value to escape.
    /// </param>
    /// <returns>
    /// Returns the escaped value.
    /// </returns>
    private static string EscapeSql(string value)
    {
        // For example, "it's" becomes "it''s". A null input gives null.
        return value?.Replace("'", "''");
    }

    /// <summary>
    /// This function is designed to submit a new or edited analog.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        // Both branches first read every stored pair and reject the selection if it is already
        // present.
        if (!_edit)
        {
            // The whole Analogs table is read from Parameters.sqlite3 in the database folder, and
            // the duplicate check runs in memory.
            var list = SoftDatabase.ReturnAnalogs($"Data Source=" + Path.Combine(_addressOfBases, $"Parameters.sqlite3") + ";", "SELECT * FROM Analogs");
            var analogAlreadyExists = false;
            foreach (var analog in list)
            {
                try
                {
                    // A match is the same pair in the same order, or the same pair swapped. A
                    // stored row (A, X, B, Y) matches both A/X/B/Y and B/Y/A/X. && binds tighter
                    // than ||, so each four-part group is compared as a whole.
                    if (analog.Manufacturer1 == Manufacturer1Combobox.SelectedItem.ToString() &&
                        analog.Model1 == Model1Combobox.SelectedItem.ToString() &&
                        analog.Manufacturer2 == Manufacturer2Combobox.SelectedItem.ToString() &&
                        analog.Model2 == Model2Combobox.SelectedItem.ToString() 
                        ||
                       analog.Manufacturer2 == Manufacturer1Combobox.SelectedItem.ToString() &&
                        analog.Model2 == Model1Combobox.SelectedItem.ToString()  &&
                        analog.Manufacturer1 == Manufacturer2Combobox.SelectedItem.ToString() &&
                        analog.Model1 == Model2Combobox.SelectedItem.ToString())
                    {
                        analogAlreadyExists = true;
                    }
                }
                catch (Exception _e)
                {
                    MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
            }

            // The loop does not stop at the first match; it only records that a duplicate was
            // seen.
            if (analogAlreadyExists==false)
            {
                try
                {
                    var parameters = "Data Source=" + Path.Combine(_addressOfBases, $"Parameters.sqlite3") + ";";
                    var query =
                        """INSERT INTO Analogs(manufacturer1,model1,manufacturer2,model2) VALUES('{0}','{1}','{2}','{3}');""";
                    // Each value is escaped with EscapeSql before it is formatted into the quoted
                    // literals, in the order manufacturer1, model1, manufacturer2, model2.
                    SoftDatabase.RunQuery(parameters, String.Format(query, EscapeSql(Manufacturer1Combobox.SelectedItem.ToString()), 
                        EscapeSql(Model1Combobox.SelectedItem.ToString()),
                        EscapeSql(Manufacturer2Combobox.SelectedItem.ToString()),
                        EscapeSql(Model2Combobox.SelectedItem.ToString()) ));
                }
                catch (Exception _e)
                {
                    MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
                // Closes with true only after the query ran without throwing. Failures return
                // earlier and leave the window open.
                Close(true);
            }
            else
            {
                MessageBox.Show("This item already exists", "Information", MessageBox.MessageBoxButton.OK);
            }    
        }
        else
        {
            // The edit branch runs the same read and the same two-way duplicate check as the add
            // branch.
            var list = SoftDatabase.ReturnAnalogs($"Data Source=" + Path.Combine(_addressOfBases, $"Parameters.sqlite3") + ";", "SELECT * FROM Analogs");
            var analogAlreadyExists = false;
            foreach (var analog in list)
            {
                try
                {
                    if (analog.Manufacturer1 == Manufacturer1Combobox.SelectedItem.ToString() &&
                    analog.Model1 == Model1Combobox.SelectedItem.ToString() &&
                    analog.Manufacturer2 == Manufacturer2Combobox.SelectedItem.ToString() &&
                    analog.Model2 == Model2Combobox.SelectedItem.ToString() 
                    ||
                   analog.Manufacturer2 == Manufacturer1Combobox.SelectedItem.ToString() &&
                   analog.Model2 == Model1Combobox.SelectedItem.ToString()  &&
                   analog.Manufacturer1 == Manufacturer2Combobox.SelectedItem.ToString() &&
                   analog.Model1 == Model2Combobox.SelectedItem.ToString())
                    {
                        analogAlreadyExists = true;
                    }
                }
                catch (Exception _e)
                {
                    MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
            }

            if (analogAlreadyExists==false)
            {
                try
                {
                    var parameters = "Data Source=" + Path.Combine(_addressOfBases, $"Parameters.sqlite3") + ";";
                    var query =
                        """UPDATE Analogs SET manufacturer1 = '{0}', model1 = '{1}',manufacturer2 = '{2}', model2 = '{3}' WHERE manufacturer1 = '{4}' AND model1 = '{5}' AND manufacturer2 = '{6}' AND model2 = '{7}'""";
                    SoftDatabase.RunQuery(parameters, String.Format(query, EscapeSql(Manufacturer1Combobox.SelectedItem.ToString()), 
                        EscapeSql(Model1Combobox.SelectedItem.ToString()),
                        EscapeSql(Manufacturer2Combobox.SelectedItem.ToString()),
                        EscapeSql(Model2Combobox.SelectedItem.ToString()), 
                   EscapeSql(_an.Manufacturer1),
                            EscapeSql(_an.Model1),
                        EscapeSql(_an.Manufacturer2),
                        EscapeSql(_an.Model2)));
                }
                catch (Exception _e)
                {
                    MessageBox.Show("Please, insert correct values!", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
                Close(true);
            }
            else
            {
                // The window stays open so the selection can be changed and submitted again.
                MessageBox.Show("This item already exists", "Information", MessageBox.MessageBoxButton.OK);
            }
        }
    }
    /// <summary>
    /// This function allows user to close window.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CancelBTN_Click(object sender, RoutedEventArgs e)
    {
        // Closes with false, so the result tells a cancel apart from a successful submit, which
        // closes with true.
        Close(false);
    }
}
