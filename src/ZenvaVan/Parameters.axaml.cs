/*
 * Manages device libraries stored as SQLite files with an .xml extension in a local folder, with a
 * shared folder as the copy target. Three cascading lists drive the window: choosing a library
 * loads its user tables, choosing a table loads its Model values, and choosing a device reads its
 * row, draws it on Block_Canvas and lays out one value row per entry of Parameters.sqlite3 on
 * MainCanvas. The static fields Database, Table, Device and _addressOfBases carry the current
 * choice between handlers, and many queries read them rather than their own arguments. Buttons
 * create libraries and tables whose triggers mirror rows into Full_Table, copy files to the shared
 * folder and save parameter values.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ElmeDor;
using ElmeDor.Additional;
using ElmeDor.GUI;
using Avalonia.Media;
using Microsoft.Data.Sqlite;

namespace ZenvaVan
{
    public partial class Parameters : Window
    {
        /// <summary>
        /// Name of the selected library file without its .xml extension. Queries also bind it as
        /// the Manufacturer value, so a library's rows are matched by the file name in that column.
        /// Being static, it is shared by every open instance of this window.
        /// </summary>
        private static string Database;
        /// <summary>
        /// Selected user table. It is pasted into SQL text inside quotes rather than bound, because
        /// SQLite parameters cannot stand for table names.
        /// </summary>
        private static string Table;
        private static string Device;
        private static string Description_Of_Device;
        /// <summary>
        /// ShortName through Hard_Options and Block_Form receive the nine '?'-separated pieces read
        /// by Get_All_Info_About_Device. ShortName, ShortModel, Sysname, INs, OUTs and Power are
        /// then handed to CanvasDraw.
        /// </summary>
        private static string ShortName;
        private static string ShortModel;
        private static string Sysname;
        private static string INs;
        private static string OUTs;
        private static string Power;
        private static string Options;
        private static string Hard_Options;
        private static string Block_Form;
        /// <summary>
        /// Built as library name plus device plus "_1": library "LibA" with device "M100" gives
        /// "LibAM100_1".
        /// </summary>
        private static string Fullname;
        /// <summary>
        /// Local folder holding the library files and Parameters.sqlite3. Every local path is built
        /// as "{_addressOfBases}/{name}.xml". The constructor reads it from the settings, and
        /// Choose_Folder_Click replaces it.
        /// </summary>
        private static string _addressOfBases;
        /// <summary>
        /// Inches per millimetre, the reciprocal of 25.4 mm per inch: 100 mm times this value is
        /// about 3.937 in.
        /// </summary>
        private static double mmToInchValue = 0.039370078740157;

        
        /// <summary>
        /// Startup runs in a fixed order. The folders come first and leftover files are removed,
        /// then the controls are built. Each list is then filled and its first entry selected, so
        /// the next list can be loaded from that entry.
        /// </summary>
        public Parameters()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Only the shared path is in this array. It is created when absent, so later copies to
            // it do not fail for a missing folder.
            var appFolders = new[]
            {
                ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()
            };
            foreach (var folder in appFolders)
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }
            // CheckFolderExist creates the local folder if needed, and shows any error from that
            // in a message box rather than throwing it.
            _addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
            CheckFolderExist(_addressOfBases); //Проверка наличия директории с данными
            // Files named "._*.xml" also match the "*.xml" listing below, so deleting them first
            // keeps them out of Listbox_Base.
            CheckFolderForFalseStart(_addressOfBases); //Проверка наличия незавершенных файлов
            // Named controls such as Pars and Listbox_Base are only available after
            // InitializeComponent, so nothing above touches them.
            InitializeComponent();
            // Применяем текущую тему к окну
            this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            // The title joins the version text, the folder path and the mode label.
            // Choose_Folder_Click later sets it without the mode label.
            Pars.Title = $"{ElmeDor.Additional.StaticProperties.Version}{_addressOfBases}                    Mode: Parameters";
            List<string> bases = new List<string>();
            // GetFiles returns full paths that all share the same folder prefix, so sorting them
            // orders the libraries by file name.
            string[] files = Directory.GetFiles($@"{_addressOfBases}", $@"*.xml");
            bases = files.ToList().OrderBy(x => x).ToList();
            foreach (var file in bases)
            {
                // Listbox_Base is filled through Items, and the add, remove and filter handlers
                // edit that collection directly. The table and device lists are bound through
                // ItemsSource instead.
                Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
            }
            if (Listbox_Base.Items.Count != 0)
            {
                if (Listbox_Base.SelectedIndex == -1)
                    Listbox_Base.SelectedIndex = 0;
                // Database must be set before FillDataComboBases is called, because that method
                // builds its path from this static field.
                Database = Listbox_Base.SelectedValue.ToString();
                FillDataComboBases(Database, Listbox_Tables);
            }
            // Items here reflects the ItemsSource that FillDataComboBases has just set. If the
            // library has no user tables, the device list stays empty.
            if (Listbox_Tables.Items.Count != 0)
            {
                if (Listbox_Tables.SelectedIndex == -1)
                    Listbox_Tables.SelectedIndex = 0;
                // Table and Database together pick the file and the table that FillDataComboTables
                // reads Model values from.
                Table = Listbox_Tables.SelectedValue.ToString();
                FillDataComboTables(Database, Table, Listbox_Devices);
            }
            if (Listbox_Devices.Items.Count != 0)
            {
                if (Listbox_Devices.SelectedIndex == -1)
                    Listbox_Devices.SelectedIndex = 0;
                Device = Listbox_Devices.SelectedValue.ToString();
                // GetDescriptionOfDevice returns an empty string when the row or its Comment is
                // missing, so in that case the text box is simply cleared.
                Description_Of_Device = GetDescriptionOfDevice(Database, Table, Device);
                Textbox_Description.Text = Description_Of_Device;
            }

            // Only the themes "Dark" and "Light" change the tab header colours. Any other value
            // leaves the default colours.
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                TabItem_MainInfo.Foreground = new SolidColorBrush(Color.Parse("Snow"));
                TabItem_Parameters.Foreground = new SolidColorBrush(Color.Parse("Snow"));
            }

            if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
            {
                TabItem_MainInfo.Foreground = new SolidColorBrush(Color.Parse("#202020"));
                TabItem_Parameters.Foreground = new SolidColorBrush(Color.Parse("#202020"));
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal: A'B becomes
        /// A''B. Null stays null, and an interpolated null becomes an empty string, giving ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Lists the user tables of the current library into LB. The path is built from the static
        /// Database field, so Database must already name the library wanted. Errors are shown in a
        /// message box and leave LB unchanged.
        /// </summary>
        private void FillDataComboBases(string database, ListBox LB)
        {   //Вывод данных в ComboList
            try
            {
                List<string> list = new List<string>();

                // Microsoft.Data.Sqlite opens in read-write-create mode by default. A library name
                // without a file therefore yields a new empty file and an empty table list, not an
                // error.
                using (var connection = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml"))
                {
                    connection.Open();

                    // Skips the bookkeeping tables sqlite_sequence, Options, Options_Hard and
                    // Full_Table. Only tables made by Button_Tables_Add_Click or copied by sync
                    // appear, sorted by name.
                    string sql = $@"
                SELECT name  
                FROM sqlite_master 
                WHERE type='table' 
                  AND name NOT IN ('sqlite_sequence','Options','Options_Hard','Full_Table') 
                ORDER BY name";
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                list.Add(reader.GetString(0));
                            }
                        }
                    }
                }
                // LB gets a fresh list each time rather than being edited in place.
                LB.ItemsSource = list; ;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
            
        }


         /// <summary>
         /// Reloads the table list for the chosen library. When the list has entries but none is
         /// selected, the first one is taken, so Database always names a listed library.
         /// </summary>
         private void Listbox_Base_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {   //Вывод данных в Таблицы
            try
            {
                if (Listbox_Base.Items.Count != 0)
                {
                    if (Listbox_Base.SelectedIndex == -1)
                        Listbox_Base.SelectedIndex = 0;
                    Database = Listbox_Base.SelectedValue.ToString();
                    FillDataComboBases(Database, Listbox_Tables);
                    // Picking the first table raises SelectionChanged on Listbox_Tables, so a
                    // table handler attached to it can refill the devices.
                    if (Listbox_Tables.SelectedIndex == -1)
                        Listbox_Tables.SelectedIndex = 0;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

 

        /// <summary>
        /// Fills LB with the Model column of one table, sorted. These parameters shadow the static
        /// fields of the same names. Nothing here catches errors, so a missing table or a null
        /// Model reaches the caller.
        /// </summary>
        private void FillDataComboTables(string Database, string Table, ListBox LB)
        {   //Вывод данных в ComboList
            List<string> list = new List<string>();
            var path = System.IO.Path.Combine($@"{_addressOfBases}", Database + ".xml");
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                using (SqliteCommand mycon = connection.CreateCommand())
                {
                    // The table name goes in double quotes, so names with spaces or keywords are
                    // read as identifiers.
                    mycon.CommandText = "SELECT Model FROM \"" + Table + "\" ORDER BY Model";
                    using (SqliteDataReader myreader = mycon.ExecuteReader())
                    {
                        while (myreader.Read())
                        {
                            list.Add(myreader.GetString(0));
                        }
                    }

                }

            }

            LB.ItemsSource = list;
        }
        /// <summary>
        /// Overload used to empty a list. A string is a sequence of characters, so an empty string
        /// as ItemsSource shows no items.
        /// </summary>
        private void FillDataComboTables(ListBox LB)
        {   //Вывод данных в ComboList
            LB.ItemsSource = "";
        }
        /// <summary>
        /// Rebuilds the device list for the chosen table and selects its first device. With no
        /// tables left, it empties the devices, the drawing and the description.
        /// </summary>
        private void Listbox_Tables_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {   //Вывод данных в Тип Параметра
            try
            {
                // These are cleared before the device list is refilled, since refilling it
                // selects and draws its first device through the device handler.
                Block_Canvas.Children.Clear();
                Textbox_Description.Text = string.Empty;
                if (Listbox_Tables.Items.Count != 0)
                {
                    if (Listbox_Tables.SelectedIndex == -1)
                        Listbox_Tables.SelectedIndex = 0;
                    // Table only changes when a table is actually selected, so a null
                    // SelectedValue never replaces the stored name.
                    if (Listbox_Tables.SelectedValue != null)
                    {
                        Table = Listbox_Tables.SelectedValue.ToString();
                        FillDataComboTables(Database, Table, Listbox_Devices);
                    }
                }
                else
                {
                    FillDataComboTables(Listbox_Devices);
                    Block_Canvas.Children.Clear();
                    Textbox_Description.Text = "";
                }
                // The first device is selected explicitly after every refill, so the drawing and
                // the parameter rows match the top of the new list.
                if (Listbox_Devices.Items.Count > 0)
                    {
                        Listbox_Devices.SelectedItem = Listbox_Devices.Items[0];
                    }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }

        }
        /// <summary>
        /// Returns the Comment of the row whose Manufacturer equals the library name and whose
        /// Model equals the device. ExecuteScalar gives null when no row matches, and the ToString
        /// call then throws into the catch. A missing row and any database error therefore both
        /// return "". A NULL Comment comes back as DBNull, whose text is also "".
        /// </summary>
        private string GetDescriptionOfDevice(string Database, string Table, string Device)
        {
            try
            {
                string Description;
                using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
                {
                    con.Open();

                    using (var command = con.CreateCommand())
                    {
                        // SQLite accepts a single-quoted name after FROM as a table name, so
                        // '{Table}' works like "{Table}" here.
                        command.CommandText = $"select Comment " +
                                              $" from '{Table}' " +
                                              $"WHERE Manufacturer =  @manufacturer AND Model = @model";
                        command.Parameters.AddWithValue("@manufacturer", Database ?? string.Empty);
                        command.Parameters.AddWithValue("@model", Device ?? string.Empty);
                        command.CommandType = System.Data.CommandType.Text;

                        var name = command.ExecuteScalar().ToString();
                        Description = name;
                    }
                    con.Close();
                }
                return Description;
            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// Runs two independent steps. The first reads the device row and draws it, and the second
        /// lays out the parameter rows. Each step has its own empty catch, so a drawing failure
        /// still lets the parameter rows appear, and neither failure is shown.
        /// </summary>
        private void Listbox_Devices_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {   //Описание терминала и подключаем рисовалку
            try
            {
                if (Listbox_Devices.Items.Count != 0)
                {
                    if (Listbox_Devices.SelectedIndex == -1)
                        Listbox_Devices.SelectedIndex = 0;
                    if (Listbox_Devices.SelectedValue != null)
                    {
                        Device = Listbox_Devices.SelectedValue.ToString();
                        Description_Of_Device = GetDescriptionOfDevice(Database, Table, Device);
                        Textbox_Description.Text = Description_Of_Device;
                        // If the read below fails, its empty catch leaves every other field with
                        // the previous device's values. These two are the only ones reset
                        // beforehand.
                        INs = "";
                        OUTs = "";
                        Get_All_Info_About_Device(Database, Table, Device);
                        // The canvas and the values read above are handed to CanvasDraw; the
                        // instance itself is not kept.
                        CanvasDraw cv = new CanvasDraw(INs, OUTs, Block_Canvas, Sysname, ShortName, ShortModel, Power);
                    }
                }
            }
            catch (Exception)
            {

            }

            

            try
            {
                // Height restarts at 0 and grows by 30 per parameter plus a final 30, with 420 as
                // a floor. Five parameters give 180, which is raised to 420; twenty give 630.
                MainCanvas.Children.Clear();
                MainCanvas.Height = 0;
                // Devices holds one value per library, model and parameter, where parameter is the
                // id of a row in the Parameters table created by ParametersBTN_Click. CREATE TABLE
                // IF NOT EXISTS makes this harmless on every selection.
                SoftDatabase.RunQuery(
                    $@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                    $@"CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");
                // Reads the stored values for the current library and device. Database and Device
                // are escaped because they sit inside quoted literals.
                var parameterFromDevices =
                    SoftDatabase.ReturnParameters(
                        $@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                        $@"SELECT * FROM Devices WHERE manufacturer='{EscapeSql(Database)}' AND model='{EscapeSql(Device)}'");
                // Reads all parameter names from the "parameter" column. Each becomes one row on
                // the canvas, in the order returned.
                var listOfParameters = SoftDatabase.ReturnList(
                    $@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                    $@"SELECT * FROM Parameters",
                    "parameter");
                int i = 0;
                foreach (var parameter in listOfParameters)
                {
                    MainCanvas.Height += 30;
                    // Each row shows a parameter name with the value FindValue finds for it, or
                    // "0".
                    ElmeDor.UserControls.ParameterValueSmall test = new ElmeDor.UserControls.ParameterValueSmall(parameter, FindValue(parameter, parameterFromDevices));
                    MainCanvas.Children.Add(test);
                    Canvas.SetLeft(test, 20);
                    // Rows sit 30 units apart from the top and 20 from the left, so the third
                    // parameter (i = 2) is placed at top 60.
                    Canvas.SetTop(test, i * 30);
                    i++;
                }
                MainCanvas.Height += 30;
                if (MainCanvas.Height < 420)
                {
                    MainCanvas.Height = 420;
                }


            }
            catch (Exception ex)
            {

            }


        }
        /// <summary>
        /// Picks the stored value for one parameter: the first entry whose ParameterForeign equals
        /// the parameter text wins, and later duplicates are ignored. "0" is returned when the list
        /// is empty or nothing matches.
        /// </summary>
        private string FindValue(string parameter, List<ElmeDor.Classes.Parameter> parameters)
        {
            string value = "0";
            ElmeDor.Classes.Parameter parameterClass = null;
            if (parameters.Count > 0)
            {
                var sublist = parameters.Where(x => x.ParameterForeign == parameter).ToList();
                if (sublist.Count > 0)
                {
                    parameterClass = sublist.First();
                }
            }

            if (parameterClass != null)
            {
                value = parameterClass.Value;
            }

            return value; 
        }
        /// <summary>
        /// Reads nine columns of the device row in one scalar by joining them with '?' in SQL, then
        /// splits the text back into the static fields. Every failure, including no matching row,
        /// ends in the empty catch. Fields not yet assigned at that point keep their earlier
        /// values.
        /// </summary>
        private void Get_All_Info_About_Device(string? Database, string? Table, string? Device)
        {   //Работа с БД, считываем все необходимые данные
            try
            {
                using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
                {
                    con.Open();
                    using (var command = con.CreateCommand())
                    {
                        // Column order fixes field order: Manuf, Mod, Sysname, INs, OUTs, Power,
                        // Options, Type, Options_Hard. In SQLite, || with any NULL operand yields
                        // NULL, so one NULL column turns the whole result into DBNull, whose text
                        // is "".
                        command.CommandText =
                            $"SELECT Manuf || '?' || Mod || '?' || Sysname || '?' || INs || '?' || OUTs || '?' || Power || '?' || Options || '?' || Type || '?' || Options_Hard" +
                            $" FROM '{Table}' " +
                            $"WHERE Manufacturer =  @manufacturer AND Model = @model";
                        command.Parameters.AddWithValue("@manufacturer", Database ?? string.Empty);
                        command.Parameters.AddWithValue("@model", Device ?? string.Empty);


                        command.CommandType = System.Data.CommandType.Text;
                        var results = command.ExecuteScalar().ToString();
                        command.ExecuteNonQuery();
                        
                        // "A?B?S1?4?2?150?No?Square?No" splits into nine pieces, giving ShortName
                        // "A", INs "4", Power "150", Block_Form "Square" and Hard_Options "No". An
                        // empty result gives only one piece, so splitted[1] throws after ShortName
                        // has been set to "". A '?' inside any value adds a piece and shifts every
                        // later field.
                        var splitted = results.Split('?');
                        ShortName = splitted[0];
                        ShortModel = splitted[1];
                        Sysname = splitted[2];
                        INs = splitted[3];
                        OUTs = splitted[4];
                        Power = splitted[5];
                        Options = splitted[6];
                        Block_Form = splitted[7];
                        Hard_Options = splitted[8];
                        // Fullname comes from the names passed in, not from the row.
                        Fullname = $"{Database}{Device}_1";
                    }
                    con.Close();
                }
            }
            catch (Exception e)
            {
            }
        }
       

        /// <summary>
        /// Counts list entries equal to the name under invariant culture, ignoring case, so "Rack"
        /// and "RACK" count as the same library. Any count above zero means the name is taken.
        /// </summary>
        private int CheckIfBaseExists(string Database, ListBox LB)
        {   //Проверяем есть ли такая база данных
            int Counter_Bases = 0;
            for (int i = 0; i < LB.Items.Count; i++)
            {
                if (Database.Equals(LB.Items[i].ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    Counter_Bases++;
                }

            }

            return Counter_Bases;
        }

        /// <summary>
        /// Asks for a name and refuses one that is listed or already has a file. It then creates
        /// the file with the Full_Table, Options and Options_Hard tables and lists it. User tables
        /// are added later with Button_Tables_Add_Click.
        /// </summary>
        private async void Button_Bases_Add_Click(object? sender, RoutedEventArgs e)
        {   //Добавление новой базы
            try
            {
                var DatabaseName = new EnterTheName(@"Enter the database name");
                var result = await DatabaseName.ShowDialog<bool?>(this);

                // The result is nullable: closing the dialog without a choice gives null, which is
                // treated like false.
                if (result == true)
                {
                    string BaseName = DatabaseName.ReturnValue();
                    // The check sees the names now in Listbox_Base and, for those a manufacturer
                    // filter hides, the files in the folder.
                    int count_bases = CheckIfBaseExists(BaseName, Listbox_Base);

                    if (count_bases > 0 || File.Exists($@"{_addressOfBases}/{BaseName}.xml"))
                    {
                         await MessageBox.Show($@"Database {BaseName} is already in list of bases", "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }
                    count_bases = 0;
                    //Создание xml файла
                    using (File.Create($@"{_addressOfBases}/{BaseName}.xml"))
                    {
                    }

                    // The file created just above is empty and already closed. SQLite treats a
                    // zero-length file as an empty database, so this connection can build the
                    // schema in it.
                    using (var conn = new SqliteConnection($@"Data Source={_addressOfBases}/{BaseName}.xml" + ";"))
                    {
                        conn.Open();
                        using (var fmd = conn.CreateCommand())
                        {
                            // Full_Table has the columns of a user table minus ID, and the
                            // triggers of every user table copy rows into it. Options,
                            // Options_Hard, Type and User take No, No, Square and Yes when an
                            // insert omits them.
                            fmd.CommandText =
                                $@"create table IF NOT EXISTS [Full_Table] ([Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING Default Yes)";
                            fmd.CommandType = System.Data.CommandType.Text;
                            fmd.ExecuteNonQuery();
                            fmd.CommandText =
                                $@"create table IF NOT EXISTS [Options] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)";
                            fmd.CommandType = System.Data.CommandType.Text;
                            fmd.ExecuteNonQuery();
                            // The column named Heigth here is also named Heigth in the shared
                            // copies built in SyncDatabases, so SELECT * copies between them line
                            // up.
                            fmd.CommandText =
                                $@"create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING DEFAULT No, [Mod] STRING DEFAULT No, [OptName] STRING, [INs] STRING, [OUTs] STRING, [Comment] STRING, [Width] DOUBLE DEFAULT 0,[Heigth] DOUBLE DEFAULT 0,[Depth] DOUBLE DEFAULT 0,[Power] DOUBLE DEFAULT 0,[Counter_Options] STRING Default No)";
                            fmd.CommandType = System.Data.CommandType.Text;
                            fmd.ExecuteNonQuery();

                        }

                        conn.Close();
                    }

                    // Only the name is added; the new library's tables appear once it is selected.
                    Listbox_Base.Items.Add(BaseName);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a name that cannot form a file path, shows this fixed
                // message. A file created before the failure stays in the folder.
                await MessageBox.Show($@"Something is wrong with name of database. Operation stopped.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }

        }

        /// <summary>
        /// Deletes the selected library file after a Yes answer and drops its name from
        /// Listbox_Base.
        /// </summary>
        private async void Button_Bases_Remove_Click(object? sender, RoutedEventArgs e)
        {   //Удаляем базу
            if (Listbox_Base.SelectedItem == null) return;
            string BaseName = Listbox_Base.SelectedItem.ToString();
            MessageBox.MessageBoxResult result = 
                await MessageBox.Show($@"Do you really want to modify {BaseName}?", "Information", MessageBox.MessageBoxButton.YesNo);

            try
            {
                // Only an explicit Yes deletes the file.
                if (result == MessageBox.MessageBoxResult.Yes)
                {
                    // File.Delete does not throw when the file is already gone, so the name is
                    // still removed from the list.
                    File.Delete($@"{_addressOfBases}/{BaseName}.xml");

                    Listbox_Base.Items.Remove(BaseName);
                    if (Listbox_Base.Items.Count == 0)
                    {
                        // With no library left, the table and device lists are unbound, so they
                        // show nothing from the deleted file.
                        Listbox_Tables.ItemsSource = null;
                        Listbox_Devices.ItemsSource = null; ;
                    }

                    BaseName = "";
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        //---------------------------КОД Table-------------------

        private int CheckIfTableExists(string Database, string Table)
        {   //Проверяем есть ли такая таблица
            // COLLATE NOCASE makes the check case-insensitive, like SQLite's own table names, so
            // "Racks" is refused when "racks" exists. The result is a count of 0 or more.
            int Counter_Tables = 0;
            using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $"SELECT count(*) FROM sqlite_master WHERE type='table' AND name = @name COLLATE NOCASE";
                    command.Parameters.AddWithValue("@name", Table ?? string.Empty);
                    command.CommandType = System.Data.CommandType.Text;
                    Counter_Tables = Convert.ToInt32(command.ExecuteScalar());
                    command.ExecuteNonQuery();
                }
                con.Close();
            }
            return Counter_Tables;
        }
        /// <summary>
        /// Creates a user table in the current library, plus three triggers that keep Full_Table in
        /// step with the table's inserts, updates and deletes. It then reloads the table list.
        /// </summary>
        private async void Button_Tables_Add_Click(object? sender, RoutedEventArgs e)
        {   //Добавление новой таблицы
            try
            {
                // With no library selected this throws, and the catch shows the fixed table-name
                // message.
                string BaseName = Listbox_Base.SelectedItem.ToString();
                var tableNameWindow = new EnterTheName(@"Enter the table name");
                var result = await tableNameWindow.ShowDialog<bool?>(this);

                if (result == true)
                {
                    string TableName_S = tableNameWindow.ReturnValue();
                    // The check, CreateTable and CreateTrigger all open the file named by the
                    // static Database field. They act on the library BaseName names only while the
                    // two agree.
                    int count = CheckIfTableExists(Database, TableName_S);
                    if (count > 0)
                    {
                        await MessageBox.Show($@"Table '{TableName_S}' is already in list of tables", "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }
                    count = 0;
                    // The user table schema is Full_Table's plus an ID key. SyncDatabases relies
                    // on these same 17 columns when it copies tables with SELECT *.
                    CreateTable(BaseName, TableName_S, $@"([ID] INTEGER PRIMARY KEY AUTOINCREMENT,[Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING DEFAULT Yes)");
                    // After a row is deleted, rows in Full_Table with the same Model and User =
                    // 'Yes' are deleted too. Trigger names embed the table name unquoted, so a
                    // name with a space fails here after the table itself already exists.
                    CreateTrigger(BaseName, "CREATE TRIGGER Delete_From_Full_Because_"+ TableName_S + " AFTER DELETE ON \"" + TableName_S + "\" BEGIN     DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;");

                    // Copies every column of each new row into Full_Table, so Full_Table gathers
                    // the devices of all user tables.
                    var Trigger = $@"CREATE TRIGGER Insert_to_Full_from_{TableName_S}
            AFTER INSERT
            ON '{TableName_S}'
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


                    CreateTrigger(BaseName, Trigger);
                    // Updates Full_Table rows whose Model equals the row's old Model. User is not
                    // compared here, unlike the update trigger made in
                    // CreateTableFromAnotherDatabase.
                    var Trigger_Update = $@"CREATE TRIGGER Update_Full_Because_{TableName_S}
            AFTER UPDATE
            ON '{TableName_S}'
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
        END;";


                    CreateTrigger(BaseName, Trigger_Update);
                    // Reloads the table list from the static Database field so the new table
                    // appears.
                    FillDataComboBases(BaseName, Listbox_Tables);
                }

            }
            catch (Exception ex)
            {
                await MessageBox.Show($@"Something is wrong with name of table. Operation stopped.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }
        }


        /// <summary>
        /// Creates [TableName] in the library named by the static Database field. Command follows
        /// the bracketed name directly, so it must begin with the column list in parentheses. IF
        /// NOT EXISTS leaves an existing table untouched.
        /// </summary>
        private void CreateTable(string BaseName, string TableName, string Command)
        {
            using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"create table IF NOT EXISTS [{TableName}]{Command}";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                }

                con.Close();
            }
        }

        /// <summary>
        /// Runs one statement of any kind against the library named by the static Database field.
        /// The trigger texts passed here carry no IF NOT EXISTS, so an existing trigger name makes
        /// the call throw.
        /// </summary>
        private void CreateTrigger(string BaseName, string Command)
        {
            using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"{Command}";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                }

                con.Close();
            }
        }
        /// <summary>
        /// Empties and drops a table of the local library named by Database. Rows are deleted while
        /// the delete trigger still exists, so matching Full_Table rows are removed first. If any
        /// step in the try fails, the remaining trigger drops are skipped, but the finally block
        /// still drops the table.
        /// </summary>
        private void DropTable(string BaseName, string TableName)
        {
            using (var con = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    try
                    {

                        command.CommandText = $@"DELETE FROM '{TableName}'";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = $@"DROP TRIGGER Delete_From_Full_Because_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = $@"DROP TRIGGER Insert_to_Full_from_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = $@"DROP TRIGGER Update_Full_Because_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();

                    }
                    catch (Exception e)
                    {

                    }
                    finally
                    {
                        command.CommandText = $@"DROP TABLE '{TableName}'";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                }

                con.Close();
            }
        }







        /// <summary>
        /// Throws when nothing is selected. getTableName and getDeviceName also store the value in
        /// the static Table and Device fields; getBaseName leaves Database as it is.
        /// </summary>
        public string getBaseName()
        {
            string BaseName = Listbox_Base.SelectedValue.ToString();
            return BaseName;
        }

        public string getTableName()
        {
            Table = Listbox_Tables.SelectedValue.ToString();
            return Table;
        }

        public string getDeviceName()
        {
            Device = Listbox_Devices.SelectedValue.ToString();
            return Device;
        }

        /// <summary>
        /// Creates the folder when it is missing. A failure is only shown, so the caller carries
        /// on, and the file listing that follows in the constructor throws if the folder still does
        /// not exist.
        /// </summary>
        private void CheckFolderExist(string Path)
        {
            if (!Directory.Exists(Path))
            {
                try
                {
                    DirectoryInfo di = Directory.CreateDirectory(Path);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, "Information", MessageBox.MessageBoxButton.OK);
                }

            }
        }
        private void CheckFolderForFalseStart(string Path)
        {
            // Only names starting with "._" are removed; library files whose names do not begin
            // that way are left alone.
            var searchPattern = "._*.xml";
            var files = System.IO.Directory.GetFiles(Path, searchPattern);
            foreach (var file in files)
            {
                System.IO.File.Delete(file);
            }
        }


        /// <summary>
        /// Rebuilds the shared copy of a library from the local one. User tables are dropped and
        /// recreated, then Options and Options_Hard are merged. RemoveOptionsPK and RemoveHardOptionsPK act on the
        /// static Database field, not on this parameter, so both must name the same library.
        /// </summary>
        private void SyncDatabases(string Source, string Destination, string Database)
        {
            // The local list names the tables to copy. The two shared lists start equal: one
            // drives the drops and the other tracks what is left.
            List<string> TablesInSource = GetTables($@"Data Source={_addressOfBases}/{Database}.xml");
            List<string> TablesInBELDAVIO = GetTables($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml");
            List<string> TablesLeftInBELDAVIO = GetTables($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml");

            // List.Remove drops the first match and ignores a missing name. These lines therefore
            // leave only user tables, whether or not each bookkeeping table exists.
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
            for (int i = 0; i < TablesInBELDAVIO.Count(); i++)
            {
                // DropTableFromDest deletes the rows first, so the shared delete trigger clears
                // matching Full_Table rows whose User is 'Yes' before the table goes.
                DropTableFromDest(Database, TablesInBELDAVIO[i]);
                // TablesLeftInBELDAVIO starts equal to TablesInBELDAVIO, so after this loop it holds none of
                // the shared tables and every local table is copied below.
                TablesLeftInBELDAVIO.Remove(TablesInBELDAVIO[i]);
            }

            for (int i = 0; i < TablesInSource.Count(); i++)
            {
                // Each local table is rebuilt in the shared copy with its triggers and rows, and
                // the insert trigger refills the shared Full_Table.
                if (TablesLeftInBELDAVIO.Contains(TablesInSource[i]))
                    continue;
                else
                    CreateTableFromAnotherDatabase($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml", Database, TablesInSource[i]);
            }

            // RemoveOptionsPK rebuilds the shared Options table with a plain INTEGER ID, so rows
            // with the same ID can sit side by side.
            RemoveOptionsPK();
            //Если нет таблицы, создаем и заполняем ее, потом меняем
            List<string> TableName = SoftDatabase.ReturnList($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml", $@"SELECT name  FROM sqlite_master WHERE type='table'",
                "name");
            // The backup is made only when Options_Backup is absent. Later syncs reuse the rows
            // saved when it was first created, as long as that table stays.
            if (!TableName.Contains("Options_Backup"))
            {
                SoftDatabase.RunQuery($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml",
                        $@"create table IF NOT EXISTS [Options_Backup] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)");
                RemoveOptionsPK();
                SoftDatabase.RunQuery($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml",
                    $@"INSERT INTO Options_Backup  SELECT * FROM Options;");
            }

            TableName.Clear();
            using (var con = new
                       SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    // The table is dropped and recreated with AUTOINCREMENT, then RemoveOptionsPK strips
                    // the key again on its own connection before any rows go in.
                    command.CommandText = $@"DROP TABLE Options";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // Attaching the local file under the name Source_Options lets one statement
                    // read its Options table.
                    command.CommandText = $@"ATTACH DATABASE '{_addressOfBases}/{Database}.xml' as 'Source_Options'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText =
                            $@"create table IF NOT EXISTS[Options]([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();

                    RemoveOptionsPK();

                    // Backup rows go in before local rows. With backup IDs 1 and 2 and local IDs 1
                    // and 3, Options ends with 1, 2, 1, 3. SELECT * needs the six columns in the
                    // same order in all three tables.
                    command.CommandText = $@"INSERT INTO Options SELECT * FROM Options_Backup";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = $@"INSERT INTO Options SELECT * FROM Source_Options.Options";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }


            // Options_Hard gets the same treatment as Options: its key is removed, a one-time
            // OptionsHard_Backup copy is made, and backup rows then go in before local rows.
            RemoveHardOptionsPK();
            //Если нет таблицы, создаем и заполняем ее, потом меняем
            TableName = SoftDatabase.ReturnList($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml", $@"SELECT name  FROM sqlite_master WHERE type='table'",
                "name");
            if (!TableName.Contains("OptionsHard_Backup"))
            {
                SoftDatabase.RunQuery($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml",
                    $@"create table IF NOT EXISTS [OptionsHard_Backup] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)");
                RemoveHardOptionsPK();
                SoftDatabase.RunQuery($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml",
                    $@"INSERT INTO OptionsHard_Backup  SELECT * FROM Options_Hard;");
            }

            TableName.Clear();
            using (var con = new
                       SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"DROP TABLE Options_Hard";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"ATTACH DATABASE '{_addressOfBases}/{Database}.xml' as 'Source_Options'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // The table is recreated here already without a key. RemoveHardOptionsPK then
                    // rebuilds it once more on its own connection before any rows go in.
                    command.CommandText =
                            $@"create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();

                    RemoveHardOptionsPK();

                    // Both tables have 14 columns in the same order, ID through Counter_Options,
                    // which SELECT * depends on.
                    command.CommandText =
                            $@"INSERT INTO Options_Hard SELECT * FROM OptionsHard_Backup";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText = $@"INSERT INTO Options_Hard SELECT * FROM Source_Options.Options_Hard";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }


            TablesInSource.Clear();
            TablesInBELDAVIO.Clear();
            TablesLeftInBELDAVIO.Clear();
        }

        /// <summary>
        /// Rebuilds the shared Options table of the library named by the static Database field with
        /// ID as a plain INTEGER, keeping its rows. A temporary table left from an earlier failed
        /// run makes the first CREATE TABLE fail.
        /// </summary>
        private void RemoveOptionsPK()
        {
            using (var con = new
                       SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    // Foreign key enforcement is off while the table is dropped and rebuilt, and
                    // is turned back on at the end.
                    command.CommandText = $@"PRAGMA foreign_keys = 0";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // CREATE TABLE ... AS SELECT copies the rows but no key or constraints. That
                    // copy is what lets the data survive the drop.
                    command.CommandText = $@"CREATE TABLE sqlitestudio_temp_table AS SELECT* FROM Options";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TABLE Options";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"CREATE TABLE Options (
                    ID INTEGER,
                    Manufacturer    STRING,
                    Model STRING,
                    OptName         STRING,
                    Comment STRING,
                    Counter_Options STRING
                        ) ";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // Named columns keep the copy correct even if the temporary table's column
                    // order differed.
                    command.CommandText = $@"INSERT INTO Options (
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
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TABLE sqlitestudio_temp_table";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"PRAGMA foreign_keys = 1";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }
        }
        /// <summary>
        /// Same rebuild for Options_Hard, but the rows come back with SELECT *. The temporary copy
        /// must therefore keep the 14 columns in the order of the new table.
        /// </summary>
        private void RemoveHardOptionsPK()
        {
            using (var con = new
                       SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"PRAGMA foreign_keys = 0";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"CREATE TABLE sqlitestudio_temp_table AS SELECT* FROM Options_Hard";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TABLE Options_Hard";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // IF NOT EXISTS has no effect here, because the table was dropped just before.
                    command.CommandText =
                            $@"create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"INSERT INTO Options_Hard 
                    SELECT *
                    FROM sqlitestudio_temp_table ";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TABLE sqlitestudio_temp_table";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"PRAGMA foreign_keys = 1";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Empties and drops a table in the shared copy. The DELETE runs outside the try, so a
        /// failure there stops everything. The trigger drops run in order, the first failure skips
        /// the rest, and the table is dropped either way.
        /// </summary>
        private void DropTableFromDest(string Database, string TableName)
        {
            using (var con = new SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {

                    command.CommandText = $@"DELETE FROM '{TableName}'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    try
                    {
                        command.CommandText = $@"DROP TRIGGER Delete_From_Full_Because_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = $@"DROP TRIGGER Insert_to_Full_from_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();
                        command.CommandText = $@"DROP TRIGGER Update_Full_Because_{TableName}";
                        command.CommandType = System.Data.CommandType.Text;
                        command.ExecuteNonQuery();

                    }
                    catch (Exception e)
                    {

                    }
                    command.CommandText = $@"DROP TABLE '{TableName}'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                }

                con.Close();

            }
        }

        /// <summary>
        /// Same steps as DropTableFromDest but without a try. A missing trigger throws after the
        /// rows are deleted and before the table is dropped.
        /// </summary>
        private void DropTableAndDeleteFromFull(string Database, string TableName)
        {
            using (var con = new SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"DELETE FROM '{TableName}'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TRIGGER Delete_From_Full_Because_{TableName}";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TRIGGER Insert_to_Full_from_{TableName}";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TRIGGER Update_Full_Because_{TableName}";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"DROP TABLE '{TableName}'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                }

                con.Close();

            }
        }

        /// <summary>
        /// Copies one table from the local library into the database of DestinationString. Table
        /// and triggers are created before the rows are copied, so the insert trigger adds each
        /// copied row to that database's Full_Table. IF NOT EXISTS keeps existing objects, and
        /// copied rows are then added to what is there.
        /// </summary>
        public void CreateTableFromAnotherDatabase(string DestinationString, string Database, string TableName)
        {
            using (var con = new SqliteConnection(DestinationString))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    // The local file is attached under the alias Source. It is always read from
                    // _addressOfBases, whatever folder DestinationString points to.
                    command.CommandText = $@"ATTACH DATABASE '{_addressOfBases}/{Database}.xml' as 'Source'";

                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();

                    command.CommandText =
                        $@"create table IF NOT EXISTS [{TableName}]([ID] INTEGER PRIMARY KEY AUTOINCREMENT,[Manufacturer] STRING, [Model] STRING, [Comment] STRING, [Manuf] STRING, [Mod] STRING, [Sysname] STRING, [INs] STRING, [OUTs] STRING, [Width] DOUBLE, [Height] DOUBLE, [Depth] DOUBLE, [Power] DOUBLE, [Options] STRING DEFAULT No,[Options_Hard] STRING DEFAULT No, [Type] STRING DEFAULT Square, [User] STRING DEFAULT Yes)";

                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText = $@"CREATE TRIGGER IF NOT EXISTS Delete_From_Full_Because_{TableName} AFTER DELETE ON '{TableName}' BEGIN DELETE FROM Full_Table WHERE OLD.Model = Model AND User = 'Yes';END;";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    var Trigger = $@"CREATE TRIGGER IF NOT EXISTS Insert_to_Full_from_{TableName}
            AFTER INSERT
            ON '{TableName}'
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


                    command.CommandText = Trigger;
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    var Trigger_Update = $@"CREATE TRIGGER IF NOT EXISTS Update_Full_Because_{TableName}
            AFTER UPDATE
            ON '{TableName}'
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


                    // This update trigger also requires the stored User to equal the old User,
                    // unlike the one made in Button_Tables_Add_Click.
                    command.CommandText = Trigger_Update;
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    // SELECT * copies the IDs too, and depends on the source table having the same
                    // 17 columns in this order.
                    command.CommandText =
                        $@"insert into '{TableName}'  select * from Source.'{TableName}'";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                }
                con.Close();
            }
        }


        /// <summary>
        /// Delegates to MainWindow.GetTables; the callers here treat the result as a list of table
        /// names.
        /// </summary>
        public static List<string> GetTables(string connectionString) => MainWindow.GetTables(connectionString);

        private void BTN_ManageShared_Click(object? sender, RoutedEventArgs e)
        {
            // The dialog's task is not awaited, so this handler returns at once.
            ManageShared manageShared = new ManageShared();
            manageShared.ShowDialog(this);
        }

        /// <summary>
        /// Copies each library listed in Listbox_Base to the shared folder, so only libraries shown
        /// under the current manufacturer filter are copied. A first copy is left as it is. A
        /// replaced copy then gets Manufacturer set to the shared file's name in each of its
        /// tables. No step catches errors, and the success message follows the loop.
        /// </summary>
        private void Sync_All_BTN_Click(object? sender, RoutedEventArgs e)
        {
            //Копируем все что есть в базах на сетевой диск
            for (int i = 0; i < Listbox_Base.Items.Count; i++)
            {
                // This local shadows the static Database field, so the loop leaves the selection
                // used elsewhere unchanged.
                string Database = Listbox_Base.Items.GetAt(i).ToString();
                if (!File.Exists($@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml"))
                {
                    File.Copy($@"{_addressOfBases}/{Database}.xml", $@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml");
                }
                else
                {
                    // File.Copy without overwrite throws when the target exists, so the shared
                    // file is deleted first.
                    File.Delete($@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml");
                    File.Copy($@"{_addressOfBases}/{Database}.xml", $@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml");
                    var tempDatabase = Database;
                    string SharedDatabaseTemp = "";
                    string[] SharedFiles = Directory.GetFiles($@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}");
                    List<string> Files = new List<string>();
                    // Shared file names are compared in upper case and the last match wins, so
                    // "LIBA.xml" is found for library "LibA".
                    for (int j = 0; j < SharedFiles.Length; j++)
                    {
                        Files.Add(Path.GetFileNameWithoutExtension(SharedFiles[j]));
                    }
                    foreach (string SharedFile in Files)
                    {
                        if (tempDatabase.ToUpper().Equals(SharedFile.ToUpper()))
                        {
                            SharedDatabaseTemp = SharedFile;
                        }
                    }
                    using (var con = new SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{SharedDatabaseTemp}.xml" + ";"))
                    {
                        con.Open();
                        using (var cmd = con.CreateCommand())
                        {
                            var list = new List<string>();
                            var li = GetTables(con.ConnectionString);

                            list = li;
                            // One bound value serves every UPDATE in the loop. On user tables,
                            // each UPDATE also fires the update trigger, which rewrites the
                            // matching Full_Table rows.
                            cmd.Parameters.AddWithValue("@manufacturer", SharedDatabaseTemp);
                            foreach (var item in list)
                            {
                                if (item != "sqlite_sequence")
                                {
                                        // Every table except sqlite_sequence gets the new
                                        // Manufacturer, including Full_Table, Options and
                                        // Options_Hard.
                                        cmd.CommandText = $@"UPDATE '{item}' SET Manufacturer = @manufacturer";
                                        cmd.CommandType = System.Data.CommandType.Text;
                                        cmd.ExecuteNonQuery();
                                }

                            }

                            list.Clear();
                            li.Clear();
                        }
                        con.Close();
                    }
                    // Pauses the UI thread for 100 ms after each replaced library.
                    Thread.Sleep(100);
                }

            }
            
            MessageBox.Show("Synchronization of all databases was successful", "Information", MessageBox.MessageBoxButton.OK);
        }

        /// <summary>
        /// Filters the devices of the current table by a substring of Model. Empty text becomes
        /// "%%", which matches every non-null Model. SQLite's LIKE ignores case for ASCII letters,
        /// and a % or _ typed in the box acts as a wildcard.
        /// </summary>
        private void TextBox_Find_Device_TextChanged(object? sender, TextChangedEventArgs e)
        {
            string filter = TextBox_Find_Device.Text;
            var list = new List<string>();
            // A library or table that is gone, after a folder change or a removal, is reported
            // and leaves the list empty.
            try
            {
            // Database and Table here are the static fields, so the search runs against the last
            // selected library and table.
            using (var connection = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml"))
            {
                connection.Open();

                string sql = $@"SELECT Model FROM ""{Table}"" WHERE Model LIKE @search ORDER BY Model";
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@search", $@"%{filter}%");
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetString(0));
                        }
                    }
                }
            }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }

            // The list is replaced even when the query failed, which leaves it empty.
            Listbox_Devices.ItemsSource = list;
        }

        /// <summary>
        /// Switches to another local folder and stores it in the settings. It then relists the
        /// folder's library files in GetFiles order, without the constructor's sort, and unbinds
        /// the table and device lists. Database and Table keep their old values until a new
        /// selection is made.
        /// </summary>
        private async void Choose_Folder_Click(object? sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (await dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _addressOfBases = dialog.SelectedPath;
                    
                    ApplicationSettingsManager.Current.SetCurrentDatabasePath(dialog.SelectedPath);
                    ApplicationSettingsManager.Save();
                    
                    string[] files = Directory.GetFiles($@"{_addressOfBases}", $@"*.xml");
                    Listbox_Base.Items.Clear();
                    Listbox_Tables.ItemsSource = null;
                    Listbox_Devices.ItemsSource = null;
                    Pars.Title = $"{ElmeDor.Additional.StaticProperties.Version}{_addressOfBases}";
                    foreach (var file in files)
                    {
                        Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                    }

                    // The three buttons that act on files in the local folder are enabled once a
                    // folder has been chosen.
                    Button_Base_Import.IsEnabled = true;
                    ExportBTN.IsEnabled = true;
                    ParametersBTN.IsEnabled = true;
                }
            }
        }

        private void Textbox_Description_TextChanged(object? sender, TextChangedEventArgs e)
        {
        }
        private void Textbox_Description_Scroll(object? sender, ScrollEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the shared Parameters.sqlite3 with the local one. Any failure, such as a
        /// missing local file, is shown to the user; if the copy fails after the delete, the
        /// shared folder has no parameter file.
        /// </summary>
        private void Button_Base_Import_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                // Both branches copy the local file. When a shared file is present it is deleted
                // first, because File.Copy without overwrite refuses an existing target.
                if (!File.Exists($@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/Parameters.sqlite3"))
                {
                    File.Copy($@"{_addressOfBases}/Parameters.sqlite3",
                        $@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/Parameters.sqlite3");
                    MessageBox.Show($@"The parameter synchronization has been completed successfully", "Information", MessageBox.MessageBoxButton.OK);
                }
                else
                {
                    File.Delete($@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/Parameters.sqlite3");
                    File.Copy($@"{_addressOfBases}/Parameters.sqlite3",
                        $@"{ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/Parameters.sqlite3");
                    MessageBox.Show($@"The parameter synchronization has been completed successfully", "Information", MessageBox.MessageBoxButton.OK);
                }

            }
            catch (Exception exception)
            {
                MessageBox.Show("Error during synchronization: " + exception.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Drops and recreates the shared Options and Options_Hard tables of the library named by
        /// Database, both with AUTOINCREMENT keys and no rows. DROP TABLE has no IF EXISTS, so a
        /// missing table makes this throw before anything is recreated.
        /// </summary>
        private void RecreateSharedOptionsTables()
        {
            using (var con = new
                       SqliteConnection($@"Data Source={ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath()}/{Database}.xml" + ";"))
            {
                con.Open();
                using (var command = con.CreateCommand())
                {
                    command.CommandText = $@"DROP TABLE Options";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText =
                        $@"create table IF NOT EXISTS[Options]([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [OptName] STRING, [Comment] STRING, [Counter_Options] STRING)";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    //Hard
                    command.CommandText =
                            $@"DROP TABLE Options_Hard";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    command.CommandText =
                        $@"create table IF NOT EXISTS [Options_Hard] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Manufacturer] STRING, [Model] STRING, [Manuf] STRING, [Mod] STRING, [OptName] STRING, [INs] STRING, [OUTs] STRING,[Comment] STRING, [Width] STRING, [Heigth] STRING,[Depth] STRING, [Power] STRING, [Counter_Options] STRING)";
                    command.CommandType = System.Data.CommandType.Text;
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }
        }

        /// <summary>
        /// Makes sure the local Parameters.sqlite3 and its Parameters table exist, then opens the
        /// ParametersList dialog on them without awaiting it.
        /// </summary>
        private void ParametersBTN_Click(object? sender, RoutedEventArgs e)
        {
            if (!File.Exists($@"{_addressOfBases}/Parameters.sqlite3"))
            {
                // The using statement with an empty body closes the new file at once, so SQLite
                // can open it next.
                using (File.Create($@"{_addressOfBases}/Parameters.sqlite3")) ;

            }
            SoftDatabase.RunQuery($@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                $@"CREATE TABLE IF NOT EXISTS Parameters ( id INTEGER PRIMARY KEY AUTOINCREMENT, parameter VARCHAR(200))");
            var parameters = new ParametersList(_addressOfBases, "Parameters.sqlite3");
            parameters.ShowDialog(this);
        }

        /// <summary>
        /// Opens the value editor for the selected library and device. With nothing selected, the
        /// ToString calls throw and the empty catch drops the click silently.
        /// </summary>
        private void AddParameterToDeviceBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                string database = Listbox_Base.SelectedItem.ToString();
                string Device = Listbox_Devices.SelectedItem.ToString();
                var parameters = new ParameterValues(_addressOfBases, database, Device);
                parameters.ShowDialog(this);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// The export is handled entirely by ParametersMethod, using the local folder.
        /// </summary>
        private void ExportBTN_Click(object? sender, RoutedEventArgs e)
        {
            ParametersMethod.ExportParameters(_addressOfBases, this);
        }

        /// <summary>
        /// Only a Yes opens the user selection window, and this window is closed after the new one
        /// is shown.
        /// </summary>
        private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
        {
            var questionResult = await MessageBox.Show($@"Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);
            if (questionResult == MessageBox.MessageBoxResult.Yes)
            {
                SelectUser au = new SelectUser();

                au.Show();
                this.Close();
            }
            
        }

        /// <summary>
        /// The import replaces the parameter data only after a Yes.
        /// </summary>
        private async void ImportBTN_Click(object? sender, RoutedEventArgs e)
        {
            var result = await MessageBox.Show("Do you want to replace the table of parameters with the content of Excel?\nPlease, make the backup first.",
                "Information", MessageBox.MessageBoxButton.YesNo);

            if (result == MessageBox.MessageBoxResult.Yes)
            {
                ParametersExcel.ImportExcelWithParameters(_addressOfBases, this);
            }
        }

        /// <summary>
        /// Writes the value of every row on MainCanvas to the Devices table, for the current
        /// library and device held in the static fields. Every child of MainCanvas must be a
        /// ParameterValueSmall, as the device handler adds only those. With no children, nothing is
        /// written and the success message still shows.
        /// </summary>
        private void SaveParametersBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < MainCanvas.Children.Count; i++)
                {
                    ElmeDor.UserControls.ParameterValueSmall test = (ElmeDor.UserControls.ParameterValueSmall)MainCanvas.Children[i];
                    string Parameter = test.ParameterTextBlock.Text;
                    string parameterValue = test.ValueTextBox.Text;

                    // The check runs inside the loop, so a missing file stops the save at the
                    // first row. With no rows it is never checked.
                    if (!File.Exists($@"{_addressOfBases}/Parameters.sqlite3"))
                    {
                        MessageBox.Show("There is no parameters database", "Information", MessageBox.MessageBoxButton.OK);
                        return;
                    }

                    // parameterID is placed unquoted in the next query, so the parameter name must
                    // resolve to a row id there.
                    var parameterID = SoftDatabase.ReturnValue($@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                        $@"SELECT ID FROM Parameters WHERE parameter='{EscapeSql(Parameter)}'");
                    var idFromDevice = SoftDatabase.ReturnValue($@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                        $@"SELECT ID FROM Devices WHERE manufacturer='{EscapeSql(Database)}' and model='{EscapeSql(Device)}' and parameter={parameterID}");
                    // An empty result means no row exists yet, and REPLACE without an id then adds
                    // a new row, since id is the table's only key. With an id, REPLACE deletes the
                    // old row and writes the new values under the same id.
                    if (idFromDevice == "")
                    {
                        SoftDatabase.RunQuery($@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                            string.Format(@"REPLACE INTO Devices(manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}' )", EscapeSql(Database), EscapeSql(Device),
                                EscapeSql(parameterValue), parameterID));
                    }
                    else
                    {
                        SoftDatabase.RunQuery($@"Data Source={_addressOfBases}/Parameters.sqlite3" + ";",
                            string.Format(@"REPLACE INTO Devices(id, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}')", idFromDevice,
                                EscapeSql(Database), EscapeSql(Device), EscapeSql(parameterValue), parameterID));
                    }

                }

                MessageBox.Show("Parameters saved", "Information", MessageBox.MessageBoxButton.OK);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Something went wrong! \n" + exception.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Shows only library files whose name contains the typed text, compared in upper case;
        /// empty text shows all. The list is not sorted, and the table and device lists stay
        /// unbound until a library is chosen again.
        /// </summary>
        private void TextBox_Find_Manufacturer_TextChanged(object? sender, TextChangedEventArgs e)
        {
            var filter = TextBox_Find_Manufacturer.Text;
            string[] files = Directory.GetFiles($@"{_addressOfBases}", $@"*.xml");
            Listbox_Base.Items.Clear();
            Listbox_Tables.ItemsSource = null;
            Listbox_Devices.ItemsSource = null;
            foreach (var file in files)
            {
                // Path.GetFileNameWithoutExtension strips the folder, so only the file name is
                // matched, not the whole path.
                if (Path.GetFileNameWithoutExtension(file.ToUpper()).Contains(filter.ToUpper()))
                {
                    Listbox_Base.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }


        }

        /// <summary>
        /// Filters the user tables of the current library by a substring of the name, with the same
        /// exclusions as FillDataComboBases. Nothing here catches errors, unlike the device search.
        /// </summary>
        private void TextBox_Find_Table_TextChanged(object? sender, TextChangedEventArgs e)
        {
            string filter = TextBox_Find_Table.Text;
            var list = new List<string>();
            using (var connection = new SqliteConnection($@"Data Source={_addressOfBases}/{Database}.xml"))
            {
                connection.Open();

                string sql = $@"
            SELECT name  
            FROM sqlite_master 
            WHERE type='table' 
              AND name NOT IN ('sqlite_sequence','Options','Options_Hard','Full_Table') 
              AND name LIKE @search 
            ORDER BY name";
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@search", $"%{filter}%");
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(reader.GetString(0));
                        }
                    }
                }
            }
            Listbox_Tables.ItemsSource = list;
        }
    }
}
