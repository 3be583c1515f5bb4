/*
 * Handles main-window actions on the folder of SQLite database files with the .xml extension:
 * downloading premium databases from a configured cloud server and merging them in, checking the
 * license first, filtering the manufacturer and table lists, backing up the folder, opening the
 * log folder and editing a device on double-click. A premium download goes through a selection
 * dialog, then a download dialog that fills a fresh temp folder, then a merge dialog that combines
 * the temp files with the files in _addressOfBases. After that the base list is rebuilt from disk
 * and the table and device lists are cleared. The handlers share _addressOfBases, Database and
 * Table with the rest of the partial class.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Avalonia.Input;
using ElmeDor.API;
using ElmeDor.SQLite;
using ElmeDor.Additional;
using ElmeDor.GUI;
using ElmeDor.Classes;
using Avalonia.VisualTree;
using System.Diagnostics;
using System.ComponentModel;
using GroupBox.Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using ElmeDor;

namespace ZenvaVan
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Millimetres-to-inches factor, about 1/25.4; for example 10 mm * 0.03937 ≈ 0.3937 in.
        /// </summary>
        private static double mmToInchValue = 0.039370078740157;

        /// <summary>
        /// The license check runs first, then the code branches on PremiumServer, which must be
        /// exactly "YANDEX", "DROPBOX" or "NEXTCLOUD"; any other value does nothing. The three
        /// branches run the same steps and differ only in their selection and download dialog
        /// types. Any exception in the whole flow is appended to the log file instead of being
        /// shown to the user.
        /// </summary>
        private async void PremiumDatabases_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Console.WriteLine("Before License");
                bool pay = CanUseTheSoftware();

                // A false result comes only from the canWork path of CanUseTheSoftware, which has
                // already shown its message.
                if (!pay) return;
                if (ApplicationSettingsManager.Current.PremiumServer == "YANDEX")
                {
                    // GET ALL DATABASES TO DOWNLOAD
                    SelectDatabaseToDownload FilesGUI = new SelectDatabaseToDownload();
                    bool filesRes = await FilesGUI.ShowDialog<bool>(this);
                    // Cancelling the selection dialog skips everything, so no temp folder is
                    // created.
                    if (filesRes)
                    {
                        List<string> NeededFiles = FilesGUI.ReturnSelectedDatabases();
                        string TempFolder = Path.GetTempFileName();

                        List<CopiedDevice> copiedDevices = new List<CopiedDevice>();

                        // GetTempFileName creates an empty file with a unique name; deleting it
                        // and creating a directory at the same path gives a new, empty temp
                        // folder.
                        File.Delete(TempFolder);
                        Directory.CreateDirectory(TempFolder);

                        ElmeDor.API.YandexLogPaid YAN = new ElmeDor.API.YandexLogPaid(TempFolder, "/Paid", NeededFiles);
                        // The download dialog writes into TempFolder, and whatever files it leaves
                        // there become the merge input.
                        await YAN.ShowDialog(this);

                        // The local .xml list is taken after the download and handed to the merge
                        // as the set of existing databases.
                        string[] files = Directory.GetFiles(_addressOfBases, "*.xml");

                        List<string> tempFiles = Directory.GetFiles(TempFolder).ToList();

                        List<string> filesWithoutExtension = files.ToList().Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

                        List<string> filesWithoutExtensionUpper = filesWithoutExtension.Select(x => x.ToUpper()).ToList();
                        List<string> differentCases = new List<string>();
                        // The merge receives the downloaded files, their folder, the existing
                        // local files and the target folder; the copied-device report appears only
                        // when the merge dialog returns true.
                        ElmeDor.API.MergeDatabaseLog MDL = new MergeDatabaseLog(tempFiles, TempFolder, files, _addressOfBases);
                        bool result = await MDL.ShowDialog<bool>(this);
                        if (result)
                        {
                            List<CopiedDevice> ls = MDL.ReturnCopiedDevices();
                            ElmeDor.GUI.CopiedDevices CD = new ElmeDor.GUI.CopiedDevices(ls);
                            await CD.ShowDialog(this);
                        }
                        // The list is rebuilt whether or not the merge reported success, so it
                        // matches what is on disk now. The table and device lists are cleared
                        // because they belonged to the previous selection.
                        Listbox_Base.Items.Clear();
                        Listbox_Tables.ItemsSource = null;
                        Listbox_Devices.ItemsSource = null;
                        files = Directory.GetFiles(_addressOfBases, "*.xml");
                        foreach (string file in files)
                        {
                            Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                        }
                        try
                        {
                            // The temp folder is deleted recursively, and any failure is ignored,
                            // so the refreshed list stands either way.
                            Directory.Delete(TempFolder, true);
                        }
                        catch (Exception ex)
                        {

                        }

                    }
                }
                else if (ApplicationSettingsManager.Current.PremiumServer == "DROPBOX")
                {
                    // GET ALL DATABASES TO DOWNLOAD
                    SelectDatabaseToDownloadDropbox FilesGUI = new SelectDatabaseToDownloadDropbox();
                    bool filesRes = await FilesGUI.ShowDialog<bool>(this);
                    if (filesRes)
                    {
                        List<string> NeededFiles = FilesGUI.ReturnSelectedDatabases();
                        string TempFolder = Path.GetTempFileName();

                        List<CopiedDevice> copiedDevices = new List<CopiedDevice>();

                        File.Delete(TempFolder);
                        Directory.CreateDirectory(TempFolder);

                        // Same sequence as the YANDEX branch, with the Dropbox download dialog.
                        ElmeDor.API.DropboxLogPaid YAN = new ElmeDor.API.DropboxLogPaid(TempFolder, "/Paid", NeededFiles);
                        await YAN.ShowDialog(this);

                        string[] files = Directory.GetFiles(_addressOfBases, "*.xml");

                        List<string> tempFiles = Directory.GetFiles(TempFolder).ToList();

                        List<string> filesWithoutExtension = files.ToList().Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

                        List<string> filesWithoutExtensionUpper = filesWithoutExtension.Select(x => x.ToUpper()).ToList();
                        List<string> differentCases = new List<string>();
                        ElmeDor.API.MergeDatabaseLog MDL = new MergeDatabaseLog(tempFiles, TempFolder, files, _addressOfBases);
                        bool result = await MDL.ShowDialog<bool>(this);
                        if (result)
                        {
                            List<CopiedDevice> ls = MDL.ReturnCopiedDevices();
                            ElmeDor.GUI.CopiedDevices CD = new ElmeDor.GUI.CopiedDevices(ls);
                            await CD.ShowDialog(this);
                        }
                        Listbox_Base.Items.Clear();
                        Listbox_Tables.ItemsSource = null;
                        Listbox_Devices.ItemsSource = null;
                        files = Directory.GetFiles(_addressOfBases, "*.xml");
                        foreach (string file in files)
                        {
                            Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                        }
                        try
                        {
                            Directory.Delete(TempFolder, true);
                        }
                        catch (Exception ex)
                        {

                        }

                    }
                }
                else if (ApplicationSettingsManager.Current.PremiumServer == "NEXTCLOUD")
                {
                    // GET ALL DATABASES TO DOWNLOAD
                    SelectDatabaseToDownloadNextcloud FilesGUI = new SelectDatabaseToDownloadNextcloud();
                    bool filesRes = await FilesGUI.ShowDialog<bool>(this);
                    if (filesRes)
                    {
                        List<string> NeededFiles = FilesGUI.ReturnSelectedDatabases();
                        string TempFolder = Path.GetTempFileName();

                        List<CopiedDevice> copiedDevices = new List<CopiedDevice>();

                        File.Delete(TempFolder);
                        Directory.CreateDirectory(TempFolder);

                        // Same sequence as the YANDEX branch, with the Nextcloud download dialog.
                        ElmeDor.API.NextcloudLogPaid YAN = new ElmeDor.API.NextcloudLogPaid(TempFolder, "/Paid", NeededFiles);
                        await YAN.ShowDialog(this);

                        string[] files = Directory.GetFiles(_addressOfBases, "*.xml");

                        List<string> tempFiles = Directory.GetFiles(TempFolder).ToList();

                        List<string> filesWithoutExtension = files.ToList().Select(x => Path.GetFileNameWithoutExtension(x)).ToList();

                        List<string> filesWithoutExtensionUpper = filesWithoutExtension.Select(x => x.ToUpper()).ToList();
                        List<string> differentCases = new List<string>();
                        ElmeDor.API.MergeDatabaseLog MDL = new MergeDatabaseLog(tempFiles, TempFolder, files, _addressOfBases);
                        bool result = await MDL.ShowDialog<bool>(this);
                        if (result)
                        {
                            List<CopiedDevice> ls = MDL.ReturnCopiedDevices();
                            ElmeDor.GUI.CopiedDevices CD = new ElmeDor.GUI.CopiedDevices(ls);
                            await CD.ShowDialog(this);
                        }
                        Listbox_Base.Items.Clear();
                        Listbox_Tables.ItemsSource = null;
                        Listbox_Devices.ItemsSource = null;
                        files = Directory.GetFiles(_addressOfBases, "*.xml");
                        foreach (string file in files)
                        {
                            Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                        }
                        try
                        {
                            Directory.Delete(TempFolder, true);
                        }
                        catch (Exception ex)
                        {

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Entries are appended to avcad_DM_logs.txt in an AVCAD folder under the temp
                // path, the same folder LogsBTN_Click opens. Each line holds a local timestamp and
                // the exception message.
                string date = DateTime.Now.ToString();
                string userpath = System.IO.Path.GetTempPath().ToString() + "AVCAD" + System.IO.Path.DirectorySeparatorChar;
                string avcadpath = @"avcad_DM_logs.txt";
                DirectoryInfo directory = new DirectoryInfo(userpath);
                if (!directory.Exists)
                {
                    directory.Create();
                }
                // txtexist picks append mode when the log already exists; otherwise a new file is
                // created.
                bool txtexist = false;
                if (File.Exists(@userpath + avcadpath))
                {
                    txtexist = true;
                }
                StreamWriter sw = new StreamWriter(userpath + avcadpath, txtexist, Encoding.Unicode);
                sw.WriteLine(date + " " + "Message: " + ex.Message);
                sw.Close();
            }
        }
        /// <summary>
        /// Two independent checks decide the result. First, LimeLM's SoftwareCanBeUsed sets
        /// canWork, and an exception there leaves it false. Second, any stored "Premium" license
        /// returns true at once if its cache is under 5 minutes old or its online check passes,
        /// even when the first check failed. For example, if LimeLM fails but a Premium license was
        /// checked 3 minutes ago, the method returns true with no message. Otherwise the result is
        /// canWork.
        /// </summary>
        public static bool CanUseTheSoftware()
        {
            bool isAvailable = false; bool canWork = false;
            string versionname = "";
            List<string> allowedPlugins = new List<string>();
            List<string> pluginsIndexes = new List<string>();
            Console.WriteLine("Before LimeLM");
            try
            {
                BELDAVIO.LimeLM manag = new BELDAVIO.LimeLM();
                bool workisOk = manag.SoftwareCanBeUsed(out pluginsIndexes);

                if (!workisOk)
                {
                    canWork = false;
                }
                else
                {
                    canWork = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }



            // CHECK IF ANY PREMIUM LICENSE IS ALLOW TO WORK

            try
            {
                DateTime now = DateTime.Today;
                List<LicenseData> licenses = ElmeDor.Additional.LicenseCheck.LoadStoredLicenses();

                foreach (var license in licenses)
                {
                    if (license.Product == "Premium")
                    {
                        // The cache is keyed by the normalized license file path, so each stored
                        // license keeps its own last-check time.
                        var cached = ElmeDor.Additional.LicenseCache.Load(ElmeDor.Additional.LicenseCache.NormalizeFileName(license.FilePath));

                        // If cached and less than 5 minutes old → use cached, no recheck
                        if (cached != null && (DateTime.Now - cached.LastCheck).TotalMinutes < 5)
                        {
                            return true;
                        }

                        // Otherwise check online
                        bool isValid = LicenseCheck.CheckLicenseAsync(license.Key)
                                                   .GetAwaiter().GetResult();
                        // Only a valid result refreshes the cache. An invalid one moves on to the
                        // next license and finally falls through to canWork.
                        if (isValid)
                        {
                            ElmeDor.Additional.LicenseCache.Save(new ElmeDor.Additional.CachedLicenseInfo
                            {
                                LastCheck = DateTime.Now
                            }, ElmeDor.Additional.LicenseCache.NormalizeFileName(license.FilePath));
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception anywhere in the license loop abandons any licenses not yet checked.
                Console.WriteLine(ex.Message);
            }


            // This is reached only when no Premium license passed, so the message depends on the
            // LimeLM result alone.
            if (!canWork)
            {
                ElmeDor.MessageBox.Show("You are not allowed to run the app. Please, check that your license is active in Settings. Or contact support@vendor.example", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
            }
            return canWork;
        }

        /// <summary>
        /// Re-reads the folder on every text change and keeps the bases whose file name contains
        /// the search text, ignoring case. For example, "abc" keeps "ABC_Relays.xml", and an empty
        /// box keeps every file. The table and device lists are cleared because the base selection
        /// is reset.
        /// </summary>
        private void TextBox_Find_Manufacturer_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchWord = TextBox_Find_Manufacturer.Text;
            string[] files = Directory.GetFiles(_addressOfBases, "*.xml");

            Listbox_Base.Items.Clear();
            Listbox_Tables.ItemsSource = null;
            Listbox_Devices.ItemsSource = null;

            foreach (string file in files)
            {
                // Both sides are upper-cased before Contains, which makes the match
                // case-insensitive.
                if(Path.GetFileNameWithoutExtension(file.ToUpper()).Contains(searchWord.ToUpper()))
                {
                    Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
        }
        /// <summary>
        /// Opens the current base, Database + ".xml", as SQLite and lists its tables whose names
        /// contain the text. The internal sqlite_sequence table and the Options, Options_Hard and
        /// Full_Table tables are excluded.
        /// </summary>
        private void TextBox_Find_Table_TextChanged(object sender, TextChangedEventArgs e)
        {
            string word = TextBox_Find_Table.Text;
            List<string> result = new List<string>();

            string dbPath = Path.Combine(_addressOfBases, Database + ".xml");

            using (var conn = new SqliteConnection($"Data Source={dbPath}"))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
                SELECT name
                FROM sqlite_master
                WHERE type='table'
                  AND name NOT IN ('sqlite_sequence','Options','Options_Hard','Full_Table')
                  AND name LIKE @search
                ORDER BY name";
                    // The text is bound as a parameter, so quotes in it cannot change the SQL. A %
                    // or _ typed by the user still acts as a LIKE wildcard, and SQLite's LIKE
                    // ignores ASCII case. Empty text becomes "%%" and matches every table.
                    cmd.Parameters.AddWithValue("@search", "%" + word + "%");

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result.Add(reader.GetString(0));
                        }
                    }
                }
            }

            // A new list replaces ItemsSource, already sorted by name by the ORDER BY.
            Listbox_Tables.ItemsSource = result;
        }
        /// <summary>
        /// Copies every top-level file in the bases folder, not only .xml files, into the chosen
        /// folder. Each copy has its own try, so one failure does not stop the rest; a file whose
        /// name already exists in the destination is reported as an error because overwrite is
        /// false.
        /// </summary>
        private async void BackupDatabasesBTN_Click(object sender, RoutedEventArgs e)
        {
            using var folderBrowser = new ElmeDor.FolderBrowserDialog();
            ElmeDor.DialogResult result = await folderBrowser.ShowDialog(this);
            List<string> errors = new List<string>();
            if (result == ElmeDor.DialogResult.OK)
            {
                string destFolder = folderBrowser.SelectedPath;
                List<string> files = Directory.GetFiles(_addressOfBases).ToList();

                Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Wait);
                try
                {
                    foreach (string file in files)
                    {
                        try
                        {
                            string destFile = Path.Combine(destFolder, Path.GetFileName(file));
                            File.Copy(file, destFile, overwrite: false);
                        }
                        catch (Exception ex)
                        {
                            errors.Add($"{Path.GetFileName(file)} - {ex.Message}");
                        }
                    }
                }
                finally
                {
                    // Restored in finally so the wait cursor never sticks if the loop throws.
                    Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Arrow);
                }
                if (errors.Count > 0)
                {
                    // Errors are joined with "\r", one file per line, as "name - message".
                    await ElmeDor.MessageBox.Show(string.Join("\r", errors), "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    await ElmeDor.MessageBox.Show("Done", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
                }
            }
        }
        private void LogsBTN_Click(object sender, RoutedEventArgs e)
        {
            // This is the AVCAD temp folder the premium download handler writes its log into.
            string path = Path.Combine(Path.GetTempPath(), "AVCAD");

            // The folder is created first so the shell always has an existing directory to open.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            // UseShellExecute lets the operating system open the directory in its file manager
            // instead of trying to run it.
            var psi = new ProcessStartInfo
            {
                FileName = path,
                UseShellExecute = true
            };

            Process.Start(psi);
        }
        private void ParametersImportBTN_Click(object sender, PointerEventArgs e)
        {
        }

        private void TabItem_MouseLeftButtonUp(object sender, PointerEventArgs e)
        {
        }

        private void TabItem_ChangeTabItem(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Reads the selected base, table and device, updates the Table field and loads the device
        /// from Full_Table before opening the editor. After the editor closes, normal mode reloads
        /// the table's device list. Search-everywhere mode re-reads the device and redraws the
        /// canvas with its IN and OUT connectors. Any exception shows a generic message and stops.
        /// </summary>
        private async void Listbox_Devices_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string database = getBaseName();
                Table = getTableName();
                string device = getDeviceName();
                string connection = $"Data Source=" + Path.Combine(_addressOfBases, Database + ".xml") + ";";
                Device dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connection);
                CreateDevice dev = new CreateDevice(Database, Table, _addressOfBases, dv, null, null);
                await dev.ShowDialog(this);
                // IsChecked is a nullable bool, so only an explicit false takes this branch; null
                // goes to the else.
                if (SearchEverywhereCheckBox.IsChecked == false)
                {
                    FillDataComboTables(Database, Table, Listbox_Devices);
                    ParametersLoad();
                }
                else
                {
                    // The device is re-read after the editor closes so the canvas shows what is
                    // stored now, not the pre-edit copy.
                    dv = ElmeDor.SQLite.SQLiteMethods.GetDeviceInfo(database, "Full_Table", device, device, connection);
                    Device = dv.Model;
                    List<Connector> listIns = BlockCalculations.GetConnectors(dv.INs, new List<string>());
                    List<Connector> listOuts = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
                    CanvasClass.CanvasDraw(dv, listIns, listOuts, Block_Canvas, new List<string>());
                    ParametersLoad();

                }
            }
            catch (Exception ex)
            {

                await ElmeDor.MessageBox.Show("Something is wrong with device. You can not edit it.", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
                return;
            }
        }

        /// <summary>
        /// On unchecking, the device search text is cleared while the table selection is saved and
        /// restored around the change. This means any handler reacting to the text change cannot
        /// leave a different table selected.
        /// </summary>
        private void SearchEverywhereCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (SearchEverywhereCheckBox.IsChecked == false)
            {
                var currentitem = Listbox_Tables.SelectedItem;
                TextBox_Find_Device.Text = string.Empty;
                Listbox_Tables.SelectedItem = currentitem;
            }
        }
    }
}
