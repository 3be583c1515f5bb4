/*
 * Shows the kits stored in a SQLite file named Parameters.sqlite3 and lets the user add, clone,
 * delete, search and open them. The constructor first settles the database folder, either from
 * settings or from a folder picker, then makes sure the file and its Kits table exist and binds a
 * KitsVM to the grid. The click handlers build their connection strings from that folder and work
 * on the Kits, KitsDevices and KitsAdditional tables. After each change they refresh the view
 * model, passing the current search text when there is one. Cloning copies the source kit's device
 * and additional rows to the new kit's id. Deleting removes those child rows before the kit row,
 * and the import button copies the local file over the one in the shared folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using ElmeDor.Classes;
using ElmeDor.Kits.VM;

namespace ElmeDor.Kits.GUI
{
    public partial class Kits : Window
    {
        /// <summary>
        /// One file name used for both the local database folder and the shared folder, so the
        /// import step can overwrite one copy with the other.
        /// </summary>
        private const string ParametersFileName = "Parameters.sqlite3";

        /// <summary>
        /// Bound to the grid; it is assigned only when the constructor runs to its end, so the
        /// handlers that refresh it depend on a completed setup.
        /// </summary>
        private KitsVM _kvm;
        /// <summary>
        /// The resolved database folder; every connection string and the import source path are
        /// built from it.
        /// </summary>
        private string _addressOfBases = "";

        public Kits()
        {
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            string databasePath;
            // The stored path is compared with this exact string and replaced by the default folder,
            // which is created first when it does not exist yet.
            if (ApplicationSettingsManager.Current.GetCurrentDatabasePath() == "C:\\\\")
            {
                string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GALRIRIO", "Databases");
                if (!Directory.Exists(defaultPath))
                {
                    Directory.CreateDirectory(defaultPath);
                }
                // Saving at once means the next opening finds the default folder stored and skips
                // this branch.
                ApplicationSettingsManager.Current.SetCurrentDatabasePath(defaultPath);
                ApplicationSettingsManager.Save();
            }

            // Read back from settings so that both the replaced path and an untouched path
            // continue through the same check below.
            databasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            // Covers an empty setting and a folder that has been removed or renamed since it was
            // saved.
            if (databasePath == "" || !Directory.Exists(databasePath))
            {
                // A folder must be chosen here; cancelling closes the window and ends construction
                // early, before the theme colours, the database file and the view model are set up.
                using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                {
                    // Only an OK result keeps the window open; any other result takes the close
                    // path.
                    if (folderDialog.ShowDialog(this).WaitOnDispatcher() == DialogResult.OK)
                    {
                        // Stored and saved so the chosen folder is used again the next time the
                        // window opens.
                        ApplicationSettingsManager.Current.SetCurrentDatabasePath(folderDialog.SelectedPath);
                        ApplicationSettingsManager.Save();
                        databasePath = folderDialog.SelectedPath;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
            }
            _addressOfBases = databasePath;

            // Only the exact value "Light" swaps the brushes; any other theme keeps the colours
            // from the XAML.
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
            {
                // One colour serves as the grid background and as the buttons' backgrounds and
                // borders, so the buttons blend into the grid.
                MainGrid.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                AddKitBtn.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                ParametersImportBTN.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                ChangeModeBtn.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                AddKitBtn.BorderBrush = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                ParametersImportBTN.BorderBrush = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                ChangeModeBtn.BorderBrush = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
            }

            try
            {
                // An empty file is created first, and the using block disposes the returned stream
                // at once so the file is not held open when the query runs.
                if (!File.Exists(Path.Combine(_addressOfBases, ParametersFileName)))
                {
                    using (File.Create(Path.Combine(_addressOfBases, ParametersFileName)))
                    {
                    }
                }
                // IF NOT EXISTS makes this safe to repeat on every opening, so an existing table
                // and its rows are left as they are.
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(_addressOfBases, ParametersFileName) + ";", "CREATE TABLE IF NOT EXISTS Kits ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_title VARCHAR(250), kit_version VARCHAR(250))");
                // Created only after the Kits table exists.
                _kvm = new KitsVM();
                KitsDataGrid.DataContext = _kvm;
            }
            catch (Exception ex)
            {
                // A failure in file or table setup is shown to the user and closes the window.
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
                Close();
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// O'Brien becomes O''Brien. Convert.ToString turns a null object into an empty string.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        /// <summary>
        /// The list is refreshed after the dialog closes whatever its outcome, and the search text
        /// is not applied here.
        /// </summary>
        private async void AddKitBTN_Click(object sender, RoutedEventArgs e)
        {
            CreateKit createKit = new CreateKit();
            await createKit.ShowDialog(this);
            _kvm.KitsVMUpdate();
        }

        private async void ChangeModeBTN_Click(object sender, RoutedEventArgs e)
        {
            // Yes opens the user selection window and closes this one; No leaves everything as it
            // is.
            MessageBox.MessageBoxResult questionResult = await MessageBox.Show("Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);
            if (questionResult == MessageBox.MessageBoxResult.Yes)
            {
                ElmeDor.GUI.SelectUser selectUser = new ElmeDor.GUI.SelectUser();
                selectUser.Show();
                Close();
            }
        }

        /// <summary>
        /// Runs on every text change; an empty box reloads all kits, and any other text is passed
        /// to the view model as a filter.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchTextBox.Text == "")
            {
                _kvm.KitsVMUpdate();
            }
            else
            {
                _kvm.KitsVMUpdate(SearchTextBox.Text);
            }
        }

        private async void EditKitClick(object sender, RoutedEventArgs e)
        {
            // With no row selected, the as cast yields null, and that value is handed to KitItems
            // unchanged.
            Kit kit = KitsDataGrid.SelectedItem as Kit;
            KitItems kitItems = new KitItems(kit);
            await kitItems.ShowDialog(this);
        }

        private async void CloneKitClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Kit kit = KitsDataGrid.SelectedItem as Kit;
                if (kit == null)
                {
                    return;
                }

                CreateKit createKit = new CreateKit(kit);
                // Only a true result continues; false, or null from a dialog closed without a
                // result, copies nothing.
                bool? result = await createKit.ShowDialog<bool?>(this);
                if (result == true)
                {
                    string kitTitle = createKit.ReturnKitTitle();
                    string kitVersion = createKit.ReturnKitVersion();
                    string connection = "Data Source=" + Path.Combine(_addressOfBases, ParametersFileName);

                    // Ensuring the child tables exist keeps the SELECTs below from failing on a
                    // file where they were never created.
                    SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS KitsDevices ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250))");
                    SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS KitsAdditional ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), description VARCHAR(250), quantity VARCHAR(250))");

                    // The new kit's id is found by its title and version, each compared on its own,
                    // since CreateKit allows no second kit with both the same.
                    string id = SoftDatabase.ReturnValue(connection, string.Format("SELECT id FROM Kits WHERE kit_title = '{0}' AND kit_version = '{1}'", EscapeSql(kitTitle), EscapeSql(kitVersion)));
                    // Child rows are read by the source kit's ID; the new kit's id is used only
                    // for the inserts that follow.
                    List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices(connection, string.Format("SELECT * FROM KitsDevices WHERE kit_id='{0}'", EscapeSql(kit.ID)));
                    List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional(connection, string.Format("SELECT * FROM KitsAdditional WHERE kit_id='{0}'", EscapeSql(kit.ID)));

                    // Each row is inserted again under the new kit's id, so the new rows get fresh
                    // autoincrement ids and the source rows stay unchanged.
                    foreach (KitDevice kitDevice in kitsDevices)
                    {
                        SoftDatabase.RunQuery(connection, string.Format("INSERT INTO KitsDevices(manufacturer, model, quantity, kit_id) VALUES('{0}', '{1}', '{2}', '{3}');",
                            EscapeSql(kitDevice.Manufacturer), EscapeSql(kitDevice.Model), EscapeSql(kitDevice.Quantity), EscapeSql(id)));
                    }
                    foreach (KitAdditional kitAdditional in kitsAdditional)
                    {
                        SoftDatabase.RunQuery(connection, string.Format("INSERT INTO KitsAdditional(description, quantity, kit_id) VALUES('{0}', '{1}', '{2}');",
                            EscapeSql(kitAdditional.Description), EscapeSql(kitAdditional.Quantity), EscapeSql(id)));
                    }

                    // Refreshes with the current filter still applied; here text made only of
                    // whitespace counts as no filter.
                    if (string.IsNullOrWhiteSpace(SearchTextBox.Text))
                    {
                        _kvm.KitsVMUpdate();
                    }
                    else
                    {
                        _kvm.KitsVMUpdate(SearchTextBox.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while cloning is shown in a message instead of escaping from the
                // async void handler.
                await MessageBox.Show(ex.Message, "Error", MessageBox.MessageBoxButton.OK);
            }
        }

        private async void DeleteKitClick(object sender, RoutedEventArgs e)
        {
            Kit kit = KitsDataGrid.SelectedItem as Kit;
            try
            {
                MessageBox.MessageBoxResult result = await MessageBox.Show(string.Format("Do you want to delete this kit {0} {1}?", kit.KitTitle, kit.KitVersion), "Information", MessageBox.MessageBoxButton.YesNo);
                if (result == MessageBox.MessageBoxResult.Yes)
                {
                    string connection = "Data Source=" + Path.Combine(_addressOfBases, ParametersFileName) + ";";

                    // Same table setup as in cloning, so that a kit without child tables can still
                    // be deleted.
                    SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS KitsDevices ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250))");
                    SoftDatabase.RunQuery(connection, "CREATE TABLE IF NOT EXISTS KitsAdditional ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), description VARCHAR(250), quantity VARCHAR(250))");

                    // Child rows are looked up by kit ID and then deleted one at a time by their
                    // own ids.
                    List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices(connection, string.Format("SELECT * FROM KitsDevices WHERE kit_id='{0}'", EscapeSql(kit.ID)));
                    List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional(connection, string.Format("SELECT * FROM KitsAdditional WHERE kit_id='{0}'", EscapeSql(kit.ID)));

                    foreach (KitDevice kitDevice in kitsDevices)
                    {
                        SoftDatabase.RunQuery(connection, string.Format("DELETE FROM KitsDevices WHERE id='{0}'", EscapeSql(kitDevice.ID)));
                    }
                    foreach (KitAdditional kitAdditional in kitsAdditional)
                    {
                        SoftDatabase.RunQuery(connection, string.Format("DELETE FROM KitsAdditional WHERE id='{0}'", EscapeSql(kitAdditional.ID)));
                    }
                    // The kit row is removed last, after all of its device and additional rows.
                    SoftDatabase.RunQuery(connection, string.Format("DELETE FROM Kits WHERE id='{0}'", EscapeSql(kit.ID)));

                    // Unlike the clone handler, only an exactly empty string counts as no filter
                    // here.
                    if (SearchTextBox.Text == "")
                    {
                        _kvm.KitsVMUpdate();
                    }
                    else
                    {
                        _kvm.KitsVMUpdate(SearchTextBox.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        private void ParametersImportBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The shared folder comes from settings; the local file always overwrites the
                // shared copy.
                string sharedFile = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), ParametersFileName);
                string localFile = Path.Combine(_addressOfBases, ParametersFileName);

                // File.Copy without overwrite throws when the target exists, so in the else branch
                // an existing shared file is deleted before the copy.
                if (!File.Exists(sharedFile))
                {
                    File.Copy(localFile, sharedFile);
                    MessageBox.Show("The parameter synchronization has been completed successfully", "Information", MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    File.Delete(sharedFile);
                    File.Copy(localFile, sharedFile);
                    MessageBox.Show("The parameter synchronization has been completed successfully", "Information", MessageBox.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // Any file error, such as a missing local file or an unreachable shared folder, is
                // reported with its message.
                MessageBox.Show("Error during synchronization: " + ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Opens the same KitItems dialog as the edit command, but any exception from building or
        /// showing it is caught and reported as a message.
        /// </summary>
        private async void KitsDataGrid_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Kit kit = KitsDataGrid.SelectedItem as Kit;
                KitItems kitItems = new KitItems(kit);
                await kitItems.ShowDialog(this);
            }
            catch (Exception)
            {
                await MessageBox.Show("Something is wrong with device. You can not edit it.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }
        }
    }
}
