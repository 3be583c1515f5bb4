/*
 * Imports an .xlsx sheet that the user picks into Parameters.sqlite3 in the given folder. In row
 * 1, parameter names start at column 3. Each later row holds a manufacturer in column 1, a model
 * in column 2 and the device's values under the headers. Both tables are created if needed, then
 * emptied. Each header gets an id, and one Devices row per device and parameter is written in a
 * single transaction.
 */
using ElmeDor.SQLite;
using Avalonia.Controls;
using Microsoft.Data.Sqlite;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.IO;
namespace ElmeDor.Additional;
public static class ParametersExcel
{
    /// <summary>
    /// Runs as async void, so callers cannot await it; errors inside the try are shown in a message
    /// box rather than thrown.
    /// </summary>
    public static async void ImportExcelWithParameters(string addressOfBases, Window owner)
    {
        OpenFileDialog dlg = new()
        {
            Filter = "Excel Files (*.xlsx)|*xlsx"
        };
        if (await dlg.ShowDialog(owner, false))
        {
            try
            {
                SLDocument sld = new SLDocument(dlg.SelectedPath);
                Dictionary<string, string> parametersDict = new();
                // A missing database file is created empty, which also makes the existence check
                // further down succeed.
                if(!File.Exists(Path.Combine(addressOfBases,@"Parameters.sqlite3")))
                {
                    using FileStream fs = File.Create(Path.Combine(addressOfBases, @"Parameters.sqlite3"));
                }
                // Parameters keeps one row per header name, and Devices rows point to it through
                // their integer parameter column.
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3" + ";"), "CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER " +
                                                        "PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3" + ";"), "CREATE TABLE IF NOT EXISTS Devices ( id INTEGER " +
                                                        "PRIMARY KEY AUTOINCREMENT, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");

                var stats = sld.GetWorksheetStatistics();
                if (File.Exists(Path.Combine(addressOfBases, "Parameters.sqlite3")))
                {

                    // Every import replaces all stored data: both tables are emptied, and deleting
                    // their sqlite_sequence rows restarts the autoincrement ids at 1.
                    SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), "DELETE from Devices");
                    SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), "DELETE FROM sqlite_sequence WHERE name='Devices'");

                    SQLiteMethods.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), "DELETE from Parameters");
                    SQLiteMethods.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), "DELETE FROM sqlite_sequence WHERE name='Parameters'");

                    // Header columns start at 3 because columns 1 and 2 hold manufacturer and
                    // model; e.g. headers in C to E give i = 3, 4, 5.
                    for (int i = 3; i <= stats.EndColumnIndex; i++)
                    {
                        string par = sld.GetCellValueAsString(1, i);
                        // Single quotes are doubled so a name such as a'b stays a valid SQL string
                        // literal.
                        string escapedPar = par?.Replace("'", "''");
                        string command = $"SELECT ID FROM Parameters WHERE parameter='{escapedPar}'";
                        try
                        {
                            string id = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), command);
                            // When the lookup returns an empty string, the name is inserted; the
                            // NOT EXISTS guard skips the insert if the name is already stored, and
                            // the second lookup reads the new id.
                            if(id == "")
                            {
                                SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), $"INSERT INTO Parameters(parameter) SELECT '{escapedPar}' WHERE NOT EXISTS" +
                                                        $"(SELECT 1 FROM Parameters WHERE parameter = '{escapedPar}');");
                                id = SoftDatabase.ReturnValue("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3"), command);
                            }
                            // A repeated header makes Add throw, and the empty catch skips it, so
                            // both columns end up sharing the first column's id.
                            parametersDict.Add(par, id);
                        }
                        catch (Exception) { }
                    }

                    // All device rows go through one connection and one transaction, so none of
                    // them are stored unless Commit is reached.
                    using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(addressOfBases,
                                                        "Parameters.sqlite3")))
                    {
                        connection.Open();
                        using (SqliteTransaction transaction = connection.BeginTransaction())
                        {
                            using (var command = connection.CreateCommand())
                            {
                                command.Transaction = transaction;
                                command.CommandText = "REPLACE INTO Devices(manufacturer, model, value, parameter) VALUES" +
                                    " (@manufacturer, @model, @value, @parameter)";
                                // The four parameters are added once, and only their values change
                                // per cell, so one prepared command serves every insert.
                                command.Parameters.Add(new SqliteParameter("@manufacturer", ""));
                                command.Parameters.Add(new SqliteParameter("@model", ""));
                                command.Parameters.Add(new SqliteParameter("@value", ""));
                                command.Parameters.Add(new SqliteParameter("@parameter", ""));
                                for (int i = 3; i <= stats.EndColumnIndex; i++)
                                {
                                    string par = sld.GetCellValueAsString(1, i);
                                    // Uses the id from the first pass; a header with no dictionary
                                    // entry throws here and ends the import in the outer catch
                                    // before Commit.
                                    string id = parametersDict[par];
                                    for (int j = 2; j <= stats.EndRowIndex; j++)
                                    {
                                        string manufacturer = sld.GetCellValueAsString(j, 1);
                                        string model = sld.GetCellValueAsString(j, 2);
                                        // A row is skipped only when manufacturer and model are
                                        // both empty; a row with just one of them is still
                                        // written.
                                        if(string.IsNullOrEmpty(manufacturer) && string.IsNullOrEmpty(model))
                                        {
                                            continue;
                                        }
                                        command.Parameters["@manufacturer"].Value = manufacturer;
                                        command.Parameters["@model"].Value = model;
                                        command.Parameters["@value"].Value = sld.GetCellValueAsString(j, i);
                                        command.Parameters["@parameter"].Value = id;
                                        try
                                        {
                                            // A failed insert is ignored, and the loop moves on to
                                            // the next cell.
                                            command.ExecuteNonQuery();
                                        }
                                        catch { } 
                                    }
                                }
                            }
                            transaction.Commit();
                        }
                        connection.Close();
                    }
                }
                // Closes the workbook without saving, so the source file is left unchanged.
                sld.CloseWithoutSaving();
                await MessageBox.Show("Completed", "Information", MessageBox.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
    }
}
