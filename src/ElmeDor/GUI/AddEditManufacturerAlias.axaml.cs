/*
 * Dialog that adds a row to the ManufacturerAliases table of a SQLite file, or edits one, pairing
 * a manufacturer name (Name1) with an alias (Name2). The manufacturer list comes from the .xml
 * file names in the current database folder and feeds a filterable drop-down. The first
 * constructor with a path opens the window in add mode, and the second one in edit mode,
 * remembering the row's original pair. On submit it counts rows matching the new pair, then
 * updates, inserts or refuses, and closes with true only after a write.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace ElmeDor.GUI
{
    public partial class AddEditManufacturerAlias : Window
    {
        /// <summary>
        /// SQLite file used to build the connection string on submit.
        /// </summary>
        private string databasePath = string.Empty;
        /// <summary>
        /// Set only by the edit constructor; chooses the UPDATE branch when no duplicate blocks it.
        /// </summary>
        private bool edit = false;
        /// <summary>
        /// Original Name1/Name2 of the edited row, used as the UPDATE's WHERE keys; both stay null
        /// in add mode, which the duplicate check relies on to tell the modes apart.
        /// </summary>
        private string? originalDatabase = null;
        private string? originalAlias = null;
        private bool originalExport = false;

        /// <summary>
        /// Builds the layout only; databasePath stays empty and no manufacturers are loaded.
        /// </summary>
        public AddEditManufacturerAlias()
        {
            InitializeComponent();
        }

        public AddEditManufacturerAlias(string path)
        {
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            this.databasePath = path;
            var manuList = GetManufacturers();
            this.ManufacturerComboBox.ItemsSource = manuList;
            this.ManufacturerComboBox.MinimumPrefixLength = 0;
            this.ManufacturerComboBox.MaxDropDownHeight = 600;
            // Posting defers the drop-down opening until the focus event has finished, so the full
            // list shows when the box gains focus.
            this.ManufacturerComboBox.GotFocus += (_, _) => Dispatcher.UIThread.Post(() => this.ManufacturerComboBox.IsDropDownOpen = true);
            // Simple case-insensitive "contains" filtering match
            ManufacturerComboBox.ItemFilter = (string search, object item) => string.IsNullOrWhiteSpace(search) ? true : item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;

        }

        public AddEditManufacturerAlias(string path, ManufacturerAlias manufacturerAlias)
        {
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            this.databasePath = path;
            // Edit mode: the fields are prefilled and the original pair is kept so the update can
            // find the row even after both values change.
            this.ManufacturerTextBox.Text = manufacturerAlias.Name2;
            var manuList = GetManufacturers();
            this.ManufacturerComboBox.ItemsSource = manuList;
            this.ManufacturerComboBox.SelectedItem = manufacturerAlias.Name1;
            this.originalDatabase = manufacturerAlias.Name1;
            this.originalAlias = manufacturerAlias.Name2;
            this.originalExport = manufacturerAlias.UseAsDefaultExport;
            this.edit = true;
            // Same filter as in add mode, so typing "abc" keeps "XAbCd" regardless of case.
            ManufacturerComboBox.ItemFilter = (string? search, object? item) => string.IsNullOrWhiteSpace(search) ? true : item?.ToString()?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false;
        }

        /// <summary>
        /// Gets all the xml files in the database folder and removes the extension.
        /// </summary>
        private List<string> GetManufacturers()
        {
            List<string> manufacturers = [];
            // Reads the folder from the settings, not from databasePath.
            var folderPath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            // Get all .xml files in the repository, excluding parameters database
            var xmlFilesWithoutExtension = Directory.GetFiles(folderPath, "*.xml")
                .Where(f => Path.GetFileName(f) != "Parameters.sqlite3")
                .Select(f => Path.GetFileNameWithoutExtension(f)) // removes .xml
                .ToList();
            manufacturers.AddRange(xmlFilesWithoutExtension);
            return manufacturers;
        }

        /// <summary>
        /// async void because it is an event handler; the try also covers failures after the await.
        /// </summary>
        private async void SubmitBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                var database = this.ManufacturerComboBox.SelectedItem?.ToString().Trim() ?? "";
                var alias = this.ManufacturerTextBox.Text?.Trim() ?? "";
                var connectionString = $"Data Source={this.databasePath};";
                // Both values are trimmed first, so whitespace-only input counts as empty and is
                // refused while the window stays open.
                if (string.IsNullOrEmpty(database) || string.IsNullOrEmpty(alias))
                {
                    MessageBox.Show("Database and Alias are required.", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
                using var connection = new SqliteConnection(connectionString);
                connection.Open();
                var selectQuery = @"
SELECT COUNT(*) FROM ManufacturerAliases
WHERE Name1 = @Name1 AND Name2 = @Name2;";
                // Stays null if the query yields no value, which skips both duplicate branches.
                int? count = null;
                using (var command = new SqliteCommand(selectQuery, connection))
                { 
                    command.Parameters.AddWithValue("@Name1", database);
                    command.Parameters.AddWithValue("@Name2", alias);
                    object? scalarResult = command.ExecuteScalar();
                    if (scalarResult != null && scalarResult != DBNull.Value)
                        count = Convert.ToInt32(scalarResult);
                }


                // count should only be 1 in edit mode
                var isValidCount = true;
                // Null originals mean add mode, which disables the Yes/No path below.
                if (originalDatabase == null || originalAlias == null)
                {
                    isValidCount = false;
                }
                // Edit mode with a changed pair that already exists: on Yes the original row is
                // still rewritten to the new pair, so two rows then hold the same values; on No
                // nothing is written.
                if ((count.HasValue && count.Value > 0) && isValidCount && (originalDatabase != database || originalAlias != alias))
                {
                    var result = await MessageBox.Show("This entry already exists", "Information", MessageBox.MessageBoxButton.YesNo);
                    if (result == MessageBox.MessageBoxResult.Yes)
                    {
                        var updateQuery = @"
UPDATE ManufacturerAliases 
SET Name1 = @Name1, Name2 = @Name2
WHERE Name1 = @OldDatabase and Name2 = @OldAlias;";
                        using var command = new SqliteCommand(updateQuery, connection);
                        command.Parameters.AddWithValue("@Name1", database);
                        command.Parameters.AddWithValue("@Name2", alias);
                        command.Parameters.AddWithValue("@OldDatabase", originalDatabase);
                        command.Parameters.AddWithValue("@OldAlias", originalAlias);
                        command.ExecuteNonQuery();
                    }
                    else return;
                }
                else if (count.HasValue && count.Value > 0 && (originalDatabase != database || originalAlias != alias))
                {
                    MessageBox.Show("This entry already exists.", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
                else if (edit)
                {
                    var updateQuery = @"
UPDATE ManufacturerAliases 
SET Name1 = @Name1, Name2 = @Name2
WHERE Name1 = @OldDatabase and Name2 = @OldAlias;";
                    using var command = new SqliteCommand(updateQuery, connection);
                    command.Parameters.AddWithValue("@Name1", database);
                    command.Parameters.AddWithValue("@Name2", alias);
                    command.Parameters.AddWithValue("@OldDatabase", originalDatabase);
                    command.Parameters.AddWithValue("@OldAlias", originalAlias);
                    command.ExecuteNonQuery();
                }
                else
                {
                    var insertQuery = @"
INSERT INTO ManufacturerAliases (Name1, Name2, UseAsDefaultExport) 
VALUES (@Name1, @Name2, @UseAsDefaultExport);";
                    using var command = new SqliteCommand(insertQuery, connection);
                    command.Parameters.AddWithValue("@Name1", database);
                    command.Parameters.AddWithValue("@Name2", alias);
                    // New aliases start with the default-export flag set to "0".
                    command.Parameters.AddWithValue("@UseAsDefaultExport", 0.ToString());
                    command.ExecuteNonQuery();
                }

                // Reached only after a write; the early returns leave the window open.
                this.Close(true);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing table or file, is shown as a message and the
                // window stays open.
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
    }
}
