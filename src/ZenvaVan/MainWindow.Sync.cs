/*
 * Keeps a device catalogue's SQLite files in step between the local base folder (_addressOfBases)
 * and the shared folder from ApplicationSettingsManager, and removes device tables from either
 * copy. A base named X is the SQLite file X.xml in either folder. Its device tables sit beside
 * Options, Options_Hard and Full_Table, and each device table may have three triggers whose names
 * end in the table name. Button_Base_Import_Click copies a local file over the shared one and
 * restamps Manufacturer in every table. SyncDatabases rebuilds the shared copy's device tables and
 * merges a one-time Options backup with the local Options rows. The methods open a new connection
 * per step and run no explicit transaction, so a failure part-way leaves the earlier steps
 * committed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using Avalonia.Interactivity;
using GroupBox.Avalonia.Controls;
using System.Linq;
using System.Text;
using Avalonia.Media;
using Microsoft.Data.Sqlite;
using Avalonia;
using ElmeDor;
using ElmeDor.SQLite;
using Avalonia.Threading;
using System.Net.Http;
using Avalonia.Markup.Xaml;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Avalonia.Controls.Primitives;
using System.IO;


namespace ZenvaVan //BELDAVIO-Manager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Removes one device table from the local base file. For each Model listed in that table,
        /// it deletes the rows in Options and Options_Hard whose Manufacturer equals the base name
        /// and whose Model matches. It then empties the table and drops it. Example: base "Acme"
        /// with table "Mixers" holding models A1 and A2 runs four DELETEs, each on its own
        /// connection, before the table itself is touched.
        /// </summary>
        private void DropTable(string BaseName, string TableName)
        {
            // The model list is read from the table being removed, so it must exist and have a
            // Model column, or this call fails before anything is deleted.
            List<string> Devices = SQLiteMethods.ReturnList("Data Source=" + Path.Combine(_addressOfBases, BaseName + ".xml" + ";"),$"{String.Format("SELECT Model from '{0}'", TableName?.Replace("'", "''"))}","Model");
            foreach (string Device in Devices)
            {
                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, BaseName + ".xml" + ";")))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"DELETE FROM Options WHERE Manufacturer = @manufacturer AND Model = @model";
                        command.Parameters.AddWithValue("@manufacturer", BaseName ?? string.Empty);
                        command.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }

                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, BaseName + ".xml" + ";")))
                {
                    connection.Open();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = @"DELETE FROM Options_Hard WHERE Manufacturer = @manufacturer AND Model = @model";
                        command.Parameters.AddWithValue("@manufacturer", BaseName ?? string.Empty);
                        command.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
            }
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, BaseName + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The first trigger that cannot be dropped skips the remaining trigger drops,
                    // and its exception is swallowed.
                    try
                    {
                        // Rows are deleted while the table's triggers still exist, so any delete
                        // trigger on it fires for these rows.
                        command.CommandText = @"DELETE FROM '" + TableName?.Replace("'", "''") + "'";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TRIGGER \"Delete_From_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TRIGGER \"Insert_to_Full_from_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TRIGGER \"Update_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // DROP TABLE runs even if the DELETE or a trigger drop failed. If this
                        // statement fails too, its exception reaches the caller.
                        command.CommandText = @"DROP TABLE '" + TableName?.Replace("'", "''") + "'";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                }
                connection.Close();
            }
        }
        /// <summary>
        /// The handler is async void, so it returns to the UI loop at the await. The lists are
        /// refreshed only after the CreateDevice dialog closes, whatever the dialog did.
        /// </summary>
        private async void Button_Devices_Add_Click(object sender, RoutedEventArgs e)
        {
            // With no catalogue selected there is nowhere to add a device.
            if (Listbox_Base.SelectedValue == null) return;
            var Database = getBaseName();
            var Table = getTableName();
            var Dev1 = new CreateDevice(Database, Table, _addressOfBases);
            await Dev1.ShowDialog(this);
            // Reloads the device list for the same base and table that were passed to the dialog.
            FillDataComboTables(Database, Table, Listbox_Devices);
            ParametersLoad();
        }
        public string getBaseName()
        {
            // Throws NullReferenceException when no base is selected. Button_Devices_Add_Click
            // checks for this first, and Button_Base_Import_Click catches it.
            string Database = Listbox_Base.SelectedValue.ToString();
            return Database;
        }

        public string getTableName()
        {
            // Returns an empty string rather than null when no table is selected.
            string Table = Listbox_Tables.SelectedValue?.ToString() ?? string.Empty;
            return Table;
        }

        public string getDeviceName()
        {
            // Returns an empty string rather than null when no device is selected.
            string Device = Listbox_Devices.SelectedValue?.ToString() ?? string.Empty;
            return Device;
        }



        /// <summary>
        /// Creates the folder when it is missing. A creation failure is shown in a message box and
        /// not rethrown, so the caller carries on.
        /// </summary>
        private void CheckFolderExist(string Path)
        {
            if (!Directory.Exists(Path))
            {
                try
                {
                    DirectoryInfo di = Directory.CreateDirectory(Path);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
                }
            }
        }
        private void CheckFolderForFalseStart(string Path)
        {
            // Matches every file whose name starts with "._" and ends in .xml, and deletes each
            // one. GetFiles throws if the folder itself is missing.
            string searchPattern = "._*.xml";
            string[] files = System.IO.Directory.GetFiles(Path, searchPattern);
            foreach (string file in files)            
                System.IO.File.Delete(file);            
        }
        private void Button_Base_Import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes pooled SQLite connections so none keeps a base file open during the
                // delete and copy below.
                SqliteConnection.ClearAllPools();
                var Database = "";
                Database = Listbox_Base.SelectedValue.ToString();
                // When the shared folder has no copy of the base yet, a plain copy is enough.
                if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml")))
                {
                    File.Copy(Path.Combine(_addressOfBases, Database + ".xml"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml"));
                    MessageBox.Show("Synchronization of " + Database + " was successful", "Information", MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    // The old shared copy is deleted first because File.Copy without overwrite
                    // throws when the target exists.
                    File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml"));
                    File.Copy(Path.Combine(_addressOfBases, Database + ".xml"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml"));
                    var BaseName = Database;
                    string FileDbName = "";

                    // Finds the shared file whose name matches the base ignoring case, via
                    // ToUpper. Extensions are stripped, so any file with that stem matches, and
                    // the last match wins. Example: base "acme" and a file "Acme.xml" give
                    // FileDbName "Acme". With no match it stays empty, and the connection below
                    // opens a file named just ".xml".
                    var list_of_files = System.IO.Directory.GetFiles(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath());
                    List<string> list_of_databases = new List<string>();
                    for (int i = 0; i < list_of_files.Length; i++)
                    {
                        list_of_databases.Add(Path.GetFileNameWithoutExtension(list_of_files[i]));
                    }
                    foreach (var sharedDatabase in list_of_databases)
                    {
                        if (BaseName.ToUpper().Equals(sharedDatabase.ToUpper()))
                        {
                            FileDbName = sharedDatabase;
                        }
                    }

                    using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), FileDbName + ".xml")))
                    {
                        connection.Open();
                        using (var command = connection.CreateCommand())
                        {
                            List<string> Tables = new List<string>();
                            // Lists user tables and skips SQLite's internal sqlite_ tables.
                            command.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name NOT LIKE 'sqlite_%';";
                            // All names are read and the reader is disposed before the UPDATEs,
                            // because the same command object is reused for them.
                            using(var reader = command.ExecuteReader())
                            {
                                while(reader.Read())
                                {
                                    Tables.Add(reader.GetString(0));
                                }
                            }
                            foreach(var Table in Tables)
                            {
                                // Sets Manufacturer in every row of every table to the matched
                                // file name. A table without that column makes the UPDATE throw.
                                // The catch below then shows the message, and later tables stay
                                // unchanged, although the file copy has already happened.
                                command.CommandText = "UPDATE \"" + Table.Replace("\"", "\"\"") + "\" SET Manufacturer = @manufacturer";
                                command.Parameters.Clear();
                                command.Parameters.AddWithValue("@manufacturer", FileDbName);
                                command.ExecuteNonQuery();
                            }
                        }
                        connection.Close();
                    }

                    MessageBox.Show("Synchronization of " + Database + " was successful", "Information", MessageBox.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the copy or the update is shown in a message box and not
                // rethrown.
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Rebuilds the shared copy of a base from the local one. Every shared device table is
        /// dropped and each local device table name is handed to CreateTableFromAnotherDatabase.
        /// Options and Options_Hard are then refilled with their backup rows followed by the local
        /// rows.
        /// </summary>
        private void SyncDatabases(string Source, string Destination, string Database)
        {
            List<string> TablesInSource = GetTables("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml" + ";"));
            // Both shared lists are read separately, so removing names from one does not change
            // the other.
            List<string> TablesInBELDAVIO = GetTables("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"));
            List<string> TablesLeftInBELDAVIO = GetTables("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"));
            // List.Remove drops only the first match and ignores names that are absent. These four
            // tables are kept out of the drop and create loops because they are handled by name
            // below.
            TablesInSource.Remove("Options");
            TablesInSource.Remove("Options_Hard");
            TablesInSource.Remove("Full_Table");
            TablesInSource.Remove("sqlite_sequence");
            TablesInBELDAVIO.Remove("Options");
            TablesInBELDAVIO.Remove("Options_Hard");
            TablesInBELDAVIO.Remove("Full_Table");
            TablesInBELDAVIO.Remove("sqlite_sequence");
            TablesLeftInBELDAVIO.Remove("Options");
            TablesLeftInBELDAVIO.Remove("Options_Hard");
            TablesLeftInBELDAVIO.Remove("Full_Table");
            TablesLeftInBELDAVIO.Remove("sqlite_sequence");


            // TablesLeftInBELDAVIO loses every table dropped here; after the loop it holds no device
            // tables, so the next loop recreates every local table.
            for (int i = 0; i < TablesInBELDAVIO.Count(); i++)
            {
                // DropTableFromDest throws if a table cannot be emptied or dropped. That ends the
                // sync with the earlier drops already committed.
                DropTableFromDest(Database, TablesInBELDAVIO[i]);
                TablesLeftInBELDAVIO.Remove(TablesInBELDAVIO[i]);
            }

            for (int i = 0; i < TablesInSource.Count(); i++)
            {
                if (!TablesLeftInBELDAVIO.Contains(TablesInSource[i]))
                {
                    CreateTableFromAnotherDatabase("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), Database, TablesInSource[i]);
                }
            }
            // RemoveOptionsPK turns Options into a table without the primary key, so a later SELECT *
            // with the same columns can be inserted into it.
            RemoveOptionsPK();

            // The table list is re-read here, so the backup check sees the schema after the drops
            // and creates above.
            List<string> results = SoftDatabase.ReturnList("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "SELECT name  FROM sqlite_master WHERE type='table'", "name");

            // The backup is made only once. Later syncs reuse the rows saved the first time, not
            // the current Options. Example: a backup of 3 rows and 5 local Options rows leave
            // Options with 8 rows after the sync.
            if (!results.Contains("Options_Backup"))
            {
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "create table IF NOT EXISTS [Options_Backup] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)");                
                RemoveOptionsPK();
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "INSERT INTO Options_Backup  SELECT * FROM Options;");
            }
            results.Clear();
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Options is dropped here and rebuilt below: created with a key, stripped of
                    // the key by RemoveOptionsPK, then filled from the backup and the local file.
                    command.CommandText = @"DROP TABLE Options";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();


                    // The local file is attached under the alias Source_Options on this connection
                    // only. The alias lasts until the connection closes, so the Options_Hard block
                    // attaches it again on its own connection.
                    command.CommandText = "ATTACH DATABASE @source as 'Source_Options'";
                    command.Parameters.AddWithValue("@source", Path.Combine(_addressOfBases, Database + ".xml"));
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    command.CommandText = @"create table IF NOT EXISTS[Options]([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    // RemoveOptionsPK opens its own connection while this one is still open; it rebuilds
                    // Options without a key before the SELECT * inserts.
                    RemoveOptionsPK();

                    // SELECT * inserts by position, so Options_Backup's six columns must be in the
                    // same order as Options.
                    command.CommandText = "INSERT INTO Options SELECT * FROM Options_Backup";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    // Local rows are appended after the backup rows. With no key on Options, ID
                    // values from the two sources may repeat.
                    command.CommandText = "INSERT INTO Options SELECT * FROM Source_Options.Options";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }

            // Options_Hard is rebuilt through RemoveHardOptionsPK before the backup check, the same way
            // Options was.
            RemoveHardOptionsPK();
            results = SoftDatabase.ReturnList("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "SELECT name  FROM sqlite_master WHERE type='table'", "name");

            // Options_Hard gets the same one-time backup, here with fourteen columns.
            if (!results.Contains("OptionsHard_Backup"))
            {
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "create table IF NOT EXISTS [OptionsHard_Backup] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)");
                RemoveHardOptionsPK();
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";"), "INSERT INTO OptionsHard_Backup  SELECT * FROM Options_Hard;");
            }
            results.Clear();
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"DROP TABLE Options_Hard";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();


                    command.CommandText = "ATTACH DATABASE @source as 'Source_Options'";
                    command.Parameters.AddWithValue("@source", Path.Combine(_addressOfBases, Database + ".xml"));
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    // This table is created without a key already; RemoveHardOptionsPK below
                    // rebuilds it with the same columns.
                    command.CommandText = @"create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    RemoveHardOptionsPK();
                    command.CommandText = "INSERT INTO Options_Hard SELECT * FROM OptionsHard_Backup";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    // Backup rows go in first and the local file's Options_Hard rows follow.
                    command.CommandText = "INSERT INTO Options_Hard SELECT * FROM Source_Options.Options_Hard";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    

                }
                connection.Close();
            }

            TablesInSource.Clear();
            TablesInBELDAVIO.Clear();
            TablesLeftInBELDAVIO.Clear();
        }

        /// <summary>
        /// Rebuilds Options in the shared file named by the class-level Database member, not by a
        /// parameter. Rows are copied to a temporary table, Options is recreated with six plain
        /// columns and no key, and the rows are copied back. Columns outside these six are lost,
        /// and a missing one makes the copy-back throw.
        /// </summary>
        private void RemoveOptionsPK()
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA foreign_keys = 0";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // CREATE TABLE AS copies column names and rows but no key or constraint. The
                    // temporary name is fixed: if a table by that name is left from an earlier
                    // failed run, this throws before Options is touched.
                    command.CommandText = "CREATE TABLE sqlitestudio_temp_table AS SELECT* FROM Options";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "DROP TABLE Options";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = @"CREATE TABLE Options (
                    ID INTEGER,
                    Manufacturer    STRING,
                    Model STRING,
                    OptName         STRING,
                    Comment STRING,
                    Counter_Options STRING
                        ) ";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // Columns are named on both sides, so the column order of the temporary table
                    // does not matter here.
                    command.CommandText = @"INSERT INTO Options (
                    ID,
                    Manufacturer,
                    Model,
                    OptName,
                    Comment,
                    Counter_Options
                        )
                    SELECT ID,
                        Manufacturer,
                        Model,
                        OptName,
                        Comment,
                        Counter_Options
                    FROM sqlitestudio_temp_table ";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "DROP TABLE sqlitestudio_temp_table";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "PRAGMA foreign_keys = 1";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();


                }
                connection.Close();
            }
        }
        /// <summary>
        /// Does the same rebuild as RemoveOptionsPK for Options_Hard in the shared file named by
        /// the class-level Database member, recreating it with its fourteen columns and no key.
        /// </summary>
        private void RemoveHardOptionsPK()
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA foreign_keys = 0";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "CREATE TABLE sqlitestudio_temp_table AS SELECT* FROM Options_Hard";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "DROP TABLE Options_Hard";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    // SELECT * copies by position, so the temporary table must hold these fourteen
                    // columns in this order. A different count throws and a different order puts
                    // values in the wrong columns. A failure here leaves Options_Hard empty and
                    // the rows still in the temporary table.
                    command.CommandText = @"INSERT INTO Options_Hard 
                    SELECT *
                    FROM sqlitestudio_temp_table ";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "DROP TABLE sqlitestudio_temp_table";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = "PRAGMA foreign_keys = 1";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();

                }
                connection.Close();
            }
        }
        /// <summary>
        /// Empties and drops one device table in the shared copy. Because the DELETE is outside the
        /// try, a missing table throws to the caller before any trigger is touched.
        /// </summary>
        private void DropTableFromDest(string Database, string TableName)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"DELETE FROM '" + TableName?.Replace("'", "''") + "'";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    // The first trigger that cannot be dropped skips the rest, and its exception
                    // is swallowed. The table is dropped either way.
                    try
                    {
                        command.CommandText = "DROP TRIGGER \"Delete_From_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TRIGGER \"Insert_to_Full_from_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = "DROP TRIGGER \"Update_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                    }
                    command.CommandText = @"DROP TABLE '" + TableName?.Replace("'", "''") + "'";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }
        /// <summary>
        /// Performs the same steps as DropTableFromDest on the shared copy, but with no try. If any
        /// of the three triggers is missing, the exception leaves the table emptied, the earlier
        /// triggers dropped and the table itself still in place.
        /// </summary>
        private void DropTableAndDeleteFromFull(string Database, string TableName)
        {
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml" + ";")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"DELETE FROM '" + TableName?.Replace("'", "''") + "'";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = "DROP TRIGGER \"Delete_From_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = "DROP TRIGGER \"Insert_to_Full_from_" + TableName?.Replace("\"", "\"\"") + "\"";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = "DROP TRIGGER \"Update_Full_Because_" + TableName?.Replace("\"", "\"\"") + "\"";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = @"DROP TABLE '" + TableName?.Replace("'", "''") + "'";
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }
    }
}
