/*
 * Shows the rows of the Assignments table in a SQLite file named Parameters.sqlite3, which sits in
 * a database folder taken from the application settings. The window lets the user search, add and
 * edit rows through the AddEditDeviceAssignment dialog, and delete them. It can also import and
 * export the rows as an Excel workbook, and copy the database file into the shared database
 * folder. The constructor sets databaseFolder, which every later handler combines with the file
 * name. After any change, the handlers call CheckIfTableExists and then LoadAssignments to rebuild
 * the grid, and that reload also refreshes the unfiltered list the search box reads from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using static ElmeDor.MessageBox;
using Microsoft.Data.Sqlite;
using SpreadsheetLight;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ElmeDor.GUI;

public partial class DeviceAssignments : Window
{
    /// <summary>
    /// Folder that holds Parameters.sqlite3. It stays empty until the constructor either reads it
    /// from the settings or takes it from the picker.
    /// </summary>
    private string databaseFolder = string.Empty;
    /// <summary>
    /// Full, unfiltered copy of the last load. SearchTextBox_TextChanged filters this list, so the
    /// grid's ItemsSource may be a subset while this list still holds every row.
    /// </summary>
    List<Assignment> allAssignments = new();

    /// <summary>
    /// The folder comes from the settings or, if it is unset or gone, from a picker whose choice is
    /// saved. On cancel the window is closed and the constructor returns before the table check and
    /// load.
    /// </summary>
    public DeviceAssignments()
    {
        InitializeComponent();
        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        string currentDatabasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        if (currentDatabasePath == "" || !Directory.Exists(currentDatabasePath))
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this).WaitOnDispatcher() == DialogResult.OK)
                {
                    ApplicationSettingsManager.Current.SetCurrentDatabasePath(dialog.SelectedPath);
                    ApplicationSettingsManager.Save();
                    databaseFolder = dialog.SelectedPath;
                }
                else { Close(); return; }
            }
        }
        else
        {
            databaseFolder = currentDatabasePath;
        }

        // The check runs before the load because LoadAssignments selects from Assignments without
        // testing for it, so on a new database file the table has to be created first.
        CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
    }

    /// <summary>
    /// Makes sure the Assignments table exists, creating it with four TEXT columns if absent, and
    /// then inspects its columns. The column check only writes a line to the console: it neither
    /// throws nor changes the table, so callers continue whatever it finds.
    /// </summary>
    public void CheckIfTableExists(string path)
    {
        // With Microsoft.Data.Sqlite's default open mode, a missing file at this path is created
        // on Open, so this method also works on a fresh folder.
        string connectionString = $"Data Source={path};";

        using (SqliteConnection connection = new SqliteConnection(connectionString))
        {
            connection.Open();

            // 1. Check if Assignments exists
            string tableCheckQuery = @"
                SELECT name FROM sqlite_master 
                WHERE type='table' AND name='Assignments';";

            bool tableExists = false;

            using (SqliteCommand command = new SqliteCommand(tableCheckQuery, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                // sqlite_master has one row per schema object, so HasRows is true exactly when a
                // table named Assignments is found.
                tableExists = reader.HasRows;
            }

            // 2. If missing create it
            if (!tableExists)
            {
                string createTableQuery = @"
                    CREATE TABLE Assignments (
                        Family TEXT,
                        Manufacturer TEXT,
                        Model TEXT,
                        Description TEXT
                    );";

                using (SqliteCommand command = new SqliteCommand(createTableQuery, connection))
                {
                    command.ExecuteNonQuery();
                }

                Console.WriteLine("Table 'Assignments' has been created.");
            }
            else
            {
                Console.WriteLine("Table 'Assignments' already exists.");
            }

            // 3. Validate structure
            string columnCheckQuery = "PRAGMA table_info(Assignments);";

            // Family is not tracked here; only these three columns decide the console message.
            bool hasManufacturer = false;
            bool hasModel = false;
            bool hasDescription = false;

            using (SqliteCommand command = new SqliteCommand(columnCheckQuery, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string columnName = reader["name"].ToString();
                    // The type is upper-cased so a column declared as "text" still counts as TEXT.
                    string columnType = reader["type"].ToString().ToUpper();

                    if (columnName == "Manufacturer" && columnType == "TEXT") hasManufacturer = true;
                    else if (columnName == "Model" && columnType == "TEXT") hasModel = true;
                    else if (columnName == "Description" && columnType == "TEXT") hasDescription = true;
                }
            }

            if (hasManufacturer && hasModel && hasDescription)
                Console.WriteLine("All required columns are present.");
            else
                Console.WriteLine("Some required columns are missing or have wrong types.");
        }
    }


    /// <summary>
    /// Reads every row of Assignments into Assignment objects, stores a copy in allAssignments for
    /// searching, and shows the fresh list in the grid.
    /// </summary>
    private void LoadAssignments(string path)
    {
        string connectionString = $"Data Source={path};";

        List<Assignment> assignments = new();

        using (SqliteConnection connection = new SqliteConnection(connectionString))
        {
            connection.Open();

            string query = "SELECT Family, Manufacturer, Model, Description FROM Assignments;";

            using (SqliteCommand command = new SqliteCommand(query, connection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A NULL column comes back as DBNull, whose ToString is an empty string, so
                    // every loaded property is a non-null string.
                    assignments.Add(new Assignment
                    {
                        Family = reader["Family"].ToString(),
                        Manufacturer = reader["Manufacturer"].ToString(),
                        Model = reader["Model"].ToString(),
                        Description = reader["Description"].ToString()
                    });
                }
            }
        }

        // A separate list is kept so the search source does not share the same list object as the
        // grid's ItemsSource.
        allAssignments = new List<Assignment>(assignments);

        AssignmentsDatagrid.ItemsSource = assignments;
    }

    /// <summary>
    /// Asks for confirmation. On Yes it opens the SelectUser window and closes this one; on No
    /// nothing changes.
    /// </summary>
    private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
    {
        var questionResult = MessageBox.Show(
            "Do you want to change the mode of the GALRIRIO Database Manager?",
            "Information",
            MessageBoxButton.YesNo
        );

        if (await questionResult == MessageBoxResult.Yes)
        {
            SelectUser su = new SelectUser();
            su.Show();
            this.Close();
        }
    }

    /// <summary>
    /// Filters on each keystroke with a case-insensitive substring match over Manufacturer, Model
    /// and Description; Family is not searched. Example: typing " Ab " gives the filter "ab", which
    /// matches a Model of "XAB-2".
    /// </summary>
    private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        string filter = SearchTextBox.Text.Trim().ToLower();

        // An empty filter matches every non-null field, and loaded fields are never null, so
        // clearing the box shows all rows again.
        var filtered = allAssignments.FindAll( a =>
            (a.Manufacturer?.ToLower().Contains(filter) == true) ||
            (a.Model?.ToLower().Contains(filter) == true) ||
            (a.Description?.ToLower().Contains(filter) == true)
        );

        AssignmentsDatagrid.ItemsSource = filtered;
    }

    /// <summary>
    /// Copies the local Parameters.sqlite3 into the shared database folder so that both hold the
    /// same parameters.
    /// </summary>
    private void ParametersImportBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (!File.Exists($"{Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")}"))
            {
                File.Copy($"{Path.Combine(databaseFolder, "Parameters.sqlite3")}",
                    $"{Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")}");

                MessageBox.Show("The parameter synchronization has been completed successfully",
                    "Information",
                    MessageBoxButton.OK
                );
            }
            else
            {
                // File.Copy without an overwrite flag throws when the destination exists, so an
                // existing shared copy is deleted first.
                File.Delete($"{Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")}");
                File.Copy($"{Path.Combine(databaseFolder, "Parameters.sqlite3")}",
                    $"{Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")}");

                MessageBox.Show("The parameter synchronization has been completed successfully",
                    "Information",
                    MessageBoxButton.OK
                );
            }

        }
        catch (Exception ex)
        {
            // Any failure, such as a missing source file or a locked destination, is reported in a
            // message box instead of escaping the handler.
            MessageBox.Show("Error during synchronization: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Opens the add dialog modally on the same database file. Once it closes, the table is checked
    /// and reloaded whatever the dialog returned, so the grid picks up any row it saved.
    /// </summary>
    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        AddEditDeviceAssignment aea = new AddEditDeviceAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        var result = await aea.ShowDialog<bool?>(this);

        CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
    }

    /// <summary>
    /// Edits the single selected row through the same dialog, passing the row itself, then reloads.
    /// With no Assignment selected, nothing happens.
    /// </summary>
    private async void EditMenuItem_Click(object? sender, RoutedEventArgs e)
    {
        if (AssignmentsDatagrid.SelectedItem is Assignment selected)
        {
            AddEditDeviceAssignment aea = new AddEditDeviceAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"), selected);
            var result = await aea.ShowDialog<bool?>(this);

            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        }
    }

    /// <summary>
    /// Deletes every selected row after a Yes/No confirmation. All deletes run in one transaction,
    /// so they are either all committed or, if a statement throws first, the transaction is
    /// disposed without a commit and rolled back.
    /// </summary>
    private async void DeleteMenuItem_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            if (AssignmentsDatagrid.SelectedItems.Count > 0)
            {
                var result = MessageBox.Show($"Are you sure you want to delete selected items?",
                    "Delete Confirmation",
                    MessageBoxButton.YesNo
                );

                if (await result == MessageBoxResult.Yes)
                {
                    string dbPath = $"Data Source={Path.Combine(databaseFolder, "Parameters.sqlite3")};";

                    using (var connection = new SqliteConnection(dbPath))
                    {
                        connection.Open();

                        using (var transaction = connection.BeginTransaction())
                        {
                            // Rows are matched on Manufacturer, Model and Description, the values
                            // that keep rows apart when they are added.
                            string deleteQuery = @"
                    DELETE FROM Assignments 
                    WHERE Manufacturer = @Manufacturer AND Model = @Model AND Description = @Description;";

                            // One command is reused for every selected row, and its parameters are
                            // cleared and refilled on each pass.
                            using (var command = new SqliteCommand(deleteQuery, connection, transaction))
                            {
                                foreach (Assignment item in AssignmentsDatagrid.SelectedItems)
                                {
                                    command.Parameters.Clear();
                                    command.Parameters.AddWithValue("@Manufacturer", item.Manufacturer);
                                    command.Parameters.AddWithValue("@Model", item.Model);
                                    // A null Description is sent as an empty string. Rows loaded
                                    // by LoadAssignments already hold empty strings in place of
                                    // NULL.
                                    command.Parameters.AddWithValue("@Description", item.Description ?? "");

                                    command.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }
                    }
                }

                // This reload runs whenever something was selected, even when the user answered
                // No.
                CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            }
        }
        catch (Exception ex)
        {
            // Errors from opening the database or from a statement are shown to the user, and the
            // grid is left as it was.
            await MessageBox.Show(
                ex.Message,
                "Information",
                MessageBoxButton.OK
            );
        }
    }

    /// <summary>
    /// Double-clicking a row behaves the same as the Edit menu item: it opens the edit dialog for
    /// the selected Assignment, then reloads.
    /// </summary>
    private async void AssignmentsDatagrid_MouseDoubleClick(object? sender, RoutedEventArgs e)
    {
        if (AssignmentsDatagrid.SelectedItem is Assignment selected)
        {
            AddEditDeviceAssignment aea = new AddEditDeviceAssignment(Path.Combine(databaseFolder, "Parameters.sqlite3"), selected);
            var result = await aea.ShowDialog<bool?>(this);

            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            LoadAssignments(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        }
    }

    /// <summary>
    /// Imports rows from an .xlsx file. Row 1 must hold the four column headers, and each later row
    /// becomes an Assignment unless it is blank or already present.
    /// </summary>
    private async void ImportExcelBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The table is ensured first so the duplicate check and insert below have a table to
            // query.
            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));

            OpenFileDialog dlg = new OpenFileDialog()
            {
                Filter = "Excel Files (*.xlsx)|*xlsx"
            };

            if (await dlg.ShowDialog(this, false))
            {
                string excelPath = dlg.SelectedPath;

                using (SLDocument sl = new SLDocument(excelPath))
                {
                    SLWorksheetStatistics stats = sl.GetWorksheetStatistics();

                    // An index below 1 means the worksheet has no used cells, so the import stops
                    // before any database work.
                    if (stats.EndRowIndex < 1 || stats.EndColumnIndex < 1)
                        throw new Exception("Excel file is empty or invalid.");

                    // ===== 1️⃣ Validate Headers =====
                    string[] requiredColumns =
                    {
                        "Family",
                        "Manufacturer",
                        "Model",
                        "Description"
                    };
                    
                    // Maps each required header to its 1-based column number, so columns may
                    // appear in any order and extra columns are ignored. Example: headers "Model,
                    // Family, Notes, Manufacturer, Description" give Model→1, Family→2,
                    // Manufacturer→4 and Description→5. If a header appears twice, the later
                    // column wins.
                    Dictionary<string, int> columnIndex = new();

                    for (int c = 1; c <= stats.EndColumnIndex; c++)
                    {
                        string header = sl.GetCellValueAsString(1, c)?.Trim();

                        // Header matching is exact and case-sensitive after trimming, so "model"
                        // would not be found.
                        if (requiredColumns.Contains(header))
                            columnIndex[header] = c;
                    }

                    var missing = requiredColumns.Where(col => !columnIndex.ContainsKey(col)).ToList();

                    // All missing headers are listed in one message, which the catch block shows.
                    if (missing.Count > 0)
                        throw new Exception($"Missing required columns: {string.Join(", ", missing)}");

                    // ===== 2️⃣ Insert Data =====
                    string dbPath = Path.Combine(databaseFolder, "Parameters.sqlite3");
                    using (var connection = new SqliteConnection($"Data Source={dbPath};"))
                    {
                        connection.Open();

                        using (var transaction = connection.BeginTransaction())
                        {
                            string checkSql =
                            @"
            SELECT COUNT(*) FROM Assignments
            WHERE Family = @Family
              AND Manufacturer = @Manufacturer
              AND Model = @Model
              AND Description = @Description;";

                            // The check and insert commands are built once with placeholder
                            // parameters, and only their Value properties change per row, so the
                            // SQL is not rebuilt for each spreadsheet row.
                            using (var checkCmd = new SqliteCommand(checkSql, connection, transaction))
                            {
                                checkCmd.Parameters.Add(new SqliteParameter("@Family", ""));
                                checkCmd.Parameters.Add(new SqliteParameter("@Manufacturer", ""));
                                checkCmd.Parameters.Add(new SqliteParameter("@Model", ""));
                                checkCmd.Parameters.Add(new SqliteParameter("@Description", ""));

                                string insertSql =
                                @"
            INSERT INTO Assignments (Family, Manufacturer, Model, Description)
            VALUES (@Family, @Manufacturer, @Model, @Description);";

                                using (var insertCmd = new SqliteCommand(insertSql, connection, transaction))
                                {
                                    insertCmd.Parameters.Add(new SqliteParameter("@Family", ""));
                                    insertCmd.Parameters.Add(new SqliteParameter("@Manufacturer", ""));
                                    insertCmd.Parameters.Add(new SqliteParameter("@Model", ""));
                                    insertCmd.Parameters.Add(new SqliteParameter("@Description", ""));

                                    // Data starts at row 2, below the headers, and runs to the
                                    // last used row.
                                    for (int r = 2; r <= stats.EndRowIndex; r++)
                                    {
                                        string family = sl.GetCellValueAsString(r, columnIndex["Family"]).Trim();
                                        string manufacturer = sl.GetCellValueAsString(r, columnIndex["Manufacturer"]).Trim();
                                        string model = sl.GetCellValueAsString(r, columnIndex["Model"]).Trim();
                                        string description = sl.GetCellValueAsString(r, columnIndex["Description"]).Trim();

                                        // A row is skipped only when all four cells are blank. A
                                        // row with some values is inserted with empty strings in
                                        // its blank cells.
                                        if (string.IsNullOrWhiteSpace(family) &&
                                            string.IsNullOrWhiteSpace(manufacturer) &&
                                            string.IsNullOrWhiteSpace(model) &&
                                            string.IsNullOrWhiteSpace(description))
                                            continue;

                                        // Check duplicate
                                        checkCmd.Parameters["@Family"].Value = family;
                                        checkCmd.Parameters["@Manufacturer"].Value = manufacturer;
                                        checkCmd.Parameters["@Model"].Value = model;
                                        checkCmd.Parameters["@Description"].Value = description;

                                        // COUNT(*) comes back from SQLite as a 64-bit integer,
                                        // hence the cast to long.
                                        long exists = (long)checkCmd.ExecuteScalar();

                                        // The check runs inside the same transaction as the
                                        // inserts, so it also sees rows added earlier in this
                                        // import. A row repeated within the file is therefore
                                        // inserted only once.
                                        if (exists == 0)
                                        {
                                            insertCmd.Parameters["@Family"].Value = family;
                                            insertCmd.Parameters["@Manufacturer"].Value = manufacturer;
                                            insertCmd.Parameters["@Model"].Value = model;
                                            insertCmd.Parameters["@Description"].Value = description;

                                            insertCmd.ExecuteNonQuery();
                                            // else skip duplicate
                                        }
                                    }

                                    // Nothing is kept unless the loop finishes: an exception
                                    // before this point leaves the transaction uncommitted, and
                                    // disposing it rolls back every insert from this file.
                                    transaction.Commit();
                                    connection.Close();
                                    // LoadAssignments opens its own connection, and this one was
                                    // already closed just above.
                                    LoadAssignments(dbPath);
                                    await MessageBox.Show(
                                        "Import completed successfully.",
                                        "Information",
                                        MessageBoxButton.OK
                                    );
                                }
                            }
                        }
                    }
                }
            }


        }
        catch (Exception ex)
        {
            // Failures such as a missing header, an unreadable workbook or a database error end
            // the import with the exception text in a message box.
            await MessageBox.Show(
                    ex.Message,
                    "Information",
                    MessageBoxButton.OK
                );
        }
    }

    /// <summary>
    /// Writes every row of Assignments to a new .xlsx file. The four headers go in row 1 and the
    /// data starts in row 2, so a file written here matches the header layout the import expects.
    /// </summary>
    private async void ExportExcelBTN_Click(object? sender, RoutedEventArgs e)
    {
        try
        { 
            // Ensures the table exists so the SELECT below does not fail on a fresh database.
            CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));

            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Title = "Save Backup As",
                Filter = "Excel Files (*.xlsx)|*xlsx",
                FileName = "DeviceAssignments.xlsx"
            };

            if (await saveDialog.ShowDialog(this))
            {
                string dbPath = Path.Combine(databaseFolder, "Parameters.sqlite3");
                using (var connection = new SqliteConnection($"Data Source={dbPath}"))
                {
                    connection.Open();
                    string sql = "SELECT Family, Manufacturer, Model, Description FROM Assignments";

                    using (var cmd = new SqliteCommand(sql, connection))
                    using (var reader = cmd.ExecuteReader())
                    using (SLDocument sl = new SLDocument())
                    {
                        // ===== Styles =====
                        SLStyle headerStyle = sl.CreateStyle();
                        // Headers are bold on a solid light gray fill, with thin borders in the
                        // theme's Accent1 color on all four sides.
                        headerStyle.Font.Bold = true;
                        headerStyle.Fill.SetPatternType(PatternValues.Solid);
                        headerStyle.Fill.SetPatternForegroundColor(System.Drawing.Color.LightGray);
                        headerStyle.Border.SetTopBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetBottomBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetLeftBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        headerStyle.Border.SetRightBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);

                        // Data cells get the same thin borders but no fill or bold font.
                        SLStyle cellStyle = sl.CreateStyle();
                        cellStyle.Border.SetTopBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetBottomBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetLeftBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);
                        cellStyle.Border.SetRightBorder(BorderStyleValues.Thin, SLThemeColorIndexValues.Accent1Color);

                        // Headers
                        sl.SetCellValue(1, 1, "Family");
                        sl.SetCellValue(1, 2, "Manufacturer");
                        sl.SetCellValue(1, 3, "Model");
                        sl.SetCellValue(1, 4, "Description");
                        // The header style covers exactly the range from row 1, column 1 to row 1,
                        // column 4.
                        sl.SetCellStyle(1, 1, 1, 4, headerStyle);

                        // Data
                        int row = 2;
                        while (reader.Read())
                        {
                            // NULL columns are written as empty cells, because calling GetString
                            // on a NULL value would throw.
                            sl.SetCellValue(row, 1, reader.IsDBNull(0) ? "" : reader.GetString(0));
                            sl.SetCellValue(row, 2, reader.IsDBNull(1) ? "" : reader.GetString(1));
                            sl.SetCellValue(row, 3, reader.IsDBNull(2) ? "" : reader.GetString(2));
                            sl.SetCellValue(row, 4, reader.IsDBNull(3) ? "" : reader.GetString(3));
                            sl.SetCellStyle(row, 1, row, 4, cellStyle);
                            row++;
                        }

                        // Columns are auto-fitted after all rows are written so that their widths
                        // reflect the longest values.
                        sl.AutoFitColumn(1, 4);

                        // The workbook is only written to disk here. Any exception earlier in the
                        // handler leaves no file behind and is reported by the catch block.
                        sl.SaveAs(saveDialog.SelectedPath);

                        await MessageBox.Show(
                            "Export completed successfully.",
                            "Information",
                            MessageBoxButton.OK
                        );
                    }
                }

            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(
                    ex.Message,
                    "Information",
                    MessageBoxButton.OK
                );
        }


    }

    /// <summary>
    /// Overload for tap events with an empty body, so a tap routed to it does nothing.
    /// </summary>
    private void AssignmentsDatagrid_MouseDoubleClick(object? sender, Avalonia.Input.TappedEventArgs e)
    {

    }

    /// <summary>
    /// Holds one Assignments row, with one property per table column. The delete and import code
    /// match rows by these values.
    /// </summary>
    public class Assignment
    {
        public string Family { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
    }
}
