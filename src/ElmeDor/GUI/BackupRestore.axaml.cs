/*
 * A window that backs up the working database folder into a ZIP archive, restores such an archive
 * over that folder, and hands control back to the SelectUser window. The folder path is read from
 * the application settings once, when the window is built, and both backup and restore use it.
 * Before they touch the files, both operations clear the SQLite connection pools. Any error is
 * caught and shown in a message box rather than propagated out of the async void handlers.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;

namespace ElmeDor.GUI;

public partial class BackupRestore : Window
{
    /// <summary>
    /// Fixed at construction. Later changes to the settings do not reach this window until a new
    /// one is opened.
    /// </summary>
    private string databaseFolder = string.Empty;

    public BackupRestore()
    {
        InitializeComponent();

        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        databaseFolder = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        WorkFolderLabel.Content = databaseFolder;
    }

    private async void BackupBtn_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Clears pooled SQLite connections so that idle pooled connections release the
            // database files before they are read.
            SqliteConnection.ClearAllPools();

            // A dash and underscore format keeps colons out of the file name and makes the names
            // sort by time.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");

            var saveDialog = new SaveFileDialog
            {
                Title = "Save Backup As",
                Filter = "ZIP Archive (*zip)|*zip",
                FileName = $"galririo_databases_backup_{timestamp}.zip"
            };

            bool result = await saveDialog.ShowDialog(this);

            if (result)
            {
                try
                {
                    SqliteConnection.ClearAllPools();

                    string? selectedFolder = Path.GetDirectoryName(saveDialog.SelectedPath!);

                    // Compared case-insensitively, so a folder that differs only in letter case is
                    // still refused. Otherwise the new archive would be written into the same
                    // folder that is being archived.
                    if (!string.Equals(selectedFolder, databaseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        if (Directory.Exists(databaseFolder))
                        {
                            // The false argument leaves the folder's own name out of the entry
                            // paths. Entries are then relative to the folder root, which is what
                            // the restore expects when it combines entry names with
                            // databaseFolder.
                            ZipFile.CreateFromDirectory( databaseFolder, saveDialog.SelectedPath!, CompressionLevel.Optimal, false);
                            await MessageBox.Show("Backup created successfully!", "Success", MessageBox.MessageBoxButton.OK);
                        }
                        else
                        {
                            await MessageBox.Show("Source folder not found.", "Error", MessageBox.MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        await MessageBox.Show("You can't save the backup to the working database folder.",  "Error",MessageBox.MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    await MessageBox.Show($"Error while creating backup: {ex.Message}", "Error", MessageBox.MessageBoxButton.OK);
                }
            }
        }
        catch (Exception ex)
        {
            // Catches errors raised outside the inner try, such as a failure of the dialog itself.
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    private async void RestoreBtn_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var openDialog = new OpenFileDialog
            {
                Title = "Select Backup Archive to Restore",
                Filter = "ZIP Archive (*zip)|*zip"
            };

            bool result = await openDialog.ShowDialog(this);

            if (result)
            {
                var confirmRestore = await MessageBox.Show("Restoring from this backup will overwrite all existing files in the database folder. Are you sure you want to continue?", "Confirm Restore", MessageBox.MessageBoxButton.YesNo);

                if (confirmRestore == MessageBox.MessageBoxResult.Yes)
                {
                    try
                    {
                        // Pooled connections could otherwise hold the files that are about to be
                        // overwritten.
                        SqliteConnection.ClearAllPools();

                        // An entry whose path leads out of the database folder is refused, so a
                        // restore writes nothing outside it.
                        string folderPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(databaseFolder)) + Path.DirectorySeparatorChar;
                        using (ZipArchive archive = ZipFile.OpenRead(openDialog.SelectedPath!))
                        {
                            foreach (ZipArchiveEntry entry in archive.Entries)
                            {
                                // Example: with folder C:\db, the entry sub/a.db resolves to
                                // C:\db\sub\a.db and passes. The entry ../x.db resolves to C:\x.db
                                // and fails the prefix check.
                                string destinationPath = Path.GetFullPath(Path.Combine(databaseFolder, entry.FullName));
                                if (!destinationPath.StartsWith(folderPrefix))
                                {
                                    // This aborts the loop, so entries that were already extracted
                                    // stay in place.
                                    throw new IOException($"The entry {entry.FullName} lies outside the database folder.");
                                }

                                // An entry with an empty Name is a directory entry. It is skipped
                                // because the folders a file needs are created just before that
                                // file is extracted.
                                if (string.IsNullOrEmpty(entry.Name))
                                {
                                    continue;
                                }

                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
                                // The true argument overwrites any existing file of the same name.
                                // Files in the folder that are not in the archive are left
                                // untouched.
                                entry.ExtractToFile(destinationPath, true);
                            }
                        }

                        await MessageBox.Show("Restore completed successfully!", "Success", MessageBox.MessageBoxButton.OK);
                    }
                    catch (Exception ex)
                    {
                        await MessageBox.Show($"Error while restoring backup: {ex.Message}", "Error", MessageBox.MessageBoxButton.OK);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
    {
        var questionResult = await MessageBox.Show("Do you want to change the mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);

        if (questionResult == MessageBox.MessageBoxResult.Yes)
        {
            // The new window is shown before this one closes, so at least one window stays open
            // throughout the switch.
            var selectWorkAndMode = new SelectUser();
            selectWorkAndMode.Show();
            Close();
        }
    }
}
