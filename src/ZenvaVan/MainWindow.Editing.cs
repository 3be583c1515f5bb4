/*
 * Handles the editing actions of the main window on device databases, which are SQLite files named
 * "<base>.xml" under _addressOfBases. Most handlers read the current base, table and device from
 * Listbox_Base, Listbox_Tables and Listbox_Devices, or from the Database, Table and Device fields.
 * They build SQL text with the two escape helpers, run it through RunQuery, SoftDatabase or
 * SQLiteMethods, and then refill the lists. Per-table triggers keep the aggregate Full_Table in
 * step with each device table. Device parameter values live in a separate Parameters.sqlite3 file,
 * which can be pushed to a shared path. The file ends with Nextcloud and Dropbox download helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using ElmeDor;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using Microsoft.Data.Sqlite;
using Avalonia.Controls.Presenters;
using System.IO;
using System.Data;
using DocumentFormat.OpenXml.Wordprocessing;
using ZenvaVan;
using ElmeDor.UserControls;
using Dropbox.Api;



namespace ZenvaVan
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal; for
        /// example, O'Brien becomes O''Brien. A null value gives null, which string interpolation
        /// or string.Format turns into empty text.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
        /// <summary>
        /// Doubles every double quote so the value can sit inside a double-quoted SQL identifier,
        /// such as the trigger names built during a rename.
        /// </summary>
        private static string EscapeSqlName(string value)
        {
            return value?.Replace("\"", "\"\"");
        }
        /// <summary>
        /// Renames a device table by building a new table, copying the rows, dropping the old table
        /// and recreating the three Full_Table sync triggers under the new name. With nothing
        /// selected in Listbox_Tables it does nothing.
        /// </summary>
        private async void RenameTable_BTN_Click(object sender, RoutedEventArgs e)
        {
            if (Listbox_Tables.SelectedValue != null)
            {
                string tableName = Listbox_Tables.SelectedValue.ToString();

                try
                {
                    string BaseName = Listbox_Base.SelectedItem.ToString();
                    // The dialog opens with the current table name filled in; a false result means
                    // the user cancelled.
                    EnterTheName TableName = new EnterTheName("Enter the table name", tableName);
                    var result = await TableName.ShowDialog<bool>(this);

                    if (!result) { return; }
                    string TableName_S = TableName.ReturnValue();
                    // A count above zero means a table with the new name already exists in the
                    // database named by the Database field, so the rename stops before anything
                    // changes.
                    int count = CheckIfTableExists(Database, TableName_S);

                    if (count > 0)
                    {
                        await MessageBox.Show($"Table '{TableName_S}' is already in list of tables", "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }
                    else
                    {
                        count = 0;
                    }
                    // Creates the new table with the fixed device schema. The Options and
                    // Options_Hard columns default to No, Type to Square and User to Yes.
                    CreateTable(BaseName, TableName_S, "([ID] INTEGER PRIMARY KEY AUTOINCREMENT,[Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING DEFAULT Yes)");

                    // This connection opens the file named by the Database field, while
                    // CreateTable above was given BaseName from Listbox_Base. The copy only
                    // reaches the new table when these two names match.
                    using (var conn = new SqliteConnection($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};"))
                    {
                        conn.Open();

                        using (var fmd = conn.CreateCommand())
                        {
                            // Foreign key checks are turned off for the copy and the drop, and
                            // turned back on at the end.
                            fmd.CommandText = $"PRAGMA foreign_keys = 0;";
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();
                            // Copies every row, ID included, so the new table keeps the old row
                            // IDs. The triggers are created only after this copy, so the copied
                            // rows are not inserted into Full_Table a second time. SQLite accepts
                            // the single-quoted table names here as identifiers.
                            fmd.CommandText = string.Format(@"INSERT INTO '{0}' (
                          ID,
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
                      SELECT ID,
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
                        FROM '{1}';", EscapeSqlText(TableName_S), EscapeSqlText(tableName));
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();

                            // In SQLite, dropping the old table also drops the triggers attached
                            // to it. That is why the triggers are created again below for the new
                            // name.
                            fmd.CommandText = string.Format(@"DROP TABLE '{0}';", EscapeSqlText(tableName));
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();

                            //Create Triggers
                            fmd.CommandText = string.Format(@"CREATE TRIGGER ""Delete_From_Full_Because_{0}""
                                                            AFTER DELETE ON '{1}' BEGIN DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;", EscapeSqlName(TableName_S), EscapeSqlText(TableName_S));
                            // The delete trigger removes the Full_Table rows whose Model matches
                            // the deleted row and whose User is Yes. Rows in Full_Table with any
                            // other User value stay.
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();
                            fmd.CommandText = string.Format(@"CREATE TRIGGER ""Insert_to_Full_from_{0}"" AFTER INSERT ON '{1}' BEGIN INSERT INTO Full_Table 
                            (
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
                           );END;", EscapeSqlName(TableName_S), EscapeSqlText(TableName_S));
                            // The insert trigger copies every column except ID into Full_Table, so
                            // Full_Table gives each copied row its own ID.
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();
                            fmd.CommandText = string.Format(@"CREATE TRIGGER ""Update_Full_Because_{0}"" AFTER UPDATE ON '{1}'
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
     WHERE OLD.Model = Model;
END;", EscapeSqlName(TableName_S), EscapeSqlText(TableName_S));
                            // The update trigger rewrites every Full_Table row whose Model equals
                            // the old Model. This includes rows that came from other tables with
                            // the same model name.
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();

                            fmd.CommandText = $"PRAGMA foreign_keys = 1";
                            fmd.CommandType = CommandType.Text;
                            fmd.ExecuteNonQuery();
                            conn.Close();
                        }
                    }
                    // Refills the table list for the base selected in Listbox_Base so the new name
                    // appears.
                    FillDataComboBases(BaseName, Listbox_Tables);
                }
                catch (Exception)
                {
                    // Any failure, including a null selection in Listbox_Base or a SQL error,
                    // shows this one message. Statements that already ran before the failure are
                    // not undone here.
                    await MessageBox.Show($"There seems to be an issue with the table name. The operation has been stopped.", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
            }
        }
        /// <summary>
        /// Opens the parameter editor for the selected base and device. A null selection throws
        /// here because nothing catches it. ShowDialog is not awaited, so the handler returns at
        /// once.
        /// </summary>
        private void AddParameterToDeviceBTN_Click(object sender, RoutedEventArgs e)
        {
            string baseName = Listbox_Base.SelectedItem.ToString();
            string deviceInfo = Listbox_Devices.SelectedValue.ToString();
            ElmeDor.GUI.ParameterValues parameterCreator = new ElmeDor.GUI.ParameterValues(_addressOfBases, baseName, deviceInfo);
            parameterCreator.ShowDialog(this);
        }
        /// <summary>
        /// Sets Options_Hard to Yes for the row whose Model matches the selected device. As a side
        /// effect it also stores the current selections in the Database, Table and Device fields,
        /// which other handlers read later. In tables that carry the update trigger, the change
        /// also reaches Full_Table.
        /// </summary>
        private void Rbtn_HO_yes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Database = Listbox_Base.SelectedItem.ToString();
                Table = Listbox_Tables.SelectedValue.ToString();
                Device = Listbox_Devices.SelectedValue.ToString();
                var connection = $"{string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};")}";
                var command = "UPDATE '" + EscapeSqlText(Table) + "' SET Options_Hard = 'Yes' WHERE Model = " + "'" + EscapeSqlText(Device) + "'" + ";";
                RunQuery(connection, command);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Same as the Yes handler, but writes No to Options_Hard.
        /// </summary>
        private void Rbtn_HO_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Database = Listbox_Base.SelectedItem.ToString();
                Table = Listbox_Tables.SelectedValue.ToString();
                Device = Listbox_Devices.SelectedValue.ToString();
                var connection = string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};");
                var command = string.Format("UPDATE '" + EscapeSqlText(Table) + "' SET Options_Hard = 'No' WHERE Model = " + "'" + EscapeSqlText(Device) + "'" + ";");
                RunQuery(connection, command);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Sets the Options column to Yes for the selected device. The way it fills the fields,
        /// swallows errors and triggers updates matches the Options_Hard handlers.
        /// </summary>
        private void Rbtn_SO_yes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Database = Listbox_Base.SelectedItem.ToString();
                Table = Listbox_Tables.SelectedValue.ToString();
                Device = Listbox_Devices.SelectedValue.ToString();
                var connection = $"{string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};")}";
                var command = "UPDATE '" + EscapeSqlText(Table) + "' SET Options = 'Yes' WHERE Model = " + "'" + EscapeSqlText(Device) + "'" + ";";
                RunQuery(connection, command);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Writes No to the Options column for the selected device.
        /// </summary>
        private void Rbtn_SO_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Database = Listbox_Base.SelectedItem.ToString();
                Table = Listbox_Tables.SelectedValue.ToString();
                Device = Listbox_Devices.SelectedValue.ToString();
                var connection = string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};");
                var command = string.Format("UPDATE '" + EscapeSqlText(Table) + "' SET Options = 'No' WHERE Model = " + "'" + EscapeSqlText(Device) + "'" + ";");
                RunQuery(connection, command);
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Opens a new connection for each call, runs one statement that returns no rows, and
        /// closes the connection. Exceptions pass up to the caller.
        /// </summary>
        public static void RunQuery(string connection, string command)
        {
            using (var conn = new SqliteConnection(connection))
            {
                conn.Open();
                using (var fmd = conn.CreateCommand())
                {
                    fmd.CommandText = command;
                    fmd.CommandType = CommandType.Text;
                    fmd.ExecuteNonQuery();
                }

                conn.Close();
            }
        }
        /// <summary>
        /// Makes sure the local parameters database and its Parameters table exist, then opens the
        /// parameter list editor. File.Create leaves a zero-length file, which SQLite opens as an
        /// empty database. The using block closes the handle before SQLite touches the file.
        /// </summary>
        private void ParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(System.IO.Path.Combine(_addressOfBases, "Parameters.sqlite3")))
            {
                using (File.Create(System.IO.Path.Combine(_addressOfBases, "Parameters.sqlite3"))) { }
            }
            // CREATE TABLE IF NOT EXISTS leaves an existing Parameters table and its rows as they
            // are, so running this again is harmless.
            SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
            ElmeDor.GUI.ParametersList param = new ElmeDor.GUI.ParametersList(_addressOfBases, "Parameters.sqlite3");
            param.ShowDialog(this);
        }
        /// <summary>
        /// Pushes the local parameters file to the shared path, replacing any copy there. Failures,
        /// such as a missing local file, are shown to the user.
        /// </summary>
        private void ParametersImportBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!File.Exists(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3")))
                {
                    File.Copy(Path.Combine(_addressOfBases, "Parameters.sqlite3"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
                    // MessageBox.Show is not awaited here, so the handler returns while the
                    // message is still open.
                    MessageBox.Show("The parameter synchronization has been successfully completed", "Information", MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    // File.Copy without the overwrite flag throws when the target exists, so the
                    // shared copy is deleted first.
                    File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
                    File.Copy(Path.Combine(_addressOfBases, "Parameters.sqlite3"), Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Parameters.sqlite3"));
                    MessageBox.Show("The parameter synchronization has been successfully completed", "Information", MessageBox.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during synchronization: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Copies the selected device under a new model name, and may copy its hard and soft
        /// options as well. The new device is then finished in the CreateDevice dialog.
        /// </summary>
        private async void CreateSimilarDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string database = getBaseName();
                // This local Table hides the Table field for the rest of the method. CreateDevice
                // and the refill below therefore get the table from getTableName.
                string Table = getTableName();
                string device = getDeviceName();




                // The name dialog opens with the current device name and the suffix text Copy; a
                // false result ends the handler.
                EnterTheName model = new EnterTheName("Enter the similar model name", device, "Copy");
                bool mod = await model.ShowDialog<bool>(this);
                if (mod)
                {
                    // The connection uses the Database field and not the local database value.
                    var connection = $"{string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};")}";

                    ElmeDor.Additional.Device dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connection);


                    // Options are looked up by the manufacturer and model of the original device.
                    // This has to happen before dv.Model is replaced below, or the lookups would
                    // match the new model name.
                    var hardCommand = string.Format("select * from Options_Hard WHERE Manufacturer='{0}' and Model='{1}'", EscapeSqlText(dv.Manufacturer), EscapeSqlText(dv.Model.ToString()));
                    List<ElmeDor.Additional.HardOption> hardOptions = ElmeDor.SQLite.SQLiteMethods.GetHardOptions(connection, hardCommand);

                    var softCommand = string.Format("select * from Options WHERE Manufacturer='{0}' and Model='{1}'", EscapeSqlText(dv.Manufacturer), EscapeSqlText(dv.Model.ToString()));
                    List<ElmeDor.Classes.SoftOption> softOptions = ElmeDor.SQLite.SQLiteMethods.GetSoftOptions(connection, softCommand);
                    dv.Model = model.ReturnValue();

                    CreateDevice dev;
                    // The user is asked about copying options only when the original has at least
                    // one hard or soft option. Otherwise, and on No, null lists go to
                    // CreateDevice.
                    if (hardOptions.Count() != 0 || softOptions.Count() != 0)
                    {
                        var result = await MessageBox.Show("Would you like to copy the options of the original device to the new one?", "Information", MessageBox.MessageBoxButton.YesNo);
                        if (result == MessageBox.MessageBoxResult.Yes)
                        {
                            dev = new CreateDevice(Database, Table, _addressOfBases, dv, hardOptions, softOptions);
                        }
                        else
                        {
                            dev = new CreateDevice(Database, Table, _addressOfBases, dv, null, null);
                        }
                    }
                    else
                    {
                        dev = new CreateDevice(Database, Table, _addressOfBases, dv, null, null);
                    }
                    


                    // The dialog is awaited so the device list is refilled only after the new
                    // device has been saved or the dialog dismissed.
                    await dev.ShowDialog(this);


                    FillDataComboTables(Database, Table, Listbox_Devices);


                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Moves the selected device to another table in the same base. The user picks the target
        /// from a list of device tables.
        /// </summary>
        private async void MoveDeviceToAnotherTable_Click(object sender, RoutedEventArgs e)
        {
            string device = getDeviceName();
            string database = Listbox_Base.SelectedItem.ToString();
            // Lists the user tables by name in alphabetical order. It leaves out sqlite_sequence,
            // Full_Table, both options tables, their backup tables and Parameters, so only device
            // tables can be chosen.
            string command = "SELECT name  FROM sqlite_master WHERE type='table' AND name IS NOT 'sqlite_sequence' AND name IS NOT 'Options' AND name IS NOT 'Options_Hard' AND name IS NOT 'Full_Table' AND name IS NOT 'Options_Backup' AND name IS NOT 'Parameters' AND name IS NOT 'OptionsHard_Backup' ORDER BY name";
            string whatToParse = "name";
            List<string> _tables = ElmeDor.SQLite.SQLiteMethods.ReturnList(_addressOfBases, database, command, whatToParse);


            ElmeDor.GUI.AllTables alt = new ElmeDor.GUI.AllTables(_tables);
            var result = await alt.ShowDialog<bool>(this);
            if (result)
            {
                var selectedTable = alt.GetSelectedTable();
                string table = getTableName();
                // Picking the table the device is already in does nothing.
                if (selectedTable!= table)
                {
                    var connection = $"{string.Format($"Data Source={Path.Combine(_addressOfBases, Database + ".xml")};")}";
                    // The device data is read from Full_Table before the row is removed. In tables
                    // that carry the delete trigger, removing the row also deletes the matching
                    // Full_Table entry when User is Yes.
                    ElmeDor.Additional.Device dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connection);

                    ElmeDor.SQLite.SQLiteMethods.RemoveDeviceFromTable(_addressOfBases, database, table, device);
                    // The insert into the target table fires that table's insert trigger, if it
                    // has one, which writes the device back into Full_Table.
                    ElmeDor.SQLite.SQLiteMethods.InsertDeviceToTable(_addressOfBases, database, selectedTable, dv);
                    // The refill uses the Database and Table fields, which were set by earlier
                    // handlers.
                    FillDataComboTables(Database, Table, Listbox_Devices);
                }


                
            }
        }
        private void Rbtn_HO_yes_Checked(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// After confirmation it opens the user selection window and then closes this one. The new
        /// window is shown before the close.
        /// </summary>
        private async void ChangeModeBTN_Click(object sender, RoutedEventArgs e)
        {
            var questionResult = await MessageBox.Show("Do you want to change the mode of the AVCAD Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);
            if (questionResult == MessageBox.MessageBoxResult.Yes)
            {
                ElmeDor.GUI.SelectUser sa = new ElmeDor.GUI.SelectUser();
                sa.Show();
                this.Close();                
            }

        }
        /// <summary>
        /// Saves the value typed for each parameter shown on MainCanvas into the Devices table of
        /// Parameters.sqlite3. Each value is keyed by the Database field as manufacturer, the
        /// Device field as model, and the parameter ID.
        /// </summary>
        private void SaveParametersBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int c = 0; c < MainCanvas.Children.Count; c++)
                {
                    // Every child of MainCanvas must be a ParameterValueSmall. Any other child
                    // throws InvalidCastException, and the catch below reports it.
                    ParameterValueSmall canvas = (ParameterValueSmall)MainCanvas.Children[c];
                    string parameter = canvas.ParameterTextBlock.Text;
                    string value = canvas.ValueTextBox.Text;
                    // The file check runs on every pass. If the file is missing on the first pass,
                    // the method returns before any write. With an empty canvas, no query runs at
                    // all and the saved message still appears.
                    if (!File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")))
                    {
                        MessageBox.Show($"There is no parameters database", "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }
                    // Resolves the parameter name to its ID in Parameters. This ID is placed
                    // unquoted into the next query's WHERE clause.
                    string parameterIDSoft = SoftDatabase.ReturnValue($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", string.Format("SELECT ID FROM Parameters WHERE parameter='{0}'", EscapeSqlText(parameter)));
                    string id = SoftDatabase.ReturnValue($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT ID FROM Devices WHERE manufacturer='{EscapeSqlText(Database)}' and model='{EscapeSqlText(Device)}' and parameter={parameterIDSoft}");
                    // An empty result means the device has no row for this parameter yet. In that
                    // case REPLACE inserts a new row and the database assigns the id.
                    if (id == "")
                    {
                        //Add parameter
                        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", string.Format("REPLACE INTO Devices(manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}' )", EscapeSqlText(Database), EscapeSqlText(Device), EscapeSqlText(value), EscapeSqlText(parameterIDSoft)));
                    }
                    else
                    {
                        //Replace parameter
                        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", string.Format("REPLACE INTO Devices(id, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}')", EscapeSqlText(id), EscapeSqlText(Database), EscapeSqlText(Device), EscapeSqlText(value), EscapeSqlText(parameterIDSoft)));                        
                    }
                }
                // Reached only when every canvas child was saved.
                MessageBox.Show("Parameters saved", "Information", MessageBox.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Something went wrong! \n{ex.Message}", "Information", MessageBox.MessageBoxButton.OK);
            }
        }
        private void ExportBTN_Click(object sender, RoutedEventArgs e)
        {
            // The export, including any file choice, happens entirely inside ExportParameters,
            // with this window passed in as owner.
            ElmeDor.Additional.ParametersMethod.ExportParameters(_addressOfBases, this);
        }
        private async void ImportBTN_Click(object sender, RoutedEventArgs e)
        {
            // The import runs only after the user confirms. The replacing itself is done by
            // ImportExcelWithParameters.
            var result = await MessageBox.Show("Would you like to replace the parameters table with the content from Excel?\nPlease make a backup first.", "Information", MessageBox.MessageBoxButton.YesNo);
            if (result == MessageBox.MessageBoxResult.Yes)
            {
                ElmeDor.Additional.ParametersExcel.ImportExcelWithParameters(_addressOfBases, this);
            }
        }
        /// <summary>
        /// Downloads the initial databases through the Nextcloud dialog for the "/Initial" path,
        /// then rebuilds the base list from the .xml files found in _addressOfBases.
        /// </summary>
        private async void InitialDatabases_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ElmeDor.API.NextcloudLog yan = new ElmeDor.API.NextcloudLog(_addressOfBases, "/Initial");
                // The dialog is awaited so the folder is scanned only after the download dialog
                // closes.
                await yan.ShowDialog(this);
                string[] files = Directory.GetFiles(_addressOfBases, "*.xml");
                // The table and device lists are cleared because their old contents may belong to
                // a base that was replaced.
                Listbox_Base.Items.Clear();
                Listbox_Tables.ItemsSource = null;
                Listbox_Devices.ItemsSource = null;
                foreach (var file in files)
                {
                    // Each base is listed by its file name without the extension; for example,
                    // Audio.xml appears as Audio.
                    Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Creates a Dropbox client, requests the account that belongs to its access token, and
        /// disposes the client when the request finishes.
        /// </summary>
        static async Task Run()
        {
            using (var dbx = new DropboxClient("YOUR_DROPBOX_ACCESS_TOKEN"))
            {
                var full = await dbx.Users.GetCurrentAccountAsync();
            }
        }
        /// <summary>
        /// Lists every entry under "/Paid" and writes the text content of each file entry to the
        /// console.
        /// </summary>
        private async Task ListRootFolder()
        {
            // Create a Dropbox client using an ACCESS TOKEN
            using (var dbx = new DropboxClient("YOUR_DROPBOX_ACCESS_TOKEN"))
            {

                var list = await dbx.Files.ListFolderAsync(path: "/Paid");
                var files = list.Entries.ToList();
                // Dropbox returns a folder listing in pages. While HasMore is true, the cursor
                // fetches the next page and its entries are added to the list.
                while (list.HasMore)
                {
                    list = await dbx.Files.ListFolderContinueAsync(list.Cursor);
                    files.AddRange(list.Entries);
                }

                foreach (var item in files)
                {
                    // Folder entries are skipped; only file entries are downloaded, each by its
                    // name joined to "/Paid/".
                    if (item.IsFile)
                    {
                        using (var response = await dbx.Files.DownloadAsync("/Paid/" + item.Name))
                        {
                            // Each download is read fully as a string, and the response is
                            // disposed after it is written.
                            Console.WriteLine(await response.GetContentAsStringAsync());
                        }      
                    }
                        
                }
            }
        }
    }
}
