/*
 * Window for creating or editing a device's "hard option", with input and output connector rows on
 * two canvases, a live block preview, and saving to a SQLite file named after the manufacturer
 * with an .xml extension. The constructor that takes an option name loads the stored row, parses
 * its INs and OUTs strings into connectors and puts them on Canvas_IN and Canvas_OUT. The other
 * constructor clears the shared state and prepares a fixed number of empty rows. Edits to the name
 * or power redraw the preview by reading connectors back off the canvases. Saving serializes both
 * canvases, replaces any row with the same model and option name after the user confirms, inserts
 * the new row and marks the device as having hard options. Most fields are static, so every open
 * instance of this window shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElmeDor.SQLite;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Microsoft.Data.Sqlite;
using static ElmeDor.WPF.CanvasMethods;
using static ElmeDor.Additional.BlockCalculations;
using static ElmeDor.Additional.CanvasClass;

namespace ElmeDor
{
    public partial class HardOptions : Window
    {
        /// <summary>
        /// Display names of the connector layers; each constructor rebuilds it from the keys
        /// returned by CreateLayers.
        /// </summary>
        private static List<string> Layers = new List<string>();

        /// <summary>
        /// Per-row controls for the input side. Being static, they are shared by all windows, so
        /// the new-option constructor and the save handler clear them.
        /// </summary>
        private static List<ComboBox> Layer_Input = new List<ComboBox>();
        private static List<TextBox> Quantity_Input = new List<TextBox>();
        private static List<TextBox> Connector_Input = new List<TextBox>();
        private static List<TextBox> Description_Input = new List<TextBox>();
        private static List<Button> Button_Add_Input = new List<Button>();
        private static List<Button> Button_Delete_Input = new List<Button>();
        private static List<int> Offset_In_Counter = new List<int>();

        /// <summary>
        /// Output-side counterparts of the input row lists above, cleared at the same points.
        /// </summary>
        private static List<ComboBox> Layer_Output = new List<ComboBox>();
        private static List<TextBox> Quantity_Output = new List<TextBox>();
        private static List<TextBox> Connector_Output = new List<TextBox>();
        private static List<TextBox> Description_Output = new List<TextBox>();
        private static List<Button> Button_Add_Output = new List<Button>();
        private static List<Button> Button_Delete_Output = new List<Button>();
        private static List<int> Offset_Out_Counter = new List<int>();

        /// <summary>
        /// Cleared by the save handler together with the control lists.
        /// </summary>
        private static List<int> InsInfo = new List<int>();
        private static List<int> OutsInfo = new List<int>();

        private static string Database_local = "";
        private static string Table_local = "";

        /// <summary>
        /// Serialized connector strings built from the canvases when saving; an empty side is
        /// stored as "No".
        /// </summary>
        private static string INs = "";
        private static string OUTs = "";

        private static string _addressOfBases = "";
        private static string Layer_INs;
        private static string Layer_OUTs;
        private static int Offset_Int_Counter = 0;
        private static int Number;
        private static string Type;
        private static string Description;
        private static bool _optionsExists = false;
        private static double mmToInchValue = 0.039370078740157;
        private static int Offset_Int_Counter_Out = 0;
        /// <summary>
        /// Number of empty rows the new-option constructor prepares on each canvas.
        /// </summary>
        private static int _quantityOfStrings = 30;
        private static string _model;
        private static string _manufacturer;
        private static string _optName;
        /// <summary>
        /// Running totals of the leading counts parsed by Inputs and Outputs; each Divide method
        /// resets its own total before parsing.
        /// </summary>
        private static int SUM_INs = 0;
        private static int SUM_OUTs = 0;
        /// <summary>
        /// Per-entry results of INs_Info_Divide and OUTs_Info_Divide, appended in the order the
        /// entries appear; nothing here clears them.
        /// </summary>
        private static List<string> LIST_INs = new List<string>();
        private static List<string> LIST_OUTs = new List<string>();
        private static List<string> LIST_INs_Descr = new List<string>();
        private static List<string> LIST_OUTs_Descr = new List<string>();
        private static List<string> LIST_INS_Numbers = new List<string>();
        private static List<string> LIST_OUTS_Numbers = new List<string>();
        private static List<string> List_INs_Layers = new List<string>();
        private static List<string> List_OUTs_Layers = new List<string>();

        /// <summary>
        /// Both action buttons need an option name, so they are enabled only while TextBox_OptName
        /// holds text.
        /// </summary>
        private void SetButton()
        {
            if (TextBox_OptName.Text != "")
            {
                BTN_Add_To_Base.IsEnabled = true;
                BTN_Test_Block.IsEnabled = true;

            }
            else
            {
                BTN_Add_To_Base.IsEnabled = false;
                BTN_Test_Block.IsEnabled = false;
            }
        }


        /// <summary>
        /// Millimetres per inch; mmToInchValue above is its reciprocal.
        /// </summary>
        private double inchValue = 25.4;

        public HardOptions()
        {
            InitializeComponent();
            // Tunnel routing runs TextBox_Power_TextInput before the TextBox handles the text
            // itself, so setting Handled there stops rejected characters from being inserted.
            TextBox_Power.AddHandler(TextInputEvent, TextBox_Power_TextInput, RoutingStrategies.Tunnel);
        }

        /// <summary>
        /// Sets up a blank editor for a new option. Both buttons stay disabled until a name is
        /// typed, and Database is used both as the manufacturer and as the database file name under
        /// the folder given by _addressOfBases_From_Outer.
        /// </summary>
        public HardOptions(string Database, string Model, string Table, string _addressOfBases_From_Outer)
        {
            InitializeComponent();
            TextBox_Power.AddHandler(TextInputEvent, TextBox_Power_TextInput, RoutingStrategies.Tunnel);
            this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            BTN_Add_To_Base.IsEnabled = false;
            BTN_Test_Block.IsEnabled = false;
            _model = Model;
            _manufacturer = Database;




            // Layers is static and may still hold names from an earlier window, so it is cleared
            // before being rebuilt.
            Layers.Clear();
            Layers = CreateLayers(Layers).Keys.ToList();

            // Each canvas is prepared with _quantityOfStrings (30) rows before the counters and
            // row lists are reset.
            CanvasRedrawUC(_quantityOfStrings, Canvas_IN);
            CanvasRedrawUC(_quantityOfStrings, Canvas_OUT);
            Offset_Int_Counter = 0;
            Offset_Int_Counter_Out = 0;
            Offset_In_Counter.Clear();
            Offset_Out_Counter.Clear();



            Layer_Input.Clear();
            Quantity_Input.Clear();
            Connector_Input.Clear();
            Description_Input.Clear();

            Layer_Output.Clear();
            Quantity_Output.Clear();
            Connector_Output.Clear();
            Description_Output.Clear();

            _addressOfBases = _addressOfBases_From_Outer;
            Database_local = Database;
            Table_local = Table;


        }

        /// <summary>
        /// Opens an existing option for editing. The stored row is read, its connector strings are
        /// turned into connectors, and the name, power and comment boxes are filled. Both buttons
        /// end up enabled because the name box now holds the stored name.
        /// </summary>
        public HardOptions(string Database, string Model, string Table, string _addressOfBases_From_Outer, string optionName)
        {
            InitializeComponent();
            TextBox_Power.AddHandler(TextInputEvent, TextBox_Power_TextInput, RoutingStrategies.Tunnel);
            this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            _model = Model;
            _manufacturer = Database;
            _optName = optionName;

            Layers = CreateLayers(Layers).Keys.ToList();

            // <folder>/<Database>.xml, opened as a SQLite database.
            string HardQueryString = string.Format("Data Source={0};",
                    System.IO.Path.Combine(_addressOfBases_From_Outer, Database + ".xml"));

            // Reads the stored row for optionName from the manufacturer's database through the
            // connection string built above.
            Additional.HardOption hardOption = SQLiteMethods.GetHardOption(HardQueryString, Database, optionName);

            // The stored INs and OUTs strings are parsed into connector objects; a fresh empty
            // list is passed for each side.
            List<Additional.Connector> listIns = GetConnectors(hardOption.INs, new List<string>());
            List<Additional.Connector> listOuts = GetConnectors(hardOption.OUTs, new List<string>());

            // Both canvases get the same size, twice the longer side's count. For example, 3
            // inputs and 5 outputs give 10.
            int offset = listIns.Count > listOuts.Count ? listIns.Count * 2 : listOuts.Count * 2;
            CanvasRedrawUC(offset, Canvas_IN);
            CanvasRedrawUC(offset, Canvas_OUT);


            // Disabled first because setting TextBox_OptName.Text below raises TextChanged, and
            // SetButton enables or disables the buttons from the name.
            BTN_Add_To_Base.IsEnabled = false;
            BTN_Test_Block.IsEnabled = false;
            BTN_Add_To_Base.IsEnabled = false;
            BTN_Test_Block.IsEnabled = false;





            _addressOfBases = _addressOfBases_From_Outer;
            Database_local = Database;
            Table_local = Table;

            Layers = CreateLayers(Layers).Keys.ToList();

            // Setting these texts fires their TextChanged handlers, which call RefreshBlock and
            // draw the preview.
            TextBox_OptName.Text = hardOption.OptName;
            TextBox_Power.Text = hardOption.Power;
            Comment_TextBox.Text = hardOption.Comment;

            // Connectors are added only after the canvases were sized from the larger side, so
            // each side fits.
            CanvasAddConnector(listIns, Canvas_IN);
            CanvasAddConnector(listOuts, Canvas_OUT);

            // Re-enabled explicitly so a loaded option can be tested or saved again at once.
            BTN_Test_Block.IsEnabled = true;

            BTN_Add_To_Base.IsEnabled = true;









            return;

        }

        /// <summary>
        /// Parses a number written with either a comma or a dot as the decimal mark, e.g. "12,5"
        /// becomes "12.5" and parses to 12.5.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            // A comma is turned into a dot first, so it is never read as a thousands separator.
            value = value.Replace(",", ".");
            double result;

            // A fresh NumberFormatInfo makes the result independent of the user's culture; only
            // "." is the decimal separator.
            var provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";

            if (double.TryParse(value, System.Globalization.NumberStyles.Any, provider, out result))
                return result;
            else
                return result;

        }
        /// <summary>
        /// Fills blank fields so the power always parses and the saved comment is never empty:
        /// power becomes "0", comment becomes "No comments".
        /// </summary>
        private void DefaultInformation()
        {
            if (string.IsNullOrEmpty(TextBox_Power.Text))
            {
                TextBox_Power.Text = "0";

            }
            if (string.IsNullOrEmpty(Comment_TextBox.Text))
            {
                Comment_TextBox.Text = "No comments";
            }
        }

        /// <summary>
        /// Redraws the block preview. It reads the connectors currently on both canvases and builds
        /// a Device from the manufacturer, the option name and the parsed power. CanvasDraw then
        /// renders them into Block_Canvas_Create with an empty link list.
        /// </summary>
        public void RefreshBlock()
        {
            DefaultInformation();

            List<Additional.Connector> listIns = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_IN);
            List<Additional.Connector> listOuts = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_OUT);


            Additional.Device d = new Additional.Device();
            d.Manufacturer = Database_local;
            d.Model = TextBox_OptName.Text;
            d.Power = GetDouble(TextBox_Power.Text, 0);

            List<string> links = new List<string>();

            CanvasDraw(d, listIns, listOuts, Block_Canvas_Create, links);


        }
        /// <summary>
        /// Draws the same preview as RefreshBlock, on demand from the Test button.
        /// </summary>
        private void BTN_Test_Block_Click(object? sender, RoutedEventArgs e)
        {

            DefaultInformation();

            List<Additional.Connector> listIns = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_IN);
            List<Additional.Connector> listOuts = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_OUT);


            Additional.Device d = new Additional.Device();
            d.Manufacturer = Database_local;
            d.Model = TextBox_OptName.Text;
            d.Power = GetDouble(TextBox_Power.Text, 0);

            List<string> links = new List<string>();

            CanvasDraw(d, listIns, listOuts, Block_Canvas_Create, links);

            return;


        }
        /// <summary>
        /// Maps each layer display name to its short code. Every call returns a new dictionary; the
        /// constructors keep only its keys as the list of layer names.
        /// </summary>
        private Dictionary<string, string> CreateLayers(List<string> Layers)
        {
            Dictionary<string, string> Layer_2_Name = new Dictionary<string, string>();

            Layer_2_Name.Add("Digital Video", "VideoD");
            Layer_2_Name.Add("Analog Video", "VideoA");
            Layer_2_Name.Add("Digital Audio", "AudioD");
            Layer_2_Name.Add("Analog Audio", "AudioA");
            Layer_2_Name.Add("LAN", "LAN");
            Layer_2_Name.Add("Control", "CTRL");
            Layer_2_Name.Add("Syncronization", "Sync");
            Layer_2_Name.Add("Power", "PWR");
            Layer_2_Name.Add("Fiber", "Fibre");
            Layer_2_Name.Add("Data", "Data");
            Layer_2_Name.Add("PoE", "PoE");
            Layer_2_Name.Add("Radio Frequency", "RF");
            Layer_2_Name.Add("Hybrid", "Hybrid");
            Layer_2_Name.Add("Intercom", "Intercom");
            return Layer_2_Name;
        }

        /// <summary>
        /// Splits a stored INs string into entries separated by backslashes. Each entry is
        /// "Layer:Count_Type(Description". The layer goes into List_INs_Layers and the rest goes to
        /// Inputs.
        /// </summary>
        private void INs_Info_Divide(string INs)
        {
            string[] temp_words = INs.Split('\\');
            int count = 0;
            SUM_INs = 0;
            while (count < temp_words.Count())
            {
                var oo = temp_words[count];
                string[] temp_words_2 = oo.Split(':');
                Layer_INs = temp_words_2[0];
                List_INs_Layers.Add(Layer_INs);
                // A stored "No" has no ':' part, and Inputs would fail to index it. The check runs
                // after the layer is recorded, so for "No" the single entry "No" is added as a
                // layer and parsing stops.
                if (INs.Contains("No")) return;
                Inputs(temp_words_2);
                count += 1;
            }


        }

        /// <summary>
        /// Parses the part after the colon. For "LAN:2_RJ45(Ethernet)", temp_words[1] is
        /// "2_RJ45(Ethernet)": Number is 2 (added to SUM_INs), Type is "RJ45" and Description is
        /// "Ethernet)", keeping the trailing bracket. A non-numeric count makes Convert.ToInt32
        /// throw, and a missing '_' or '(' makes the indexing throw.
        /// </summary>
        private void Inputs(string[] temp_words)
        {
            var oo = temp_words[1];
            temp_words = oo.Split('_');
            Number = Convert.ToInt32(temp_words[0]);
            LIST_INS_Numbers.Add(Number.ToString());
            SUM_INs = SUM_INs + Number;
            oo = temp_words[1];
            temp_words = oo.Split('(');
            Type = temp_words[0];
            LIST_INs.Add(Type);
            Description = temp_words[1];
            LIST_INs_Descr.Add(Description);
        }
        /// <summary>
        /// Mirrors INs_Info_Divide for outputs, filling the OUTs lists and SUM_OUTs.
        /// </summary>
        private void OUTs_Info_Divide(string OUTs)
        {
            string[] temp_words = OUTs.Split('\\');
            int count = 0;
            SUM_OUTs = 0;
            while (count < temp_words.Count())
            {
                var oo = temp_words[count];
                string[] temp_words_2 = oo.Split(':');
                Layer_OUTs = temp_words_2[0];
                List_OUTs_Layers.Add(Layer_OUTs);
                if (OUTs.Contains("No")) return;
                Outputs(temp_words_2);
                count += 1;
            }


        }

        /// <summary>
        /// Same parsing as Inputs, writing to the output lists and SUM_OUTs.
        /// </summary>
        private void Outputs(string[] temp_words)
        {
            var oo = temp_words[1];
            temp_words = oo.Split('_');
            Number = Convert.ToInt32(temp_words[0]);
            LIST_OUTS_Numbers.Add(Number.ToString());
            SUM_OUTs = SUM_OUTs + Number;
            oo = temp_words[1];
            temp_words = oo.Split('(');
            Type = temp_words[0];
            LIST_OUTs.Add(Type);
            Description = temp_words[1];
            LIST_OUTs_Descr.Add(Description);


        }

        private void AddingToListIns()
        {


        }
        private void AddingToListOuts()
        {

        }

        /// <summary>
        /// Migrates the Options_Hard table when it has a column named "Height". The table is
        /// rebuilt with the column spelled "Heigth", which is the name the insert in
        /// BTN_Add_To_Base_Click writes to. If no such column exists, nothing changes.
        /// </summary>
        private void fixHeight()
        {
            List<string> cols = new List<string>();
            using (var cnn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";"))
            {
                cnn.Open();
                using (SqliteCommand cmd = cnn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard";
                    cmd.CommandType = System.Data.CommandType.Text;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        // Running "select *" only to read the column names from the reader; no
                        // rows are read.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            cols.Add(reader.GetName(i));
                        }
                    }
                }
                cnn.Close();
            }
            if (cols.Contains("Height"))
            {
                using (var cnn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";"))
                {
                    cnn.Open();
                    using (SqliteCommand cmd = cnn.CreateCommand())
                    {
                        // Foreign key enforcement is turned off while the table is dropped and
                        // recreated, and turned back on at the end.
                        cmd.CommandText = "PRAGMA foreign_keys = 0";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        // Copies all rows into a temporary table first, because SQLite cannot
                        // rename a column in place with this approach and the original is dropped
                        // next.
                        cmd.CommandText = "CREATE TABLE sqlitestudio_temp_table AS SELECT* FROM Options_Hard";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE Options_Hard";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        // New layout with an autoincrement ID and defaults of "No" for Manuf, Mod
                        // and Counter_Options and 0 for the measurements.
                        cmd.CommandText = @"CREATE TABLE Options_Hard(
                        ID INTEGER PRIMARY KEY AUTOINCREMENT,
                        Manufacturer STRING,
                    Model STRING,
                        Manuf STRING  DEFAULT[No],
                    Mod STRING  DEFAULT[No],
                    OptName STRING,
                        INs STRING,
                    OUTs STRING,
                        Comment STRING,
                    Width DOUBLE  DEFAULT 0,
                    Heigth DOUBLE  DEFAULT 0,
                    Depth DOUBLE  DEFAULT 0,
                    Power DOUBLE  DEFAULT 0,
                    Counter_Options STRING  DEFAULT[No]
                        );";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        // IDs are copied explicitly, so existing rows keep their IDs, and Height
                        // values move into Heigth.
                        cmd.CommandText = @"INSERT INTO Options_Hard(
                        ID,
                        Manufacturer,
                        Model,
                        Manuf,
                        Mod,
                        OptName,
                        INs,
                        OUTs,
                        Comment,
                        Width,
                        Heigth,
                        Depth,
                        Power,
                        Counter_Options
                    )
                    SELECT ID,
                        Manufacturer,
                        Model,
                        Manuf,
                        Mod,
                        OptName,
                        INs,
                        OUTs,
                        Comment,
                        Width,
                        Height,
                        Depth,
                        Power,
                        Counter_Options
                    FROM sqlitestudio_temp_table;";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DROP TABLE sqlitestudio_temp_table";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "PRAGMA foreign_keys = 1";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.ExecuteNonQuery();
                    }
                    cnn.Close();
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; null becomes an
        /// empty string. For example, A'B becomes A''B.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }


        /// <summary>
        /// Saves the option. Blank fields are defaulted, the table is migrated if needed, and both
        /// canvases are serialized. If a row with the same model and option name exists and the
        /// user agrees, it is deleted. Then the new row is inserted and the device rows are
        /// flagged. fixHeight and CheckIfDeviceExists run before the try block, so their exceptions
        /// are not caught by it.
        /// </summary>
        private async void BTN_Add_To_Base_Click(object? sender, RoutedEventArgs e)
        {
            var dict = CreateLayers(Layers);

            // Checking discription parameters
            if (string.IsNullOrEmpty(TextBox_Power.Text))
            {
                TextBox_Power.Text = "0";
            }
            if (string.IsNullOrEmpty(Comment_TextBox.Text))
            {
                Comment_TextBox.Text = "No comments";
            }
            // Runs before any insert, so the INSERT below can rely on the Heigth column.
            fixHeight();

            //Розкрываем входы в Canvas
            List<Additional.Connector> listIns = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_IN);
            // The canvas contents become the stored string that the editing constructor later
            // parses back into connectors.
            INs = GetConnectorsStringFromList(listIns);

            //Розкрываем выходы в Canvas
            List<Additional.Connector> listOuts = WPF.CanvasMethods.GetConnectorsFromCanvas(Canvas_OUT);
            OUTs = GetConnectorsStringFromList(listOuts);
            // Block is ready to add to database



            InsInfo.Clear();
            // Clears the shared row state so a later window starts from empty lists.
            OutsInfo.Clear();
            Layer_Input.Clear();
            Quantity_Input.Clear();
            Connector_Input.Clear();
            Description_Input.Clear();

            Layer_Output.Clear();
            Quantity_Output.Clear();
            Connector_Output.Clear();
            Description_Output.Clear();
            _optName = TextBox_OptName.Text;

            // Any non-zero count means a row with this model and option name exists; the name is
            // compared without regard to case.
            int count = CheckIfDeviceExists(_manufacturer, Table_local, _model, _optName);
            try
            {
                // Declining the overwrite returns before anything is written.
                if (count != 0)
                {
                    await MessageBox.Show("Hard Option " + _optName + " is already in database", "Information", MessageBox.MessageBoxButton.OK);
                    MessageBox.MessageBoxResult result = await MessageBox.Show("Do you really want to modify option?", "Information", MessageBox.MessageBoxButton.YesNo);
                    if (result == MessageBox.MessageBoxResult.No)
                    {
                        return;
                    }
                    else
                    {
                        using (var conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";"))
                        {
                            conn.Open();
                            using (SqliteCommand fmd = conn.CreateCommand())
                            {
                                // The delete matches on Model and OptName only, with the same
                                // case-insensitive name match as the existence check.
                                fmd.CommandText = @"DELETE FROM Options_Hard WHERE Model=@model AND OptName = @optName COLLATE NOCASE";
                                fmd.Parameters.AddWithValue("@model", _model ?? "");
                                fmd.Parameters.AddWithValue("@optName", _optName ?? "");
                                fmd.CommandType = System.Data.CommandType.Text;
                                fmd.ExecuteNonQuery();
                            }
                            conn.Close();
                        }

                    }
                }
                using (var conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";"))
                {
                    conn.Open();
                    using (SqliteCommand fmd = conn.CreateCommand())
                    {
                        // An empty side is stored as "No", the value the parsing methods treat as
                        // having no connectors.
                        if (INs.Equals(""))
                        {
                            INs = "No";
                        }
                        if (OUTs.Equals(""))
                        {
                            OUTs = "No";
                        }
                        // Manuf and Mod receive the same values as Manufacturer and Model, the
                        // measurements are stored as "0", and Power is stored as the text typed by
                        // the user.
                        fmd.CommandText = @"INSERT INTO Options_Hard (Manufacturer,Model,Comment,Manuf,Mod,OptName,INs,OUTs,Width,Heigth,Depth,Power,Counter_Options) VALUES (@manufacturer,@model,@comment,@manuf,@mod,@optName,@ins,@outs,@width,@heigth,@depth,@power,@counterOptions)";
                        fmd.Parameters.AddWithValue("@manufacturer", _manufacturer ?? "");
                        fmd.Parameters.AddWithValue("@model", _model ?? "");
                        fmd.Parameters.AddWithValue("@comment", Comment_TextBox.Text ?? "");
                        fmd.Parameters.AddWithValue("@manuf", _manufacturer ?? "");
                        fmd.Parameters.AddWithValue("@mod", _model ?? "");
                        fmd.Parameters.AddWithValue("@optName", _optName ?? "");
                        fmd.Parameters.AddWithValue("@ins", INs);
                        fmd.Parameters.AddWithValue("@outs", OUTs);
                        fmd.Parameters.AddWithValue("@width", "0");
                        fmd.Parameters.AddWithValue("@heigth", "0");
                        fmd.Parameters.AddWithValue("@depth", "0");
                        fmd.Parameters.AddWithValue("@power", TextBox_Power.Text ?? "");
                        fmd.Parameters.AddWithValue("@counterOptions", "No");
                        fmd.CommandType = System.Data.CommandType.Text;
                        fmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }

                // The flag is set just before the check, so both UPDATEs run after every
                // successful insert.
                _optionsExists = true;
                if (_optionsExists)
                {
                    // Table names cannot be bound as parameters, so the values are escaped with
                    // EscapeSqlValue and placed into the string. The same flag is set in the
                    // device's own table and in Full_Table, only for rows where User is 'Yes'.
                    SoftDatabase.RunQuery("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";",
                    string.Format("UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'",
                    EscapeSqlValue(Table_local), "Yes", EscapeSqlValue(Database_local), EscapeSqlValue(_model)));

                    SoftDatabase.RunQuery("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database_local + ".xml") + ";",
                    string.Format("UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'",
                    "Full_Table", "Yes", EscapeSqlValue(Database_local), EscapeSqlValue(_model)));
                }
                await MessageBox.Show(_optName + " was added to database", "Information", MessageBox.MessageBoxButton.OK);



            }
            catch (Exception)
            {
                // Any exception inside the try, from SQLite or a dialog, ends the save with this
                // message, and no rollback is attempted.
                await MessageBox.Show("Something is wrong with  hard option. Operation stopped.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }
            return;
        }


        /// <summary>
        /// Reports whether a save reached the flagging step in any window, since _optionsExists is
        /// static and never reset here.
        /// </summary>
        private bool ReturnOptionExists()
        {
            return _optionsExists;
        }

        /// <summary>
        /// Counts Options_Hard rows in the file named by Database whose Model equals Device and
        /// whose OptName matches OptName regardless of case.
        /// </summary>
        private int CheckIfDeviceExists(string Database, string Table, string Device, string OptName)
        {
            int count;

            using (var conn = new SqliteConnection("Data Source=" + System.IO.Path.Combine(_addressOfBases, Database + ".xml") + ";"))
            {
                conn.Open();
                using (SqliteCommand fmd = conn.CreateCommand())
                {
                    fmd.CommandText = @"SELECT count(*) FROM Options_Hard WHERE Model = @device AND OptName = @optName COLLATE NOCASE";
                    fmd.Parameters.AddWithValue("@device", Device ?? "");
                    fmd.Parameters.AddWithValue("@optName", OptName ?? "");
                    fmd.CommandType = System.Data.CommandType.Text;
                    // ExecuteScalar returns the single count(*) value, which Convert.ToInt32 turns
                    // into an int.
                    count = Convert.ToInt32(fmd.ExecuteScalar());
                    fmd.ExecuteNonQuery();
                }
                conn.Close();
            }
            return count;
        }
        private void TextBox_OptName_TextChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e)
        {
            SetButton();
            //For define mouse cursor position in textbox
            int i = TextBox_OptName.CaretIndex;
            // Setting Text raises TextChanged again. Once these characters are gone, the second
            // pass changes nothing, so the handler does not recurse further.
            TextBox_OptName.Text = TextBox_OptName.Text.Replace("?", "_");
            TextBox_OptName.Text = TextBox_OptName.Text.Replace("\"", "_");
            TextBox_OptName.Text = TextBox_OptName.Text.Replace("'", "_");
            TextBox_OptName.Text = TextBox_OptName.Text.Replace("|", "_");
            // Return mouse cursor position in textbox
            TextBox_OptName.CaretIndex = i;
            // Each replacement swaps one character for one, so the saved caret index still points
            // to the same spot before the preview is redrawn.
            RefreshBlock();
            return;
        }

        /// <summary>
        /// Normalizes the typed power through a shared helper, then updates the buttons and redraws
        /// the preview with the new power.
        /// </summary>
        private void TextBox_Power_TextChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e)
        {
            ZenvaVan.CreateDevice.NormalizeNumericText(TextBox_Power);
                        SetButton();
            RefreshBlock();
            return;
        }



        /// <summary>
        /// The comment does not affect the preview, so only the button state is updated.
        /// </summary>
        private void Comment_TextBox_TextChanged(object? sender, Avalonia.Controls.TextChangedEventArgs e)
        {
            SetButton();
            return;
        }

        /// <summary>
        /// Handled is set to true to reject any input that contains something other than digits and
        /// dots.
        /// </summary>
        private void TextBox_Power_TextInput(object? sender, TextInputEventArgs e)
        {
            e.Handled = !IsDigitsAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of characters other than digits and '.', so "12.5" is
        /// allowed and "1a" or "-3" is rejected.
        /// </summary>
        private static bool IsDigitsAllowed(string text)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Space keys are swallowed so no blank can be typed into the power box.
        /// </summary>
        private void TextBox_Power_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        /// <summary>
        /// Adds a new row to the input canvas through the shared canvas helper; the output button
        /// does the same for Canvas_OUT.
        /// </summary>
        private void AddInBTN_Click(object? sender, RoutedEventArgs e)
        {
            WPF.CanvasMethods.AddUCtoCanvas(Canvas_IN);
        }

        private void AddOutBTN_Click(object? sender, RoutedEventArgs e)
        {
            WPF.CanvasMethods.AddUCtoCanvas(Canvas_OUT);
        }

        /// <summary>
        /// Returns Canvas.Top of the child at index; an index outside Children throws, and a child
        /// with no Top set gives NaN.
        /// </summary>
        public double GetTopOnIndexHO(int index, Canvas canvas)
        {
            Control control = canvas.Children[index];
            double top = Canvas.GetTop(control);

            return top;
        }

    }
}
