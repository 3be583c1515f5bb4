/*
 * Shows the rows of an EquipmentAssignments table, kept in Parameters.sqlite3 inside a chosen
 * database folder, and lets the user filter, add, edit, delete, import and export them. The
 * constructor settles the folder, asking the user if no valid folder is stored, and then calls
 * CheckIfTableExists followed by LoadAssignments. Every action that may change the table repeats
 * that same pair afterwards, so the grid and the cached list both match the database. The
 * allAssignments field holds the full list from the last load; searching filters that list and
 * replaces the grid's ItemsSource without touching the database. One button copies the whole
 * database file to the shared database folder.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ElmeDor.GUI;

public partial class EquipmentAssignments : Window
{

    #region Data Types Parameters
    /// <summary>
    /// One table row. All three values are strings to match the TEXT columns, so Quantity is
    /// compared as text: "2" and "2.0" count as different rows when deleting or importing.
    /// </summary>
    public class Assignment
    {
        public string Family { get; set; }
        public string Description { get; set; }
        public string Quantity { get; set; }
    }
    #endregion

    /// <summary>
    /// Set once in the constructor and combined with "Parameters.sqlite3" to build every database
    /// path. It stays empty if the user cancels the folder prompt.
    /// </summary>
    private string databaseFolder = string.Empty;
    /// <summary>
    /// Unfiltered snapshot from the last LoadAssignments call. The search box filters against it,
    /// so it must be reloaded after any change to the table.
    /// </summary>
    private List<Assignment> allAssignments = new();

    /// <summary>
    /// If no valid database folder is configured, the user is asked to choose one. On cancel the
    /// window is closed and the constructor returns early.
    /// </summary>
    public EquipmentAssignments()
    {
        InitializeComponent();
        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        #region Verify database path
        string path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        // Both an empty setting and a folder that no longer exists lead to the prompt. Only the
        // folder is checked; Parameters.sqlite3 itself need not exist yet.
        if (path == "" || !Directory.Exists(path))
        {
            using (FolderBrowserDialog fldr = new FolderBrowserDialog())
            {
                if (fldr.ShowDialog(this).WaitOnDispatcher() == DialogResult.OK)
                {
                    // The chosen folder is stored and saved in the settings, and is also used
                    // directly for this window.
                    ApplicationSettingsManager.Current.SetCurrentDatabasePath(fldr.SelectedPath);
                    ApplicationSettingsManager.Save();
                    databaseFolder = fldr.SelectedPath;
                }
                else { Close(); return; }
            }
        }
        else databaseFolder = path;
        #endregion

        // The table check must run before loading, because the SELECT in LoadAssignments fails if
        // the table is absent. Opening a Microsoft.Data.Sqlite connection to a file that does not
        // exist creates it by default, so a new folder ends up with a new database holding an
        // empty table.
        CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
    }

    #region Check Database
    public void CheckIfTableExists(string path)
    {
        string connectionString = $"Data Source={path};";

        using (SqliteConnection connection = new SqliteConnection(connectionString))
        {
            connection.Open();

            #region Check Table
            string tableQuery = @"
                SELECT name FROM sqlite_master 
                WHERE type='table' AND name='EquipmentAssignments';";
            bool tableExists = false;
            using (var command = new SqliteCommand(tableQuery, connection))
            {
                using (var reader = command.ExecuteReader())
                {
                    // HasRows is true when sqlite_master returned a row for the table name. The
                    // row's contents are not needed.
                    tableExists = reader.HasRows;
                }
            }

            if (!tableExists)
            {
                // The table has no key or constraints, so identical rows can coexist. For that
                // reason, delete and import identify a row only by all three values together.
                string createTable = @"
                    CREATE TABLE EquipmentAssignments (
                        Family TEXT,
                        Description TEXT,
                        Quantity TEXT
                    );";

                using (var command = new SqliteCommand(createTable, connection))
                {
                    command.ExecuteNonQuery();
                }

                Console.WriteLine("Table 'EquipmentAssignments' has been created.");
            }
            else
            {
                Console.WriteLine("Table 'EquipmentAssignments' already exists.");
            }
            #endregion

            #region Check Columns
            string columnQuery = "PRAGMA table_info(EquipmentAssignments);";
            bool hasFamily = false, hasQuantity = false, hasDescription = false;

            using (var command = new SqliteCommand(columnQuery, connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var name = reader["name"].ToString();
                    // The type is upper-cased so that a column declared as "text" still matches.
                    var type = reader["type"].ToString().ToUpper();

                    // Only the Description column sets a flag, so only its presence and TEXT type
                    // decide the message that is printed.
                    if (name == "Description" && (type == "TEXT")) hasDescription = true;
                }
            }

            if (hasDescription) Console.WriteLine("All required columns are present.");
            else Console.WriteLine("Some required columns are missing or have wrong types.");
            #endregion
        }
    }
    #endregion

    #region Load Database Data
    /// <summary>
    /// Reads every row with no ORDER BY, so rows appear in whatever order SQLite returns them. A
    /// NULL cell comes back as DBNull.Value, whose ToString is an empty string, so loaded values
    /// are never null.
    /// </summary>
    private void LoadAssignments(string path)
    {
        string connectionString = $"Data Source={path};";

        var loaded = new List<Assignment>();

        using (SqliteConnection connection = new SqliteConnection(connectionString))
        {
            connection.Open();

            string query = "SELECT Family, Description, Quantity FROM EquipmentAssignments;";
            using (SqliteCommand command = new SqliteCommand(query, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    loaded.Add(new Assignment
                    {
                        Family = reader["Family"].ToString(),
                        Description = reader["Description"].ToString(),
                        Quantity = reader["Quantity"].ToString()
                    });
                }
            }
        }

        // The cache and the grid get separate lists that hold the same Assignment objects. The
        // grid is reset to every row, so after a reload the grid is unfiltered even if the search
        // box still holds text, until that text changes again.
        allAssignments = new List<Assignment>(loaded);
        AssignmentsDatagrid.ItemsSource = loaded;
    }
    #endregion

    #region UI Controls Behavior
    private async void ChangeModeBTN_Click(object sender, RoutedEventArgs e)
    {
        // MessageBox.Show returns an awaitable result, which is awaited in the condition below.
        var questionResult = MessageBox.Show("Do you want to change the mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);

        if (await questionResult == MessageBox.MessageBoxResult.Yes)
        {
            // The new window is shown before this one closes.
            SelectUser Select = new SelectUser();
            Select.Show();
            this.Close();
        }
    }

    private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // The search is case-insensitive because both sides are lower-cased, and trimming means
        // surrounding spaces are ignored. An empty filter matches every row, since Contains("") is
        // true.
        string filter = SearchTextBox.Text.Trim().ToLower();

        // Substring match on Description only. For example, "pump" matches "Water Pump A" but
        // never a Family value.
        var filtered = allAssignments.FindAll(a => a.Description != null && a.Description.ToLower().Contains(filter));

        AssignmentsDatagrid.ItemsSource = filtered;
    }

    /// <summary>
    /// Copies the local Parameters.sqlite3 into the shared database folder. File.Copy without the
    /// overwrite flag throws if the target exists, so an existing shared copy is deleted first. Any
    /// error, such as a missing shared folder or a locked file, is caught and reported in a message
    /// box.
    /// </summary>
    private void ParametersImportBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")))
            {
                File.Copy(Path.Combine(databaseFolder, "Parameters.sqlite3"), 
                    Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));

                MessageBox.Show("The parameter synchronization has been completed successfully", "Information", 
                    MessageBox.MessageBoxButton.OK);
            }
            else
            {
                File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
                File.Copy(Path.Combine(databaseFolder, "Parameters.sqlite3"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));

                MessageBox.Show("The parameter synchronization has been completed successfully", "Information",
                    MessageBox.MessageBoxButton.OK);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error during synchronization: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Opens the add dialog with only the database path. Its result is ignored, so the table is
    /// checked and reloaded whether the user saved or cancelled.
    /// </summary>
    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        AddEditEquipmentAssignment aea = new AddEditEquipmentAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        var result = await aea.ShowDialog<bool?>(this);

        CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
    }

    /// <summary>
    /// Acts only when the current item is an Assignment, and passes that object to the dialog
    /// together with the path. The grid reloads afterwards whatever the dialog returns.
    /// </summary>
    private async void EditMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // Access the selected item from the DataGrid
        if (AssignmentsDatagrid.SelectedItem is Assignment selected)
        {
            AddEditEquipmentAssignment aea = new AddEditEquipmentAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"), selected);
            var result = await aea.ShowDialog<bool?>(this);

            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        }
    }

    /// <summary>
    /// Removes every selected row inside a single transaction. Each DELETE matches on all three
    /// values, so it removes every copy of an identical row. For example, with two rows
    /// ("A","B","1") and one of them selected, both are removed.
    /// </summary>
    private async void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // With nothing selected the handler does nothing at all, not even a reload.
            if (AssignmentsDatagrid.SelectedItems.Count > 0)
            {
                var result = MessageBox.Show("Are you sure you want to delete selected items?", "Delete Confirmation", MessageBox.MessageBoxButton.YesNo);

                // The reload below also runs when the user answers No, which only refreshes the
                // grid.
                if (await result == MessageBox.MessageBoxResult.Yes)
                {
                    string dbPath = $"Data Source={Path.Combine(databaseFolder, "Parameters.sqlite3")};";

                    using (var connection = new SqliteConnection(dbPath))
                    {
                        connection.Open();

                        using (var transaction = connection.BeginTransaction())
                        {
                            string deleteQuery = @"
            DELETE FROM EquipmentAssignments
            WHERE Family = @Family AND Description = @Description AND Quantity = @Quantity;";

                            using (var command = new SqliteCommand(deleteQuery, connection, transaction))
                            {
                                foreach (Assignment item in AssignmentsDatagrid.SelectedItems)
                                {
                                    // The same command is reused for every item, so its parameters
                                    // are cleared and added again each time.
                                    command.Parameters.Clear();
                                    // A null Family or Description is sent as an empty string.
                                    // Quantity is passed as it is.
                                    command.Parameters.AddWithValue("@Family", item.Family ?? "");
                                    command.Parameters.AddWithValue("@Description", item.Description ?? "");
                                    command.Parameters.AddWithValue("@Quantity", item.Quantity);

                                    command.ExecuteNonQuery();
                                }
                            }

                            // The commit happens only after all deletes succeed. If an exception
                            // occurs first, the transaction is disposed without a commit and rolls
                            // back, so no row is removed, and the catch block shows the message.
                            transaction.Commit();
                        }
                    }
                }

                CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Does the same as the edit menu item: it opens the dialog for the selected row and reloads
    /// afterwards.
    /// </summary>
    private async void AssignmentsDatagrid_MouseDoubleClick(object sender, RoutedEventArgs e)
    {
        // Access the selected item from the DataGrid
        if (AssignmentsDatagrid.SelectedItem is Assignment selected)
        {
            AddEditEquipmentAssignment aea = new AddEditEquipmentAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"), selected);
            var result = await aea.ShowDialog<bool?>(this);

            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        }
    }

    /// <summary>
    /// Imports rows from an xlsx workbook into the table, skipping any row whose three values
    /// already exist. The table is ensured first so that the duplicate check and the inserts have a
    /// table to work on.
    /// </summary>
    private async void ImportExcelBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));

            var dialog = new OpenFileDialog { Filter = "Excel Files (*.xlsx)|*xlsx" };
            if (await dialog.ShowDialog(this, false))
            {
                string excelPath = dialog.SelectedPath;

                #region Import data
                using (var sl = new SpreadsheetLight.SLDocument(excelPath))
                {
                    var stats = sl.GetWorksheetStatistics();

                    // Validate Excel file
                    if (stats.EndRowIndex < 1 || stats.EndColumnIndex < 1)
                        throw new Exception("Excel file is empty or invalid.");

                    // Define required columns
                    string[] requiredColumns = { "Family", "Description", "Quantity" };
                    // Maps each required header to its column number, read from row 1. Matching is
                    // exact after trimming and case-sensitive, other columns are ignored, and if a
                    // header repeats, the later column wins.
                    var columnIndex = new Dictionary<string, int>();

                    // Map column names to their indexes
                    for (int c = 1; c <= stats.EndColumnIndex; c++)
                    {
                        string header = sl.GetCellValueAsString(1, c)?.Trim();
                        if (requiredColumns.Contains(header))
                            columnIndex[header] = c;
                    }

                    // Check for missing required columns
                    var missing = requiredColumns.Where(col => !columnIndex.ContainsKey(col)).ToList();
                    // If any required header is absent, the whole import stops before the database
                    // is opened, and the message names the missing columns.
                    if (missing.Count > 0)
                        throw new Exception("Missing required columns: " + string.Join(", ", missing));

                    string dbPath = Path.Combine(databaseFolder, "Parameters.sqlite3");

                    using (var connection = new SqliteConnection($"Data Source={dbPath};"))
                    {
                        connection.Open();

                        using (var transaction = connection.BeginTransaction())
                        {
                            // SQL to check if the row exists
                            string checkSql = @"
            SELECT COUNT(*) FROM EquipmentAssignments
            WHERE Family = @Family
              AND Description = @Description
              AND Quantity = @Quantity;";

                            // Both commands are prepared once with placeholder parameters and then
                            // reused, with only their values changing on each row.
                            using (var checkCmd = new SqliteCommand(checkSql, connection, transaction))
                            {
                                checkCmd.Parameters.Add(new SqliteParameter("@Family", ""));
                                checkCmd.Parameters.Add(new SqliteParameter("@Description", ""));
                                checkCmd.Parameters.Add(new SqliteParameter("@Quantity", ""));


                                // SQL to insert the row
                                string insertSql = @"
            INSERT INTO EquipmentAssignments (Family, Description, Quantity)
            VALUES (@Family, @Description, @Quantity);";

                                using (var insertCmd = new SqliteCommand(insertSql, connection, transaction))
                                {
                                    insertCmd.Parameters.Add(new SqliteParameter("@Family", ""));
                                    insertCmd.Parameters.Add(new SqliteParameter("@Description", ""));
                                    insertCmd.Parameters.Add(new SqliteParameter("@Quantity", ""));

                                    // Data starts at row 2 because row 1 holds the headers. Every
                                    // value is trimmed before it is stored or compared.
                                    for (int r = 2; r <= stats.EndRowIndex; r++)
                                    {
                                        string family = sl.GetCellValueAsString(r, columnIndex["Family"]).Trim();
                                        string description = sl.GetCellValueAsString(r, columnIndex["Description"]).Trim();
                                        string quantity = sl.GetCellValueAsString(r, columnIndex["Quantity"]).Trim();


                                        // Skip rows where all fields are empty
                                        if (string.IsNullOrWhiteSpace(family) &&
                                            string.IsNullOrWhiteSpace(description) &&
                                            string.IsNullOrWhiteSpace(quantity))
                                        {
                                            // A fully blank row is skipped. A row with at least
                                            // one non-blank field is still imported, with empty
                                            // strings in its other fields.
                                            continue;
                                        }

                                        // Check if the row already exists
                                        checkCmd.Parameters["@Family"].Value = family;
                                        checkCmd.Parameters["@Description"].Value = description;
                                        checkCmd.Parameters["@Quantity"].Value = quantity;

                                        // SQLite returns COUNT(*) as a 64-bit integer, so it is
                                        // cast to long. The check runs on the same connection and
                                        // transaction as the inserts, so rows added earlier in
                                        // this import are counted. If a sheet contains
                                        // ("P","Valve","3") twice, only the first copy is
                                        // inserted.
                                        long exists = (long)checkCmd.ExecuteScalar();

                                        if (exists == 0)
                                        {
                                            // Insert the row only if it doesn't exist
                                            insertCmd.Parameters["@Family"].Value = family;
                                            insertCmd.Parameters["@Description"].Value = description;
                                            insertCmd.Parameters["@Quantity"].Value = quantity;
                                            insertCmd.ExecuteNonQuery();
                                        }
                                    }

                                    // The commit comes after the whole loop, so an exception on
                                    // any row rolls the import back and nothing is added. The
                                    // connection is closed before reloading, and LoadAssignments
                                    // opens its own connection to read the data.
                                    transaction.Commit();
                                    connection.Close();

                                    // Refresh DataGrid
                                    LoadAssignments(dbPath);

                                    await MessageBox.Show("Import completed successfully.", "Information", MessageBox.MessageBoxButton.OK);
                                }
                            }
                        }
                    }
                }
                #endregion
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Writes every row to a new workbook: bold grey headers in row 1, then the data from row 2
    /// onwards, with thin borders on every filled cell. The table is ensured first so that the
    /// SELECT cannot fail on a missing table.
    /// </summary>
    private async void ExportExcelBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));

            var saveDialog = new SaveFileDialog
            {
                Title = "Save Backup As",
                Filter = "Excel Files (*.xlsx)|*xlsx",
                FileName = "Assignments.xlsx"
            };

            if (await saveDialog.ShowDialog(this))
            {
                string dbPath = Path.Combine(databaseFolder, "Parameters.sqlite3");

                using (var connection = new SqliteConnection($"Data Source={dbPath}"))
                {
                    connection.Open();

                    string sql = "SELECT Family, Description, Quantity FROM EquipmentAssignments";
                    // The reader, the query and the workbook are all disposed when this block
                    // ends, after the file has been saved.
                    using (var cmd = new SqliteCommand(sql, connection))
                    using (var reader = cmd.ExecuteReader())
                    using (var sl = new SpreadsheetLight.SLDocument())
                    {
                        // --- Styles ---
                        var headerStyle = sl.CreateStyle();
                        headerStyle.Font.Bold = true;
                        headerStyle.Fill.SetPatternType(DocumentFormat.OpenXml.Spreadsheet.PatternValues.Solid);
                        headerStyle.Fill.SetPatternForegroundColor(Color.LightGray);
                        headerStyle.Border.SetTopBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetBottomBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetLeftBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetRightBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);

                        var cellStyle = sl.CreateStyle();
                        cellStyle.Border.SetTopBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetBottomBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetLeftBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetRightBorder(DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues.Thin, SpreadsheetLight.SLThemeColorIndexValues.Accent1Color);

                        // --- Headers ---
                        sl.SetCellValue(1, 1, "Family");
                        sl.SetCellValue(1, 2, "Description");
                        sl.SetCellValue(1, 3, "Quantity");
                        sl.SetCellStyle(1, 1, 1, 3, headerStyle);

                        // --- Data Rows ---
                        int row = 2;
                        while (reader.Read())
                        {
                            // NULL cells are written as empty strings. Reading them directly with
                            // GetString would throw.
                            sl.SetCellValue(row, 1, reader.IsDBNull(0) ? "" : reader.GetString(0));
                            sl.SetCellValue(row, 2, reader.IsDBNull(1) ? "" : reader.GetString(1));
                            sl.SetCellValue(row, 3, reader.IsDBNull(2) ? "" : reader.GetString(2));

                            sl.SetCellStyle(row, 1, row, 3, cellStyle);
                            // The row counter starts at 2, so n exported records fill rows 2 to
                            // n+1.
                            row++;
                        }

                        // --- Auto-fit Columns ---
                        sl.AutoFitColumn(1, 3);

                        // The file is saved to the path chosen in the dialog. Any error while
                        // writing reaches the catch block below and is shown to the user.
                        sl.SaveAs(saveDialog.SelectedPath);
                        await MessageBox.Show("Export completed successfully.", "Information", MessageBox.MessageBoxButton.OK);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Has an empty body, so any tap event routed here has no effect.
    /// </summary>
    private void AssignmentsDatagrid_MouseDoubleClick(object? sender, Avalonia.Input.TappedEventArgs e)
    {

    }
    #endregion
}
