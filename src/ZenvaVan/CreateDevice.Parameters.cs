/*
 * Stores per-device parameter values in a SQLite file, Parameters.sqlite3, under the folder held
 * in _addressOfBases, and copies a device's .xml database into the shared database folder.
 * ParametersLoad rebuilds MainCanvas with one ParameterValueSmall row per name in the Parameters
 * table, filling values from Devices rows that match the manufacturer and model text boxes.
 * SaveParametersBTN_Click reads those canvas children back and writes each value, so it expects
 * the canvas to hold only the rows ParametersLoad added. Button_Base_Import_Click replaces the
 * shared copy of the .xml file and, if a copy was already there, rewrites the Manufacturer column
 * in every user table. SQL for the parameter database is built with string.Format, and EscapeSql
 * guards the quoted values.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Collections;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ZipFile = System.IO.Compression.ZipFile;
using ElmeDor;
using Microsoft.Data.Sqlite;
using Avalonia.Platform;
using static ElmeDor.SoftDatabase;

namespace ZenvaVan;

public partial class CreateDevice : Window
{
    #region Lists for devices parameters

    /// <summary>
    /// All fields here are static, so every CreateDevice window shares the same lists and strings.
    /// </summary>
    private static List<string> _layers = new List<string>();
    private static List<ComboBox> Layer_Input = new List<ComboBox>();
    private static List<TextBox> Quantity_Input = new List<TextBox>();
    private static List<TextBox> Connector_Input = new List<TextBox>();
    private static List<TextBox> Description_Input = new List<TextBox>();
    private static List<Button> Button_Add_Input = new List<Button>();
    private static List<Button> Button_Delete_Input = new List<Button>();
    private static List<int> Offset_In_Counter = new List<int>();

    private static List<ComboBox> Layer_Output = new List<ComboBox>();
    private static List<TextBox> Quantity_Output = new List<TextBox>();
    private static List<TextBox> Connector_Output = new List<TextBox>();
    private static List<TextBox> Description_Output = new List<TextBox>();
    private static List<int> Offset_Out_Counter = new List<int>();

    private static List<int> InsInfo = new List<int>();
    private static List<int> OutsInfo = new List<int>();

    private static string Database_local = "";
    private static string Table_local = "";
    private static string INs = "";
    private static string OUTs = "";

    /// <summary>
    /// Folder holding Parameters.sqlite3 and the .xml files; while it is empty, Path.Combine
    /// returns bare file names, which resolve against the working directory.
    /// </summary>
    private static string _addressOfBases = "";

    #endregion

    #region Parameters of devices

    private static int Offset_Int_Counter = 0;
    private static double anotherInchValue = 25.142857142857142;
    private static double mmToInchValue = 0.03937007874015748;
    /// <summary>
    /// Built from anotherInchValue rather than from 25.4, so it is about 0.0398 instead of
    /// mmToInchValue's 0.0394.
    /// </summary>
    private static double anotherMmToInchValue = 1 / anotherInchValue;

    private static int Offset_Int_Counter_Out = 0;

    private static int _quantityOfStrings = 20;

    private static List<string> widthComboBoxList = new List<string>();

    private static List<string> heightComboBoxList = new List<string>();

    #endregion

    #region Event declaration

    /// <summary>
    /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. O'Neil becomes
    /// O''Neil; null becomes an empty string.
    /// </summary>
    private static string EscapeSql(string? value) => (value ?? "").Replace("'", "''");

    private void ParametersLoad()
    {
        try
        {
            (MainCanvas.Children as AvaloniaList<Control>)!.Clear();
            // Height is reset after clearing so the per-row increments below start from zero.
            MainCanvas.Height = 0;
            // Creating Devices when it is missing keeps the SELECT below from failing on a new
            // file; Parameters is not created here, so if it is absent the name query throws and
            // the catch reports it.
            RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                "CREATE TABLE IF NOT EXISTS Devices ( " +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "manufacturer STRING, " +
                "model STRING, " +
                "value STRING, " +
                "parameter INTEGER, " +
                "FOREIGN KEY(parameter) REFERENCES Parameters(id))");
            // Fetches only the rows saved for the current manufacturer and model; FindValue picks
            // values from this list.
            List<ElmeDor.Classes.Parameter> myDeviceParameters = ReturnParameters(
                "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                string.Format(
                    "SELECT * FROM Devices WHERE manufacturer='{0}' AND model='{1}'",
                    EscapeSql(TextBox_ShortName.Text),
                    EscapeSql(TextBox_ShortModel.Text)));
            // Each name in this list becomes one canvas row, and its order sets the row order.
            List<string> ParameterNamesList = ReturnList(
                "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                "SELECT * FROM Parameters",
                "parameter");
            Int32 row = 0;
            foreach (string parameterName in ParameterNamesList)
            {
                // Each row adds 30 units; the top offset below is row * 30, so five names sit at 0
                // to 120 and the height reaches 150.
                MainCanvas.Height += 30;
                var parameter = new ElmeDor.UserControls.ParameterValueSmall(parameterName,
                    FindValue(parameterName, myDeviceParameters));
                (MainCanvas.Children as AvaloniaList<Control>)!.Add(parameter);
                Canvas.SetLeft(parameter, 20);
                Canvas.SetTop(parameter, row * 30);
                row++;
            }

            // Adds one spare row of space below the last entry, giving 180 in the five-name
            // example.
            MainCanvas.Height += 30;
            
            
            // Keeps at least 420 units of height, so the five-name case ends at 420 while fifteen
            // names give 480.
            if (MainCanvas.Height < 420)
            {
                MainCanvas.Height = 420;
            }
        }
        catch (Exception ex)
        {
            // A failure partway leaves the rows added so far on the canvas.
            MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Returns the Value of the first entry whose ParameterForeign equals the given name, or "0"
    /// when the list is empty or has no match, so parameters never saved for this device show 0;
    /// later duplicates are ignored.
    /// </summary>
    private string FindValue(string parameter, List<ElmeDor.Classes.Parameter> parameters)
    {
        string result = "0";
        ElmeDor.Classes.Parameter temp = null;
        if (parameters.Count > 0)
        {
            var tempList =
                parameters.Where(x => x.ParameterForeign == parameter).ToList();
            if (tempList.Count > 0)
            {
                temp = tempList.First();
            }
        }

        if (temp != null)
        {
            result = temp.Value;
        }

        return result;
    }

    private void SaveParametersBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // With an empty canvas the loop does nothing and the success message is still shown.
            for (int i = 0; i < MainCanvas.Children.Count; i++)
            {
                // The hard cast assumes every child is a ParameterValueSmall; any other control
                // throws, and the catch reports it.
                ElmeDor.UserControls.ParameterValueSmall parameterAndValue =
                    (ElmeDor.UserControls.ParameterValueSmall)(MainCanvas.Children as
                        AvaloniaList<Control>)?[i]!;
                string ParameterName = parameterAndValue.ParameterTextBlock.Text;
                string ParameterValue = parameterAndValue.ValueTextBox.Text;

                // Checked on every pass; a missing file ends the save without the success message,
                // leaving the rows already written in place.
                if (!File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")))
                {
                    MessageBox.Show("There is no parameters database", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }

                // Maps the displayed name to its Parameters id, which links the Devices row to the
                // parameter.
                string ParameterID = ReturnValue("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                    string.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", EscapeSql(ParameterName)));
                string RecordID = ReturnValue("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                    string.Format(
                        "SELECT ID FROM Devices WHERE manufacturer='{0}' and model='{1}' and parameter={2}",
                        EscapeSql(TextBox_ShortName.Text),
                        EscapeSql(TextBox_ShortModel.Text),
                        ParameterID));
                // An empty RecordID means no row exists yet, so the insert omits id and
                // AUTOINCREMENT assigns one.
                if (RecordID == "")
                {
                    RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                        string.Format(
                            "REPLACE INTO Devices(manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}' )",
                            EscapeSql(TextBox_ShortName.Text),
                            EscapeSql(TextBox_ShortModel.Text),
                            EscapeSql(ParameterValue),
                            EscapeSql(ParameterID)));
                }
                else
                {
                    // Passing the existing id makes SQLite's REPLACE delete that row and insert
                    // the new values under the same id, so each device keeps one row per
                    // parameter.
                    RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                        string.Format(
                            "REPLACE INTO Devices(id, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}')",
                            EscapeSql(RecordID),
                            EscapeSql(TextBox_ShortName.Text),
                            EscapeSql(TextBox_ShortModel.Text),
                            EscapeSql(ParameterValue),
                            EscapeSql(ParameterID)));
                }
            }

            MessageBox.Show("Parameters saved", "Information", MessageBox.MessageBoxButton.OK);
        }
        catch (Exception error)
        {
            MessageBox.Show("Something went wrong! \n" + error.Message, "Information",
                MessageBox.MessageBoxButton.OK);
        }
    }

    private void Button_Base_Import_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Releases pooled SQLite connections so open handles don't block deleting or copying
            // the files below.
            SqliteConnection.ClearAllPools();
            string tempNameOfSoft = TextBox_ShortName.Text;

            // If the shared folder has no copy yet, a plain copy finishes the sync without
            // rewriting the manufacturer.
            if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(),
                             tempNameOfSoft + ".xml")))
            {
                File.Copy(Path.Combine(_addressOfBases, tempNameOfSoft + ".xml"),
                    Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(),
                    tempNameOfSoft + ".xml"));

                MessageBox.Show("Synchronization of " + tempNameOfSoft + " was successful", "Information",
                    MessageBox.MessageBoxButton.OK);
            }
            else
            {
                // File.Copy without overwrite throws when the target exists, so the old shared
                // copy is deleted first.
                File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(),
                            tempNameOfSoft + ".xml"));
                File.Copy(Path.Combine(_addressOfBases, tempNameOfSoft + ".xml"),
                    Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(),
                    tempNameOfSoft + ".xml"));

                string right = tempNameOfSoft;
                string resultString = "";
                string[] fileEntries;
                fileEntries = Directory.GetFiles(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath());
                List<string> toLower = new List<string>();
                for (int i = 0; i < fileEntries.Length; i++)
                {
                    toLower.Add(Path.GetFileNameWithoutExtension(fileEntries[i]));
                }

                // Compares file stems case-insensitively and keeps the actual casing of the last
                // match; files with the same stem but another extension also match.
                foreach (var currentFile in toLower)
                {
                    if (right.ToUpper().Equals(currentFile.ToUpper()))
                    {
                        resultString = currentFile;
                    }
                }

                // The .xml file is opened as a SQLite database, named with the casing found above.
                using (var connection =
                       new SqliteConnection("Data Source=" +
                                            Path.Combine(ApplicationSettingsManager.Current
                                                .GetCurrentSharedDatabasePath(),
                                            resultString + ".xml") +
                                            ";"))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        var stringList = new List<string>();

                        // Lists user tables only; names starting with sqlite_ are SQLite's
                        // internal tables.
                        command.CommandText =
                            @"SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';";

                        // All names are read and the reader is closed before the same command is
                        // reused for the updates.
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                stringList.Add(reader.GetString(0));
                            }
                        }

                        foreach (string currentTable in stringList)
                        {
                            // The table name is wrapped in double quotes with inner quotes
                            // doubled, so unusual names still form one identifier; a table without
                            // a Manufacturer column makes the UPDATE throw and skips the tables
                            // after it.
                            command.CommandText =
                                @"UPDATE " + "\"" + currentTable.Replace("\"", "\"\"") + "\"" + " SET Manufacturer = @manufacturer";
                            // The command is reused for each table, so the previous @manufacturer
                            // must be removed before it is added again.
                            command.Parameters.Clear();
                            command.Parameters.AddWithValue("@manufacturer", resultString);
                            command.ExecuteNonQuery();
                        }
                    }

                    connection.Close();
                }

                MessageBox.Show("Synchronization of " + tempNameOfSoft + " was successful", "Information",
                    MessageBox.MessageBoxButton.OK);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    #endregion
}
