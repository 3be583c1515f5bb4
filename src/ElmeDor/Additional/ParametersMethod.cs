/*
 * Exports the parameter database to a spreadsheet chosen in a save dialog. Row 1 lists
 * Manufacturer, Model and every name from the Parameters table. Each .xml file in the folder is
 * opened as a SQLite database whose file name serves as the manufacturer, and each model in its
 * Full_Table gets one row. Cells are filled from the Devices rows that match both manufacturer and
 * model.
 */
using ElmeDor.Classes;
using ElmeDor.GUI;
using Avalonia.Controls;
using Microsoft.Data.Sqlite;
using SpreadsheetLight;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
namespace ElmeDor.Additional;
public static class ParametersMethod
{
    public static bool IsFileOpen(string filePath)
    {
        try
        {
            // FileShare.None makes the open fail if any other handle is open on the file; the
            // stream is disposed at once, so the probe itself leaves no lock.
            using (var stream = new FileStream(filePath,FileMode.Open,FileAccess.Read,FileShare.None))
            {
                return false; // File is not open
            }
        }
        catch (FileNotFoundException)
        {
            // This catch has to come before the IOException one, since FileNotFoundException
            // derives from IOException.
            return false; // File not found, not open
        }
        catch (IOException)
        {
            return true; // File is still being locked (open)
        }
        catch (Exception)
        {
            return true; // Unknown error, assume locked
        }
    }

    public static async void ExportParameters(string _addressOfBases,Window owner)
    {
        List<string> parameters = new();
        if (File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")))
        {
            try
            {
                // If the database is missing or the query fails, the list stays empty and only the
                // Manufacturer and Model headers are written.
                parameters = SoftDatabase.ReturnList("Data Source=" + Path.Combine(_addressOfBases,
                                                     "Parameters.sqlite3" + ";"), "SELECT * FROM Parameters", "parameter");
            }
            catch (Exception) { }
        }

        SLDocument doc = new SLDocument();
        try
        {
            SaveFileDialog saveDialog = new()
            {
                Title = "Save Backup As",
                Filter = "Excel Files (*.xlsx)|*xlsx",
                FileName = "Parameters.xlsx"
            };
            if (await saveDialog.ShowDialog(owner))
            {
                doc.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Parameters");
                // A thin black border on all four sides, applied later to every table cell.
                SLStyle style = doc.CreateStyle();
                style.SetLeftBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin,
                    System.Drawing.Color.Black);
                
                style.SetBottomBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin,
                    System.Drawing.Color.Black);
                
                style.SetRightBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin,
                    System.Drawing.Color.Black);
                
                style.SetTopBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin,
                    System.Drawing.Color.Black);
                doc.SetCellValue(1, 1, "Manufacturer");
                doc.SetCellValue(1, 2, "Model");
                // counter ends one past the last header column, e.g. 2 parameters fill columns 3
                // and 4 and leave counter at 5.
                int counter = 3;
                Dictionary<string, int> parameterHeaders = new();
                foreach (string parameter in parameters)
                {
                    // Maps each parameter name to its column; a repeated name makes Add throw and
                    // ends the export in the outer catch.
                    parameterHeaders.Add(parameter, counter);
                    doc.SetCellValue(1, counter, parameter);
                    counter++;
                }
                int rowCounter = 2;
                List<Parameter> parametersForDevice = new List<Parameter>();
                if (File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")))
                {
                    try
                    {
                        parametersForDevice = SoftDatabase.ReturnParameters("Data Source=" + Path.Combine(_addressOfBases,
                                                        "Parameters.sqlite3" + ";"), "SELECT * FROM Devices");
                    }
                    catch (Exception) { }
                }
                parametersForDevice = parametersForDevice.OrderBy(x => x.Manufacturer).ThenBy(x => x.Model).ToList();
                // Manufacturer files are visited in name order, so rows come out grouped by
                // manufacturer.
                List<string> databases = Directory.GetFiles(_addressOfBases, "*.xml").OrderBy(x => x).ToList();
                // rows is the next free sheet row and ends one past the last written row.
                int rows = 2; 
                foreach (string database in databases)
                {
                    string db = Path.GetFileNameWithoutExtension(database);
                    string command = "SELECT Model from Full_Table ORDER BY Model";
                    string whatToParse = "Model";
                    List<string> models = new List<string>();
                    // A file that cannot be opened or has no Full_Table adds no rows, because the
                    // error is swallowed and models stays empty.
                    try
                    {
                        using SqliteConnection conn = new("Data Source=" + Path.Combine(_addressOfBases, db + ".xml") + ";");
                        conn.Open();
                        using (SqliteCommand fmd = conn.CreateCommand())
                        {
                            fmd.CommandText = command;
                            fmd.CommandType = CommandType.Text;
                            SqliteDataReader r = fmd.ExecuteReader();
                            while (r.Read())
                            {
                                models.Add(Convert.ToString(r[whatToParse]));
                            }
                            conn.Close();
                        }
                    }
                    catch (Exception) { }
                    foreach (string model in models)
                    {
                        doc.SetCellValue(rows, 1, db);
                        doc.SetCellValue(rows, 2, model);

                        // Each p.ParameterForeign is used as a key into parameterHeaders to find
                        // its column; a key missing there throws, and the export ends in the outer
                        // catch.
                        var ps = parametersForDevice.Where(x => x.Manufacturer == db
                                                                && x.Model == model);
                        foreach (Parameter? p in ps)
                        {
                            if(p != null)
                            doc.SetCellValue(rows, parameterHeaders[p.ParameterForeign], p.Value);
                        }
                        rows++;
                    }
                }

                for (int i = 0; i < counter; i++)
                {
                    for (int j = 0; j < rows; j++)
                    {
                        doc.SetCellStyle(j, i, style);
                    }
                }
                // Adds an autofilter over the header and all data rows, e.g. 2 parameters and 3
                // models give counter 5 and rows 5, so A1:D4.
                doc.Filter(1, 1, rows - 1, counter - 1);
                doc.AutoFitColumn(1, counter - 1);
                try
                {
                    doc.SaveAs(saveDialog.SelectedPath);
                    await MessageBox.Show("File saved", "Information", MessageBox.MessageBoxButton.OK);
                }
                catch (IOException iOException)
                {
                    // An IOException on save, such as a locked target, gets its own message; other
                    // errors go to the outer catch.
                    await MessageBox.Show("The file could not be saved. It might be open in Excel or another application.\n\n" +
                        iOException.Message, "Information", MessageBox.MessageBoxButton.OK);
                }
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    public static void ImportParameters()
    {

    }
}
