/*
 * Shows the manufacturer alias table from Parameters.sqlite3 in a grid and lets the user search,
 * add, edit, delete and flag one default-export alias per Name1. The constructor resolves the
 * database folder from settings or a folder dialog. Every load path runs CheckIfTableExists before
 * LoadManufacturerAliases, so the table exists before it is read. Loading fills both the grid and
 * the allAliases cache, and searching filters that cache without touching the database. Add, edit
 * and delete go through AddEditManufacturerAlias or direct SQL and then reload the whole table,
 * while the checkbox handler writes the default-export flag straight to the database.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using static ElmeDor.MessageBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using Microsoft.Data.Sqlite;
using ThemeVariant = Avalonia.Styling.ThemeVariant;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using System.Security.Cryptography;
using Avalonia.Styling;
using System.Data.SqlTypes;
using System.Text.Json;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

namespace ElmeDor.GUI
{
    public partial class ManufacturerAliases : Window
    {
        /// <summary>
        /// Folder holding Parameters.sqlite3, from which most handlers build the database path.
        /// UpdateDatabase and the import button read their folders from settings instead. The field
        /// stays empty if the constructor returns early.
        /// </summary>
        private string databaseFolder = string.Empty;
        /// <summary>
        /// Unfiltered list from the last load, which the search filters against. It holds the same
        /// object references as the grid's list, so flag changes made through grid rows show up
        /// here too.
        /// </summary>
        private List<ManufacturerAlias> allAliases = new List<ManufacturerAlias>();

        public ManufacturerAliases()
        {
            InitializeComponent();
            
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            string parameterPath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

            // If the folder dialog is cancelled, the window is closed and the constructor returns
            // early, so no database is opened.
            if (string.IsNullOrEmpty(parameterPath) || !Directory.Exists(parameterPath))
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    var result = dialog.ShowDialog(this);
                    if (result.WaitOnDispatcher() == DialogResult.OK)
                    {
                        // The chosen folder is saved to settings, so later openings skip the
                        // dialog as long as that directory still exists.
                        ApplicationSettingsManager.Current.SetCurrentDatabasePath(dialog.SelectedPath);
                        databaseFolder = dialog.SelectedPath;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
            }
            else
            {
                databaseFolder = parameterPath;
            }

            // Ensures the table exists before the SELECT in LoadManufacturerAliases, which would
            // otherwise fail on a database without it. Opening a missing file with the default
            // Sqlite connection mode creates it, so a fresh folder ends up with an empty table.
            this.CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            this.LoadManufacturerAliases(Path.Combine(databaseFolder, "Parameters.sqlite3"));
        }

        /// <summary>
        /// Reads every alias row into new objects and replaces both the grid source and allAliases.
        /// Any active search filter is dropped from the view, but the search box text is left as it
        /// is.
        /// </summary>
        private void LoadManufacturerAliases(string path)
        {
            string connectionString = $"Data Source={path};";
            var aliases = new List<ManufacturerAlias>();

            using (var connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                string query = "SELECT Name1, Name2, UseAsDefaultExport FROM ManufacturerAliases;";

                using (var command = new SqliteCommand(query, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL name becomes an empty string through DBNull.ToString rather than
                        // null. For UseAsDefaultExport, 0 maps to false and 1 maps to true, and
                        // the CHECK constraint keeps the column to those two values when the table
                        // was created here.
                        aliases.Add(new ManufacturerAlias
                        {
                            Name1 = reader["Name1"].ToString(),
                            Name2 = reader["Name2"].ToString(),
                            UseAsDefaultExport = Convert.ToBoolean(reader["UseAsDefaultExport"])
                        });
                    }
                }
            }

            allAliases = new List<ManufacturerAlias>(aliases);
            ManufacturerAliasesDatagrid.ItemsSource = aliases;
        }

        /// <summary>
        /// Matches a case-insensitive substring against either name. An empty or whitespace-only
        /// box gives the filter "", which every non-null name contains, so all rows reappear. For
        /// example, typing " BOS" becomes "bos" and matches Name1 "Bosch".
        /// </summary>
        private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
        {
            string filter = SearchTextBox.Text.Trim().ToLower();

            List<ManufacturerAlias> filtered = allAliases.FindAll(a =>
                (a.Name1 != null && a.Name1.ToLower().Contains(filter)) ||
                (a.Name2 != null && a.Name2.ToLower().Contains(filter))
            );

            ManufacturerAliasesDatagrid.ItemsSource = filtered;
        }

        /// <summary>
        /// Opens the editor in add mode with only the database path. The grid reloads only when the
        /// dialog returns true, so cancelling or closing it leaves the current view and filter as
        /// they were.
        /// </summary>
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            AddEditManufacturerAlias aea = new AddEditManufacturerAlias(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            bool? result = await aea.ShowDialog<bool?>(this);
            if (result == true)
            {
                this.CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                this.LoadManufacturerAliases(Path.Combine(databaseFolder, "Parameters.sqlite3"));
            }
        }

        /// <summary>
        /// Follows the same flow as the add button but passes the selected alias so the editor
        /// works on that row. Nothing happens when no row is selected.
        /// </summary>
        private async void EditMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var selected = ManufacturerAliasesDatagrid.SelectedItem as ManufacturerAlias;

            if (selected != null)
            {
                AddEditManufacturerAlias aea = new AddEditManufacturerAlias(Path.Combine(databaseFolder, "Parameters.sqlite3"),selected);
                bool? result = await aea.ShowDialog<bool?>(this);
                if (result == true)
                {
                    this.CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                    this.LoadManufacturerAliases(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                }
            }
        }

        /// <summary>
        /// Deletes by matching both names, so duplicate rows with the same Name1/Name2 pair are all
        /// removed together. The table has no other key to tell them apart.
        /// </summary>
        private async void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var selected = ManufacturerAliasesDatagrid.SelectedItem as ManufacturerAlias;

            if (selected != null)
            {
                Task<MessageBoxResult> questionResult = MessageBox.Show("Are you sure you want to permanently delete the selected alias?", "Delete Confirmation", MessageBoxButton.YesNo);
                MessageBoxResult result = await questionResult;

                if (result == MessageBoxResult.Yes)
                {
                    string dbPath = $"Data Source={Path.Combine(databaseFolder, "Parameters.sqlite3")};";

                    using (var connection = new SqliteConnection(dbPath))
                    {
                        connection.Open();

                        string deleteQuery = @"
                    DELETE FROM ManufacturerAliases 
                    WHERE Name1 = @Name1 AND Name2 = @Name2;";

                        using (var command = new SqliteCommand(deleteQuery, connection))
                        {
                            command.Parameters.AddWithValue("@Name1", selected.Name1);
                            command.Parameters.AddWithValue("@Name2", selected.Name2);
                            command.ExecuteNonQuery();
                        }
                    }

                    // The reload replaces the grid source so the deleted row disappears. This also
                    // drops any search filter from the view.
                    this.CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                    this.LoadManufacturerAliases(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                }
            }
        }

        /// <summary>
        /// Creates the ManufacturerAliases table if sqlite_master has no entry for it, then
        /// inspects its columns. The column check only writes a console message and never alters an
        /// existing table.
        /// </summary>
        public void CheckIfTableExists(string path)
        {
            string dbPath = $"Data Source={path};";

            using (var connection = new SqliteConnection(dbPath))
            {
                connection.Open();

                string checkTableQuery = @"
                SELECT name FROM sqlite_master 
                WHERE type='table' AND name='ManufacturerAliases';";

                bool tableExists = false;

                using (var command = new SqliteCommand(checkTableQuery, connection))
                using (var reader = command.ExecuteReader())
                {
                    // HasRows is enough here because the query can return at most one row for that
                    // exact table name.
                    tableExists = reader.HasRows;
                }

                if (!tableExists)
                {
                    string createTableQuery = @"
                    CREATE TABLE ManufacturerAliases (
                        Name1 TEXT,
                        Name2 TEXT,
                        UseAsDefaultExport INTEGER NOT NULL CHECK (UseAsDefaultExport IN (0,1))
                    );";

                    using (var command = new SqliteCommand(createTableQuery, connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    System.Console.WriteLine("Table 'ManufacturerAliases' has been created.");
                }
                else
                {
                    System.Console.WriteLine("Table 'ManufacturerAliases' already exists.");
                }

                string checkSchemaQuery = "PRAGMA table_info(ManufacturerAliases);";

                bool hasName1 = false;
                bool hasName2 = false;
                bool hasUseAsDefaultExport = false;

                using (var command = new SqliteCommand(checkSchemaQuery, connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string columnName = reader["name"].ToString();
                        // The type comparison is exact after upper-casing. A column declared with
                        // another type name, such as VARCHAR or INT, therefore counts as not
                        // matching.
                        string columnType = reader["type"].ToString().ToUpper();

                        if (columnName == "Name1" && columnType == "TEXT") hasName1 = true;
                        else if (columnName == "Name2" && columnType == "TEXT") hasName2 = true;
                        else if (columnName == "UseAsDefaultExport" && columnType == "INTEGER") hasUseAsDefaultExport = true;
                    }
                }

                if (hasName1 && hasName2 && hasUseAsDefaultExport)
                    System.Console.WriteLine("All required columns are present.");
                else
                    System.Console.WriteLine("Some required columns are missing or have wrong types.");
            }
        }

        /// <summary>
        /// On Yes, opens SelectUser first and then closes this window. On No, nothing changes.
        /// </summary>
        private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
        {
            Task<MessageBox.MessageBoxResult> questionResult = MessageBox.Show("Do you want to change the mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);
            MessageBox.MessageBoxResult result = await questionResult;

            if (result == MessageBox.MessageBoxResult.Yes)
            {
                SelectUser sa = new SelectUser();
                sa.Show();
                this.Close();
            }
        }

        /// <summary>
        /// Double-tapping a selected row runs the same edit flow as the context menu item.
        /// </summary>
        private async void ManufacturerAliasesDatagrid_DoubleTapped(object? sender, RoutedEventArgs e)
        {
            var selected = ManufacturerAliasesDatagrid.SelectedItem as ManufacturerAlias;

            if (selected != null)
            {
                AddEditManufacturerAlias aea = new AddEditManufacturerAlias(Path.Combine(databaseFolder, "Parameters.sqlite3"), selected);
                bool? result = await aea.ShowDialog<bool?>(this);
                if (result == true)
                {
                    this.CheckIfTableExists(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                    this.LoadManufacturerAliases(Path.Combine(databaseFolder, "Parameters.sqlite3"));
                }
            }
        }

        private void ManufacturerAliasesDatagrid_CellEditEnded(object? sender, DataGridCellEditEndedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps at most one default-export alias per Name1. Checking a box clears the flag on the
        /// other rows with the same Name1, and unchecking clears only this row. For example, with
        /// rows (Acme, A1, true) and (Acme, A2, false), checking A2 sets A1 to false and A2 to
        /// true, both in memory and in the table.
        /// </summary>
        private void CheckBox_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && cb.DataContext is ManufacturerAlias selected && ManufacturerAliasesDatagrid.ItemsSource is IEnumerable<ManufacturerAlias> list)
            {
                // Alle Einträge mit dem gleichen Name1 abrufen
                var group = list.Where(a => a.Name1 == selected.Name1);

                if (cb.IsChecked == true)
                {
                    // Alle anderen deaktivieren, nur den ausgewählten aktivieren
                    foreach (var a in group)
                        a.UseAsDefaultExport = (a == selected);

                    UpdateDatabase(selected, true);
                }
                else
                {
                    selected.UseAsDefaultExport = false;
                    UpdateDatabase(selected, false);
                }
            }
        }

        /// <summary>
        /// Runs the flag change in one transaction, so clearing the group and setting the chosen
        /// row commit together. It opens Parameters.sqlite3 in the per-platform folder from
        /// settings, which is chosen separately from databaseFolder.
        /// </summary>
        private void UpdateDatabase(ManufacturerAlias selected, bool isChecked)
        {
            string path = OperatingSystem.IsWindows() ? ApplicationSettingsManager.Current.PathToDatabasesWin : ApplicationSettingsManager.Current.PathToDatabasesMac;

            using (var connection = new SqliteConnection($"Data Source={Path.Combine(path, "Parameters.sqlite3")}"))
            {
                connection.Open();

                using (var transaction = connection.BeginTransaction())
                using (var command = connection.CreateCommand())
                {
                    if (isChecked)
                    {
                        // 1. Alle Einträge mit dem selben Name1 deaktivieren
                        command.CommandText = "UPDATE ManufacturerAliases SET UseAsDefaultExport = 0 WHERE Name1 = @name1";
                        command.Parameters.AddWithValue("@name1", selected.Name1);
                        command.ExecuteNonQuery();

                        // 2. Nur den aktuell ausgewählten Eintrag aktivieren
                        command.CommandText = @"UPDATE ManufacturerAliases 
                                    SET UseAsDefaultExport = 1 
                                    WHERE Name1 = @name1 AND Name2 = @name2";
                        // Clears the @name1 parameter added for the first statement before both
                        // parameters are added again for the second one.
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue("@name1", selected.Name1);
                        command.Parameters.AddWithValue("@name2", selected.Name2);
                        command.ExecuteNonQuery();
                    }
                    else
                    {
                        command.CommandText = @"UPDATE ManufacturerAliases 
                                    SET UseAsDefaultExport = 0 
                                    WHERE Name1 = @name1 AND Name2 = @name2";
                        command.Parameters.AddWithValue("@name1", selected.Name1);
                        command.Parameters.AddWithValue("@name2", selected.Name2);
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Copies Parameters.sqlite3 from the per-platform database folder into the per-platform
        /// shared folder. The copy overwrites any existing file there, and the shared folder is
        /// created first if needed. Any exception, such as a missing source file, is shown in a
        /// message box instead of propagating.
        /// </summary>
        private void ParametersImportBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                string sourcePath = OperatingSystem.IsWindows() ? ApplicationSettingsManager.Current.PathToDatabasesWinShared : ApplicationSettingsManager.Current.PathToDatabasesMacShared;
                string targetPath = OperatingSystem.IsWindows() ? ApplicationSettingsManager.Current.PathToDatabasesWin : ApplicationSettingsManager.Current.PathToDatabasesMac;

                // sourceFilePath is built from targetPath and destFilePath from sourcePath, so the
                // copy runs from the local folder to the shared one.
                string sourceFilePath = Path.Combine(targetPath, "Parameters.sqlite3");
                string destFilePath = Path.Combine(sourcePath, "Parameters.sqlite3");

                if (!Directory.Exists(sourcePath))
                    Directory.CreateDirectory(sourcePath);

                File.Copy(sourceFilePath, destFilePath, true);

                // The message box task is not awaited, so the handler returns while the box is
                // still showing.
                MessageBox.Show("The parameter synchronization has been completed successfully", "Information", MessageBox.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during synchronization: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
    }
}
