/*
 * Manages device databases for the main window: it copies category tables between database files,
 * deletes devices, syncs the local database folder to a shared folder, and searches device models.
 * Each database is a SQLite file named after its manufacturer with an .xml extension, stored in
 * the folder held in _addressOfBases. Choose_Folder_Click sets that folder, fills Listbox_Base and
 * enables the sync and import buttons that the other handlers depend on. The search and edit
 * handlers rely on the current Database, Table and Device fields and on the Listbox_Base
 * selection. Search results go into the shared models and _searchEverywhere collections, which
 * back Listbox_Devices.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using ElmeDor.Additional;
using ElmeDor.GUI;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using MessageBox = ElmeDor.MessageBox;
using Color = Avalonia.Media.Color;
using ElmeDor.Merging;
using System.Text.Json;
using Avalonia.Collections;
using ElmeDor;
using ZenvaVan;
using ElmeDor.SQLite;
using ElmeDor.Classes;


namespace ZenvaVan
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Opens the destination connection and attaches the manufacturer file named by Database
        /// from _addressOfBases under the alias Source. It creates TableName with the fixed device
        /// columns if it is missing, then installs three triggers that mirror inserts, updates and
        /// deletes on that table into Full_Table. Last, it copies every row of Source's table with
        /// the same name. The triggers come before the copy, so the bulk insert fires the insert
        /// trigger and each copied row also lands in Full_Table, which must therefore exist in the
        /// destination.
        /// </summary>
        public void CreateTableFromAnotherDatabase(string DestinationString, string Database, string TableName)
        {
            using (SqliteConnection Parameters_Connection = new SqliteConnection(DestinationString))
            {
                Parameters_Connection.Open();
                using (SqliteCommand fmd = Parameters_Connection.CreateCommand())
                {
                    // The file path is bound as a parameter, and the alias Source is what the
                    // final insert-select reads from.
                    fmd.CommandText = "ATTACH DATABASE @source as 'Source'";
                    fmd.Parameters.AddWithValue("@source", Path.Combine(_addressOfBases, Database + ".xml"));
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // Cleared so that the later statements run on this same command carry no
                    // leftover @source binding.
                    fmd.Parameters.Clear();
                    // The table has 17 columns, ID plus 16 data columns. The final select * relies
                    // on the source table having the same column count and order. Options,
                    // Options_Hard, Type and User fall back to No, No, Square and Yes when an
                    // insert omits them.
                    fmd.CommandText = "create table IF NOT EXISTS [" + TableName +
                    "]([ID] INTEGER PRIMARY KEY AUTOINCREMENT," +
                    "[Manufacturer] STRING," +
                    " [Model] STRING," +
                    " [Comment] STRING," +
                    " [Manuf] STRING," +
                    " [Mod] STRING," +
                    " [Sysname] STRING," +
                    " [INs] STRING," +
                    " [OUTs] STRING," +
                    " [Width] DOUBLE," +
                    " [Height] DOUBLE," +
                    " [Depth] DOUBLE," +
                    " [Power] DOUBLE," +
                    " [Options] STRING DEFAULT No," +
                    "[Options_Hard] STRING DEFAULT No," +
                    " [Type] STRING DEFAULT Square," +
                    " [User] STRING DEFAULT Yes)";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // Matches Full_Table only by Model and User = 'Yes', so every user row with
                    // the deleted model's name is removed, whichever category table it came from.
                    fmd.CommandText = "CREATE TRIGGER IF NOT EXISTS Delete_From_Full_Because_" + TableName + " AFTER DELETE ON '" + TableName +
                    "' BEGIN DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';" +
                    "END;";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // Copies the 16 data columns but not ID, so Full_Table assigns its own key to
                    // the mirrored row.
                    string sqliteSQL = @"CREATE TRIGGER IF NOT EXISTS Insert_to_Full_from_"+TableName+@"
            AFTER INSERT
            ON '"+TableName+@"'
            BEGIN
                            INSERT INTO Full_Table (
                               Manufacturer,
                               Model,
                               Comment,
                               Manuf,
                               Mod,
                               Sysname,
                               INs,
                               OUTs,
                               Width,
                               Height,
                               Depth,
                               Power,
                               Options,
                               Options_Hard,
                               Type,
                               User
                           )
                           VALUES (
                               NEW.Manufacturer,
                               NEW.Model,
                               NEW.Comment,
                               NEW.Manuf,
                               NEW.Mod,
                               NEW.Sysname,
                               NEW.INs,
                               NEW.OUTs,
                               NEW.Width,
                               NEW.Height,
                               NEW.Depth,
                               NEW.Power,
                               NEW.Options,
                               NEW.Options_Hard,
                               NEW.Type,
                               NEW.User
                           );
            END;";
                    fmd.CommandText = sqliteSQL;
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // Finds the Full_Table row through the old Model and old User, so renaming a
                    // model still updates its mirrored row. ChangeUpdateTrigger recreates the same
                    // body.
                    string sqliteSQL2 = @"CREATE TRIGGER IF NOT EXISTS Update_Full_Because_" + TableName + @"
            AFTER UPDATE
            ON '" + TableName + @"'
        BEGIN
            UPDATE Full_Table
            SET Manufacturer = NEW.Manufacturer,
            Model = NEW.Model,
            Comment = NEW.Comment,
            Manuf = NEW.Manuf,
            Mod = NEW.Mod,
            Sysname = NEW.Sysname,
            INs = NEW.INs,
            OUTs = NEW.OUTs,
            Width = NEW.Width,
            Height = NEW.Height,
            Depth = NEW.Depth,
            Power = NEW.Power,
            Options = NEW.Options,
            Options_Hard = NEW.Options_Hard,
            Type = NEW.Type,
            User = NEW.User
             WHERE OLD.Model = Model AND OLD.User = User;
        END;";
                    fmd.CommandText = sqliteSQL2;
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // select * also copies the source IDs. If TableName already existed and holds
                    // any of those IDs, this insert fails on the primary key.
                    fmd.CommandText = "insert into '" + TableName + "' " + " select * from Source." + "'" + TableName + "'";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                }

                Parameters_Connection.Close();
            }
        }

        /// <summary>
        /// Returns the names of all tables of the database behind the connection, read from
        /// sqlite_master, since the provider has no schema collections.
        /// </summary>
        public static List<string> GetTables(string connectionString)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();

                // Получение информации о таблицах
                using var command = connection.CreateCommand();
                // Returns every table in the file, including sqlite_sequence and non-category
                // tables such as Full_Table and Options. There is no ORDER BY, so the order is
                // whatever SQLite returns.
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";

                // Создание списка имен таблиц
                List<string> tableNames = new List<string>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        tableNames.Add(reader.GetString(0));
                }

                return tableNames;
            }
        }
        /// <summary>
        /// Asks for confirmation, then deletes the device by Model from the selected table. The
        /// delete trigger removes the matching Full_Table rows. The handler then refreshes the
        /// device list and deletes the device's rows from Options and Options_Hard. Each step uses
        /// its own connection with no transaction, so if a later step throws, the earlier deletions
        /// stay and only the message below appears.
        /// </summary>
        private async void Button_Devices_Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string Database = getBaseName();
                string Table = getTableName();
                string Device = getDeviceName();
                // Only No cancels; any other result continues with the deletion.
                var result = await MessageBox.Show("Do you really want to delete the " + Device + " device?", "Information", MessageBox.MessageBoxButton.YesNo);
                if (result == MessageBox.MessageBoxResult.No) { return; }
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
                {
                    conn.Open();
                    using (SqliteCommand fmd = conn.CreateCommand())
                    {
                        // The table name is spliced into the SQL and the model is bound. A null
                        // device becomes an empty string, which matches only rows whose Model is
                        // empty.
                        fmd.CommandText = @"DELETE FROM '" + Table + "' WHERE Model=@model";
                        fmd.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        fmd.CommandType = CommandType.Text;
                        fmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }

                // Refreshing here shows the removal even if the option cleanup below fails.
                FillDataComboTables(Database, Table, Listbox_Devices);


                //Delete device from Options table from base
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
                {
                    conn.Open();
                    using (SqliteCommand fmd = conn.CreateCommand())
                    {
                        fmd.CommandText = "DELETE FROM Options WHERE Manufacturer = @manufacturer AND Model = @model";
                        // Option rows are keyed by the database name as Manufacturer, not by the
                        // device's Manufacturer column.
                        fmd.Parameters.AddWithValue("@manufacturer", Database ?? string.Empty);
                        fmd.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        fmd.CommandType = CommandType.Text;
                        fmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }


                //Delete device from Options_Hard table from base
                using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";"))
                {
                    conn.Open();
                    using (SqliteCommand fmd = conn.CreateCommand())
                    {
                        fmd.CommandText = "DELETE FROM Options_Hard WHERE Manufacturer = @manufacturer AND Model = @model";
                        fmd.Parameters.AddWithValue("@manufacturer", Database ?? string.Empty);
                        fmd.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        fmd.CommandType = CommandType.Text;
                        fmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }


            }
            catch (Exception)
            {
                // Not awaited, so the handler ends while the message is still open.
                MessageBox.Show("There seems to be an issue with the device. Removal is currently unavailable.", "Information", MessageBox.MessageBoxButton.OK);
            }




        }
        private void BTN_ManageShared_Click(object sender, RoutedEventArgs e)
        {
            
            ManageShared manageShared = new ManageShared();
            // The returned task is not awaited, so this handler returns at once while the dialog
            // stays open over this window.
            manageShared.ShowDialog(this);

        }
        /// <summary>
        /// Runs when the worker reports progress and passes the percentage straight to pbw, which
        /// must already exist.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Update the progress bar with the progress percentage
            pbw.UpdateProgress(e.ProgressPercentage);
        }
        /// <summary>
        /// The try only covers wiring and starting the worker. Exceptions inside the work itself
        /// happen later, outside this block.
        /// </summary>
        private void ShowProgress()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker
                {
                    WorkerReportsProgress = true
                };
                // ProcessLogsAsync is async void, so everything after its first await runs as a
                // continuation unrelated to the worker.
                worker.DoWork += ProcessLogsAsync;
                worker.ProgressChanged += Worker_ProgressChanged;
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "ERROR", MessageBox.MessageBoxButton.OK);
            }

        }


        /// <summary>
        /// Disables the sync button and opens a progress window on the UI thread. For each name in
        /// Listbox_Base it replaces the shared copy with the local file, raising the progress count
        /// after each file, and finally re-enables the button and reports success. An IOException
        /// while deleting a shared file restores the button, closes the window, shows the error and
        /// stops before the remaining files.
        /// </summary>
        private async void ProcessLogsAsync(object sender, DoWorkEventArgs e)
        {
            await Dispatcher.UIThread.InvokeAsync(new Action(() =>
            {
                Sync_All_BTN.IsEnabled = false;
                // The progress maximum is the item count, so with 3 databases the updates run 1,
                // 2, 3 and end at the maximum.
                pbw = new ProgressBarWindow(Listbox_Base.ItemCount);
                pbw.Show();
            }));

                for (int i = 0; i < Listbox_Base.ItemCount; i++)
                {
                
                string? database = Listbox_Base.Items[i]?.ToString();

                // A null item is skipped without a progress update, so the count then finishes
                // below the maximum.
                if (database == null)
                    continue;

                string target = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), database + ".xml");
                string source = Path.Combine(_addressOfBases, database + ".xml");

                // File.Copy without overwrite throws when the target exists, which is why an
                // existing target is deleted first.
                if (!File.Exists(target))
                {
                    File.Copy(source, target);
                }
                else
                {
                    try
                    {
                        // Delete throws IOException when another process still has the shared file
                        // open.
                        File.Delete(target);
                    }
                    catch (IOException ex)
                    {
                        await Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            Sync_All_BTN.IsEnabled = true;
                            pbw?.Close();
                            await MessageBox.Show(ex.Message, "ERROR", MessageBox.MessageBoxButton.OK);
                        });
                        return;
                    }

                    File.Copy(source, target);
                }

                // The worker has already completed at the first await above, so progress goes to the
                // window through the dispatcher rather than through ReportProgress.
                int done = i + 1;
                // done is a fresh copy each iteration, so the queued lambda reports this file's
                // count even after i moves on.
                await Dispatcher.UIThread.InvokeAsync(() => pbw?.UpdateProgress(done));
            }

            // Show completion message on UI thread

            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                Sync_All_BTN.IsEnabled = true;
                await MessageBox.Show("The synchronization of all databases was successful.", "Information", MessageBox.MessageBoxButton.OK);
            });
        }
        /// <summary>
        /// Does the same folder sync synchronously on the UI thread and also copies
        /// Parameters.sqlite3. An IOException on a database file shows a message and returns. Files
        /// already replaced stay replaced, while the later databases and Parameters.sqlite3 are
        /// left untouched.
        /// </summary>
        private void Sync_All_BTN_Click(object sender, RoutedEventArgs e)
        {
            // Pooled Microsoft.Data.Sqlite connections keep database files open. Clearing the
            // pools releases those handles so the deletes below can succeed.
            SqliteConnection.ClearAllPools();
            for (int i = 0; i < Listbox_Base.Items.Count; i++)
            {
                var name = Listbox_Base.Items.ElementAt(i).ToString();
                if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), name + ".xml")))
                {
                    File.Copy(Path.Combine(_addressOfBases, name + ".xml"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), name + ".xml"));
                }
                else
                {
                    try
                    {
                        File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), name + ".xml"));
                    }
                    catch (IOException iox)
                    {
                        MessageBox.Show(iox.Message, "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }
                    File.Copy(Path.Combine(_addressOfBases, name + ".xml"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), name + ".xml"));
                }

            }

            // The parameters file follows the same delete-then-copy rule, but here a failing
            // delete is not caught.
            if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")))
                File.Copy(Path.Combine(_addressOfBases, "Parameters.sqlite3"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
            else
            {
                File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
                File.Copy(Path.Combine(_addressOfBases, "Parameters.sqlite3"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
            }
                // Not awaited; the message shows after all copies have finished.
                MessageBox.Show("The synchronization of all databases and parameters was successful.", "Information", MessageBox.MessageBoxButton.OK);
        }
        /// <summary>
        /// With search-everywhere unchecked, matches the text anywhere in Model within the current
        /// Table of the current Database, sorted by Model. For example, "AB" becomes "%AB%" and
        /// matches "XAB1". SQLite LIKE ignores ASCII case, so "ab" matches too. Typed % or _ act as
        /// wildcards, and empty text matches every model. IsChecked is nullable, so an
        /// indeterminate box takes the else branch.
        /// </summary>
        private void TextBox_Find_Device_TextChanged(object sender, TextChangedEventArgs e)
        {
            var searchString = TextBox_Find_Device.Text;
            if (SearchEverywhereCheckBox.IsChecked == false)
            {
                List<string> dataList = new List<string>();
                // Uses the Database and Table fields, not the list selections.
                string BaseName = Path.Combine(_addressOfBases, Database + ".xml");
                using (SqliteConnection conntemp = new SqliteConnection("Data Source=" + BaseName))
                {
                    conntemp.Open();

                    using (SqliteCommand fmdtemp = conntemp.CreateCommand())
                    {
                        // Only the table name is spliced into the SQL; the search text goes
                        // through the bound parameter.
                        fmdtemp.CommandText = "SELECT Model FROM \"" + Table + "\" WHERE Model LIKE @search ORDER BY Model";
                        fmdtemp.Parameters.AddWithValue("@search", $"%{searchString}%");

                        using (SqliteDataReader reader = fmdtemp.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                dataList.Add(reader.GetString(0));
                            }
                        }
                    }
                }
                Listbox_Devices.ItemsSource = dataList;
            }
            else
            {
                GetModelsFromAllDatabases(searchString);
            }


        }
        /// <summary>
        /// Despite the name, searches only the manufacturer file selected in Listbox_Base. It first
        /// finds matching models in Full_Table, then loads every model of each category table into
        /// a set. Each match becomes an Item tagged with the first category set that contains it,
        /// or with Full_Table when none does. Any failure leaves the list bound to the emptied
        /// models collection.
        /// </summary>
        private void GetModelsFromAllDatabases(string searchPattern)
        {

            // Both collections are cleared first, so with no manufacturer selected the method
            // returns with them empty and ItemsSource unchanged.
            models.Clear();
            _searchEverywhere.Clear();

            try
            {
                // 1. Читаем имя выбранного производителя
                var manufacturer = Listbox_Base.SelectedValue as string;
                if (manufacturer == null)
                    return;

                // 2. Путь к базе
                var dbPath = Path.Combine(_addressOfBases, manufacturer + ".xml");

                // 3. 1-й проход: ищем по Full_Table
                var fullMatches = new List<string>();
                using (var conn = new SqliteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = @"
                    SELECT Model 
                    FROM Full_Table 
                    WHERE upper(Model) LIKE @pattern
                    ORDER BY Model";
                        // upper() on the column and ToUpper on the pattern make the match
                        // case-blind. For example, "ab" becomes "%AB%" and matches "xAb-2".
                        // SQLite's upper only folds ASCII letters.
                        cmd.Parameters.AddWithValue("@pattern", "%" + searchPattern.ToUpper() + "%");
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                            fullMatches.Add(reader.GetString(0));
                    }
                }

                // 4. Собираем список таблиц-категорий
                var tableNames = new List<string>();
                using (var conn = new SqliteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Leaves out sqlite_sequence and the option, parameter, backup and full
                        // tables, so only device category tables remain, sorted by name.
                        cmd.CommandText = @"
                    SELECT name 
                    FROM sqlite_master 
                    WHERE type='table' 
                      AND name NOT IN (
                          'sqlite_sequence','Options','Options_Hard',
                          'Full_Table','Options_Backup','Parameters','OptionsHard_Backup'
                      )
                    ORDER BY name";
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                            tableNames.Add(reader.GetString(0));
                    }
                }

                // 5. Загружаем каждую категорию целиком
                var categoryModels = new Dictionary<string, HashSet<string>>();
                using (var conn = new SqliteConnection($"Data Source={dbPath}"))
                {
                    conn.Open();
                    foreach (var table in tableNames)
                    {
                        var set = new HashSet<string>();
                        using (var cmd = conn.CreateCommand())
                        {
                            // One connection serves every category. Each table's whole Model
                            // column is read once, so the per-match lookups below are set checks,
                            // not queries.
                            cmd.CommandText = $"SELECT Model FROM \"{table}\"";
                            using var reader = cmd.ExecuteReader();
                            while (reader.Read())
                                set.Add(reader.GetString(0));
                        }
                        categoryModels[table] = set;
                    }
                }

                // 6. Формируем верный список элементов для показа
                foreach (var m in fullMatches)
                {
                    // по умолчанию — всё-таки из Full_Table
                    var realTable = "Full_Table";
                    // ищем по категориям
                    foreach (var kv in categoryModels)
                    {
                        // The first set that holds the model wins, so a model present in two
                        // categories gets the table enumerated first.
                        if (kv.Value.Contains(m))
                        {
                            realTable = kv.Key;
                            break;
                        }
                    }

                    // The Item carries manufacturer, table and model, so a selected result says
                    // where the device lives.
                    _searchEverywhere.Add(new Item
                    {
                        Manufacturer = manufacturer,
                        Table = realTable,
                        Model = m
                    });
                    models.Add(m);
                }
                // updateListboxes stays false only while ItemsSource is being replaced, then
                // returns to true.
                updateListboxes = false;
                Listbox_Devices.ItemsSource = _searchEverywhere;
                updateListboxes = true;
            }
            catch
            {
                models.Clear();
                // Any SQLite or reader error shows an empty list instead of partial results.
                Listbox_Devices.ItemsSource = models;
            }
        }

        /// <summary>
        /// Builds a one-column DataTable named Model with one row per string in list order and
        /// wraps it in a DataView. An empty list gives a view with no rows.
        /// </summary>
        public System.Data.DataView CreateDataViewFromList(List<string> dataList)
        {
            // Create a new DataTable with one column
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Model", typeof(string));

            // Add data from the list to the DataTable
            foreach (var item in dataList)
            {
                dataTable.Rows.Add(item);
            }

            // Create a DataView from the DataTable
            System.Data.DataView dataView = new System.Data.DataView(dataTable);

            return dataView;
        }
        /// <summary>
        /// On OK, stores the chosen folder in the field and in saved settings and lists its .xml
        /// files in Listbox_Base without their extension. It also clears the table and device
        /// lists, puts the path in the title and enables the import, parameters and sync buttons.
        /// Cancel changes nothing.
        /// </summary>
        private async void Choose_Folder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (await dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _addressOfBases = dialog.SelectedPath;
                    ApplicationSettingsManager.Current.SetCurrentDatabasePath(dialog.SelectedPath);
                    ApplicationSettingsManager.Save();
                    var files = Directory.GetFiles(_addressOfBases, "*.xml");

                    Listbox_Base.Items.Clear();
                    Listbox_Tables.ItemsSource = null;
                    Listbox_Devices.ItemsSource = null;

                    // The version string and the path are joined directly, with no separator
                    // added.
                    MW.Title = ElmeDor.Additional.StaticProperties.Version + _addressOfBases;

                    foreach (var file in files)
                    {
                        Listbox_Base.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file));
                    }

                    Button_Base_Import.IsEnabled = true;
                    ParametersImportBTN.IsEnabled = true;
                    Sync_All_BTN.IsEnabled = true;
                    ParametersBTN.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Reads the device from Full_Table and opens the CreateDevice editor modally. After it
        /// closes, the normal mode reloads the table's device list and parameters. The
        /// search-everywhere mode instead rereads the device, sets Device to its Model and redraws
        /// the canvas from its inputs and outputs. Any exception ends in the message below.
        /// </summary>
        private async void EditDeviceBTN_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                string database = getBaseName();
                string Table = getTableName();
                string device = getDeviceName();
                var connectionString = string.Format("Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";");
                ElmeDor.Additional.Device dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connectionString);

                CreateDevice dev = new CreateDevice(Database, Table, _addressOfBases, dv);
                // Awaited, so the refresh below only runs after the editor closes.
                await dev.ShowDialog(this);
                if (SearchEverywhereCheckBox.IsChecked == false)
                {
                    FillDataComboTables(Database, Table, Listbox_Devices);
                    ParametersLoad();
                }
                else
                {
                   
                    // Read again so the canvas reflects what the editor saved, not the values from
                    // before the dialog.
                    dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connectionString);
                    Device = dv.Model;
                    // Both connector lists are built from the reread device's INs and OUTs strings
                    // before drawing.
                    List<Connector> listIns = BlockCalculations.GetConnectors(dv.INs, new List<string>());
                    List<Connector> listOuts = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());

                    CanvasClass.CanvasDraw(dv, listIns, listOuts, Block_Canvas, new List<string>());
                    ParametersLoad();
                }
            }
            catch (Exception)
            {
                // Covers failures in the lookup, the editor and the redraw alike.
                await MessageBox.Show("Something is wrong with device. You can not edit it.", "Information",
                            MessageBox.MessageBoxButton.OK);
                return;
            }

        }
        /// <summary>
        /// Replaces the update trigger for TableName on a connection the caller has already opened
        /// and still owns. DROP TRIGGER has no IF EXISTS, so the trigger must already exist or this
        /// throws. The drop and the create run without a transaction, so a failing create leaves
        /// the table with no update trigger.
        /// </summary>
        private void ChangeUpdateTrigger(string TableName, SqliteConnection conn)
        {
            using (SqliteCommand fmd = conn.CreateCommand())
            {
                string sqliteSQL = $"DROP TRIGGER Update_Full_Because_{TableName}";
                fmd.CommandText = sqliteSQL;
                fmd.CommandType = CommandType.Text;
                fmd.ExecuteNonQuery();
                string sqliteSQL2 = @"CREATE TRIGGER Update_Full_Because_" + TableName + @"
            AFTER UPDATE
            ON '" + TableName + @"'
        BEGIN
            UPDATE Full_Table
            SET Manufacturer = NEW.Manufacturer,
            Model = NEW.Model,
            Comment = NEW.Comment,
            Manuf = NEW.Manuf,
            Mod = NEW.Mod,
            Sysname = NEW.Sysname,
            INs = NEW.INs,
            OUTs = NEW.OUTs,
            Width = NEW.Width,
            Height = NEW.Height,
            Depth = NEW.Depth,
            Power = NEW.Power,
            Options = NEW.Options,
            Options_Hard = NEW.Options_Hard,
            Type = NEW.Type,
            User = NEW.User
             WHERE OLD.Model = Model AND OLD.User = User;
        END;";
                fmd.CommandText = sqliteSQL2;
                fmd.CommandType = CommandType.Text;
                fmd.ExecuteNonQuery();
            }
        }




        private async void Import_BTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The whole import is left to Merge.CreateAsync. Any exception it throws is shown
                // as a warning.
                Merge mg = await Merge.CreateAsync(this, _addressOfBases);

            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Warning", MessageBox.MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// Lets the user pick one .xml database and builds a MergeDatabases from its path, its file
        /// name and the local folder. It then rebuilds Listbox_Base from the folder's .xml files
        /// and selects the picked file's name. Cancel leaves the list unchanged.
        /// </summary>
        private async void Merge_BTN_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedFiles = new List<string>();

            using (var openFileDialog = new ElmeDor.OpenFileDialog())
            {
                // The pattern part is *xml without a dot, so it matches any name ending in xml.
                openFileDialog.Filter = "AVCAD Databases (*.xml)|*xml";

                if (await openFileDialog.ShowDialog(this, false))
                {
                    string fullPath = openFileDialog.SelectedPath;
                    string fileName = Path.GetFileNameWithoutExtension(fullPath);
                    MergeDatabases md = new MergeDatabases(fullPath, fileName, _addressOfBases);
                    Listbox_Base.Items.Clear();
                    var files = Directory.GetFiles(_addressOfBases, "*.xml");

                    foreach (var file in files)
                    {
                        Listbox_Base.Items.Add(System.IO.Path.GetFileNameWithoutExtension(file));
                    }
                    Listbox_Base.SelectedItem = fileName;
                }

            }
        }
        private void Textbox_Description_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void Textbox_Description_Scroll(object sender, Avalonia.Controls.Primitives.ScrollEventArgs e)
        {
        }
        /// <summary>
        /// Works on the shared copy of the current Database. It drops Options and Options_Hard and
        /// recreates them empty, so all their rows are discarded. Neither DROP has IF EXISTS, so a
        /// missing table throws and leaves the later steps undone.
        /// </summary>
        private void RecreateSharedOptionsTables()
        {
            //taking connection string
            using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), Database + ".xml") + ";"))
            {
                conn.Open();

                using (SqliteCommand fmd = conn.CreateCommand())
                {
                    fmd.CommandText = "DROP TABLE Options";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    fmd.CommandText = "create table IF NOT EXISTS" +
                    "[Options]" +
                    "([ID] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                    "[Manufacturer] STRING, " +
                    "[Model] STRING, " +
                    "[OptName] STRING, " +
                    "[Comment] STRING, " +
                    "[Counter_Options] STRING)";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    fmd.CommandText = "DROP TABLE Options_Hard";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                    // Unlike the device tables, every Options_Hard data column is STRING,
                    // including the dimensions and power.
                    fmd.CommandText = "create table IF NOT EXISTS" +
                    " [Options_Hard] " +
                    "([ID] INTEGER PRIMARY KEY AUTOINCREMENT, " +
                    "[Manufacturer] STRING, " +
                    "[Model] STRING, " +
                    "[Manuf] STRING, " +
                    "[Mod] STRING, " +
                    "[OptName] STRING, " +
                    "[INs] STRING, " +
                    "[OUTs] STRING," +
                    "[Comment] STRING, " +
                    "[Width] STRING, " +
                    "[Heigth] STRING," +
                    "[Depth] STRING, " +
                    "[Power] STRING, " +
                    "[Counter_Options] STRING)";
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();

                    conn.Close();
                }

            }
        }
    }
}
