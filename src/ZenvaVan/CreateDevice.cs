/*
 * A window form that collects a device's manufacturer, model, sysname, sizes, power, comment and
 * input/output connector rows, draws a preview block, and writes the device into a table of a
 * SQLite database file. The constructor fills the fields, either empty or from a given Device, and
 * sets the unit radio buttons from the application settings. Drawing is only allowed once the
 * initial flag is cleared. On save, the get* helpers turn sizes typed in inches into millimetres,
 * while _shownInInches lets untouched rounded sizes keep their stored millimetres. Saving searches
 * the database's tables for the model, replaces an existing row once the user agrees, inserts the
 * new row, copies options handed in from a duplicated device, and marks the row when options
 * exist.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ElmeDor;
using ElmeDor.Additional;
using ElmeDor.Classes;
using ElmeDor.SQLite;
using ElmeDor.UserControls;
using ElmeDor.WPF;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenvaVan
{
    /// <summary>
    /// Логика взаимодействия для CreateDevice.xaml
    /// </summary>
    public partial class CreateDevice : Window
    {/// <summary>
     /// Set default values for all textBoxes
     /// </summary>
        private void DefaultInformation()
        {
            if (String.IsNullOrEmpty(TextBox_Width.Text))
            { TextBox_Width.Text = "0"; }
            if (String.IsNullOrEmpty(TextBox_Depth.Text))
            { TextBox_Depth.Text = "0"; }
            if (String.IsNullOrEmpty(TextBox_Height.Text))
            { TextBox_Height.Text = "0"; }
            if (String.IsNullOrEmpty(TextBox_Power.Text))
            { TextBox_Power.Text = "0"; }
            if (String.IsNullOrEmpty(Comment_TextBox.Text))
            { Comment_TextBox.Text = "No comments"; }
        }
        /// <summary>
        /// Millimetres per inch, used by getWidth, getDepth and the width combo in metric mode; for
        /// example 10 inches gives 254 mm.
        /// </summary>
        private double inchValue = 25.4;
        // The stored device when its sizes are shown in rounded inches; a size left as shown keeps
        // the millimetres it had.
        private Device _shownInInches;
        /// <summary>
        /// Shared by all instances. While NormalizeNumericText or NormalizeQuantityText writes to a
        /// box, this flag makes nested calls return at once.
        /// </summary>
        private static bool _updatingNumericText;
        /// <summary>
        /// True only while the constructor fills the form. RefreshBlock and both combo
        /// SelectionChanged handlers return early while it is set, so filling ItemsSource and texts
        /// neither redraws nor overwrites the loaded sizes.
        /// </summary>
        private bool initial;
        /// <summary>
        /// Set from the soft options dialog once it closes.
        /// </summary>
        private bool _optionsExists;
        // The options of the device this one was duplicated from; "Add to database" stores them
        // under the new model.
        private List<HardOption> HardOptions;
        /// <summary>
        /// Soft options of the source device. They are written to the Options table under the new
        /// model, in the same way as HardOptions.
        /// </summary>
        private List<SoftOption> SoftOptions;

        public CreateDevice(string database, string table, string folder) : this(database, table, folder, null, null, null) { }

        public CreateDevice(string database, string table, string folder, Device dv) : this(database, table, folder, dv, null, null) { }

        /// <summary>
        /// With no device the form starts empty for a new device of this database; otherwise it
        /// is filled from dv, in the units chosen in the settings.
        /// </summary>
        public CreateDevice(string database, string table, string folder, Device dv, List<HardOption> hardOptions, List<SoftOption> softOptions)
        {
            // The component tree must exist before any TextBox, ComboBox or Canvas below is
            // touched.
            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            Database_local = database;
            Table_local = table;
            _addressOfBases = folder;
            HardOptions = hardOptions;
            SoftOptions = softOptions;

            // Set before the combos and text boxes are filled, so that their change handlers do
            // nothing until the form is complete.
            initial = true;
            widthComboBoxList.Clear();
            heightComboBoxList.Clear();
            // Width offers 19", 10", 8", 6" and 3"; height offers 1U to 20U. The combos get ToList
            // copies of these lists.
            fillWidthComboBox(widthComboBoxList);
            fillHeightComboBox(heightComboBoxList);
            Width_ComboBox.ItemsSource = widthComboBoxList.ToList();
            Height_ComboBox.ItemsSource = heightComboBoxList.ToList();
            // Inch mode applies only when the setting is exactly "Inches"; any other value shows
            // the form in metric.
            bool inches = ApplicationSettingsManager.Current.SystemSettings == "Inches";
            Inches_RBTN.IsChecked = inches;
            Metric_RBTN.IsChecked = !inches;

            if (dv == null)
            {
                // A new device starts with the database name as manufacturer and
                // _quantityOfStrings empty connector rows on each canvas.
                TextBox_ShortName.Text = database;
                CanvasMethods.CanvasRedrawUC(_quantityOfStrings, Canvas_IN);
                CanvasMethods.CanvasRedrawUC(_quantityOfStrings, Canvas_OUT);
                // The option windows and the synchronization need the saved device.
                AddSoft_BTN.IsEnabled = false;
                AddHard_BTN.IsEnabled = false;
                Button_Base_Import.IsEnabled = false;
            }
            else
            {
                TextBox_ShortName.Text = dv.Manufacturer;
                TextBox_ShortModel.Text = dv.Model;
                TextBox_Sysname.Text = dv.Sysname;
                // The device is kept only in inch mode, so that UnchangedSize can tell whether a
                // rounded size was left as shown.
                _shownInInches = inches ? dv : null;
                // Width and depth are converted with mmToInchValue, height with
                // anotherMmToInchValue; in metric mode the stored strings are shown unchanged.
                TextBox_Width.Text = inches ? ToInches(dv.Width, mmToInchValue) : dv.Width;
                TextBox_Height.Text = inches ? ToInches(dv.Height, anotherMmToInchValue) : dv.Height;
                TextBox_Depth.Text = inches ? ToInches(dv.Depth, mmToInchValue) : dv.Depth;
                // Invariant culture gives a point as the decimal sign, which matches
                // NormalizeNumericText turning commas into points.
                TextBox_Power.Text = dv.Power.ToString(CultureInfo.InvariantCulture);
                Comment_TextBox.Text = dv.Comment;
                List<Connector> listIns = BlockCalculations.GetConnectors(dv.INs, new List<string>());
                List<Connector> listOuts = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
                // Both canvases get the same number of rows: twice the larger connector count, but
                // never fewer than _quantityOfStrings. With 3 inputs and 5 outputs that is 10
                // rows, unless _quantityOfStrings is larger.
                int rows = Math.Max(_quantityOfStrings, Math.Max(listIns.Count, listOuts.Count) * 2);
                CanvasMethods.CanvasRedrawUC(rows, Canvas_IN);
                CanvasMethods.CanvasRedrawUC(rows, Canvas_OUT);
                CanvasMethods.CanvasAddConnector(listIns, Canvas_IN);
                CanvasMethods.CanvasAddConnector(listOuts, Canvas_OUT);
            }
            // Cleared before ParametersLoad and RefreshBlock, because RefreshBlock does nothing
            // while initial is true.
            initial = false;
            ParametersLoad();
            RefreshBlock();
            SetButton();
        }

        /// <summary>
        /// Parses the millimetre string with GetDouble, passing "0" for null, multiplies it by
        /// factor and rounds to two decimals in invariant culture. This is the same text the
        /// constructor puts in the box.
        /// </summary>
        private static string ToInches(string mm, double factor) =>
            Math.Round(ElmeDor.HardOptions.GetDouble(mm ?? "0", 0) * factor, 2).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the stored millimetres when the form was opened in inches and the box still
        /// holds exactly the text ToInches made from them. Otherwise it returns null and the caller
        /// converts the typed value. Without this, a saved size would drift after each open and
        /// save, since the two-decimal inch value converted back rarely gives the original
        /// millimetres.
        /// </summary>
        private string UnchangedSize(TextBox box, string mm, double factor) =>
            _shownInInches != null && box.Text == ToInches(mm, factor) ? mm : null;

        /// <summary>
        /// The device as the form describes it, sizes in millimetres; the connector strings are
        /// left empty for the caller.
        /// </summary>
        private Device GetDeviceInfo()
        {
            return new Device
            {
                Manufacturer = TextBox_ShortName.Text ?? "",
                Model = getModel() ?? "",
                Sysname = TextBox_Sysname.Text ?? "",
                Width = getWidth(),
                Height = getHeight(),
                Depth = getDepth(),
                Power = ElmeDor.HardOptions.GetDouble(getPower() ?? "0", 0),
                Comment = getComment() ?? "",
                INs = "",
                OUTs = "",
                SoftOptions = "No",
                HardOptions = "No",
            };
        }

        /// <summary>
        /// Draws the form's device from the current connector rows.
        /// </summary>
        public void RefreshBlock()
        {
            // Skips drawing while the constructor runs or before the canvas exists. The preview
            // uses the database name as manufacturer, not the text box.
            if (initial || Block_Canvas_Create == null) return;
            List<Connector> listIns = CanvasMethods.GetConnectorsFromCanvas(Canvas_IN);
            List<Connector> listOuts = CanvasMethods.GetConnectorsFromCanvas(Canvas_OUT);
            Device d = new Device
            {
                Manufacturer = Database_local,
                Model = getModel(),
                Sysname = TextBox_Sysname.Text,
                Power = ElmeDor.HardOptions.GetDouble(TextBox_Power.Text ?? "", 0),
            };
            CanvasClass.CanvasDraw(d, listIns, listOuts, Block_Canvas_Create, new List<string>());
        }

        private void BTN_Test_Block_Click(object sender, RoutedEventArgs e)
        {
            // Empty fields get their defaults before the preview is drawn.
            DefaultInformation();
            RefreshBlock();
        }

        private async void BTN_Add_To_Base_Click(object sender, RoutedEventArgs e)//add device to the database
        {
            // Defaults first, so that an empty size is stored as "0" instead of failing the number
            // check.
            DefaultInformation();
            Device dv;
            try
            {
                dv = GetDeviceInfo();
                // A size must be a number in either unit: "1..2" or a lone "." is refused.
                foreach (string size in new[] { dv.Width, dv.Height, dv.Depth })
                    Convert.ToDouble(size, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                await MessageBox.Show("Width, height and depth must be numbers.", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }
            // The connector rows of each canvas are turned into the string form stored in the INs
            // and OUTs columns.
            List<Connector> listIns = CanvasMethods.GetConnectorsFromCanvas(Canvas_IN);
            dv.INs = BlockCalculations.GetConnectorsStringFromList(listIns);
            List<Connector> listOuts = CanvasMethods.GetConnectorsFromCanvas(Canvas_OUT);
            dv.OUTs = BlockCalculations.GetConnectorsStringFromList(listOuts);
            // Lists the table names of the database file except sqlite_sequence and the option,
            // backup, parameter and full tables, sorted by name. Each remaining table is searched
            // for the model.
            string command = "SELECT name  FROM sqlite_master WHERE type='table' AND name IS NOT 'sqlite_sequence' AND name IS NOT 'Options' AND name IS NOT 'Options_Hard' AND name IS NOT 'Full_Table' AND name IS NOT 'Options_Backup' AND name IS NOT 'Parameters' AND name IS NOT 'OptionsHard_Backup' ORDER BY name";
            string whatToParse = "name";
            List<string> _tables = SQLiteMethods.ReturnList(_addressOfBases, Database_local, command, whatToParse);
            List<string> tables= new List<string>();
            // Collects every listed table that already holds a device with this model, in name
            // order.
            foreach (string table in  _tables)
            {
                bool exists = SQLiteMethods.CheckIfDeviceExistsInTable(_addressOfBases, Database_local, table, dv.Model);
                if (exists)
                {
                    tables.Add(table);
                }
            }
            try
            {
                // The model is already in this form's table: two messages are shown, and on Yes
                // the old row is removed so the insert below replaces it.
                if (tables.Contains(Table_local))
                {
                    await MessageBox.Show("The device " + getModel().ToString() + " is already in the Database", "Information", MessageBox.MessageBoxButton.OK);
                    MessageBox.MessageBoxResult result = await MessageBox.Show("Do you really want to modify " + getModel().ToString() + "?", "Information", MessageBox.MessageBoxButton.YesNo);
                    if (result == MessageBox.MessageBoxResult.No)
                    {
                        return;
                    }
                    SQLiteMethods.RemoveDeviceFromTable(_addressOfBases, Database_local, Table_local, getModel().ToString());
                }
                //other table
                else if (!tables.Contains(Table_local) && tables.Count>0)
                {
                    // If the model is in several other tables, only the first by name is offered
                    // and removed. Any other copies stay where they are.
                    MessageBox.MessageBoxResult result = await MessageBox.Show($"This device is in another table {tables.ElementAt(0)}. Do you want to modify it?", "Information", MessageBox.MessageBoxButton.YesNo);
                    if (result == MessageBox.MessageBoxResult.No)
                    {
                        return;
                    }
                    SQLiteMethods.RemoveDeviceFromTable(_addressOfBases, Database_local, tables.ElementAt(0), getModel().ToString());
                }
                // The insert is reached after a removal agreed by the user, or when no listed
                // table holds the model.
                SQLiteMethods.InsertDeviceToTable(_addressOfBases, Database_local, Table_local, dv);
                // Options passed in from a duplicated device are given the new model name and
                // inserted into Options_Hard, one connection per option. Width, Heigth and Depth
                // are stored as "0", Counter_Options as "No", and Manufacturer and Model are
                // written a second time into Manuf and Mod.
                if (HardOptions != null && HardOptions.Count > 0)
                {
                    foreach (HardOption option in HardOptions)
                    {
                        option.Model = dv.Model;
                        using (SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(_addressOfBases, Database_local + ".xml") + ";"))
                        {
                            conn.Open();
                            using (SqliteCommand comm = conn.CreateCommand())
                            {
                                comm.CommandText = "INSERT INTO Options_Hard (Manufacturer,Model,Comment,Manuf,Mod,OptName,INs,OUTs,Width,Heigth,Depth,Power,Counter_Options) VALUES (@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12)";
                                object[] values = { option.Manufacturer, option.Model, option.Comment, option.Manufacturer, option.Model, option.OptName, option.INs, option.OUTs, "0", "0", "0", option.Power, "No" };
                                // Parameters @p0 to @p12 follow the order of values; a null value
                                // is stored as an empty string.
                                for (int i = 0; i < values.Length; i++)
                                    comm.Parameters.AddWithValue("@p" + i, values[i]?.ToString() ?? string.Empty);
                                comm.CommandType = System.Data.CommandType.Text;
                                comm.ExecuteNonQuery();
                            }
                            conn.Close();
                        }
                    }
                }
                if (SoftOptions != null && SoftOptions.Count > 0)
                {
                    foreach (SoftOption option in SoftOptions)
                    {
                        option.Model = dv.Model;
                        string connectionString = "Data Source=" + Path.Combine(_addressOfBases, Database_local + ".xml") + ";";
                        // Single quotes in each value are doubled before they are placed inside
                        // the quoted literals of the SQL text.
                        string base_string = "INSERT INTO '{0}' (Manufacturer, Model, OptName, Comment, Counter_Options) VALUES ('{1}','{2}','{3}','{4}','{5}')";
                        SoftDatabase.RunQuery(connectionString, String.Format(base_string, "Options", option.Manufacturer?.Replace("'", "''"), option.Model?.Replace("'", "''"), option.OptName?.Replace("'", "''"), option.Comment?.Replace("'", "''"), "No"));
                    }
                }
                string connection = String.Format("Data Source=" + Path.Combine(_addressOfBases, Database_local + ".xml") + ";");
                // Reads back the options stored for this manufacturer and model, including any
                // that were there before this save.
                string hardCommand = String.Format("select * from Options_Hard WHERE Manufacturer='{0}' and Model='{1}'",Database_local, getModel().ToString());
                List<HardOption> hoT = SQLiteMethods.GetHardOptions(connection, hardCommand);
                string softCommand = String.Format("select * from Options WHERE Manufacturer='{0}' and Model='{1}'", Database_local, getModel().ToString());
                List<SoftOption> soT = SQLiteMethods.GetSoftOptions(connection, softCommand);
                // When soft options exist, the table row's Options column is set to "Yes", but
                // only for rows whose User column is 'Yes'.
                if (soT.Count > 0)
                {
                    string connectionString = "Data Source=" + Path.Combine(_addressOfBases, Database_local + ".xml") + ";";
                    string base_string = "UPDATE '{0}' SET Options = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'";
                    SoftDatabase.RunQuery(connectionString, String.Format(base_string, Table_local, "Yes", Database_local, getModel()));
                }
                // The same marking applies to Options_Hard when hard options exist.
                if (hoT.Count > 0)
                {
                    string connectionString = "Data Source=" + Path.Combine(_addressOfBases, Database_local + ".xml") + ";";
                    string base_string = "UPDATE '{0}' SET Options_Hard = '{1}' WHERE Manufacturer = '{2}' AND Model = '{3}' AND User = 'Yes'";
                    SoftDatabase.RunQuery(connectionString, String.Format(base_string, Table_local, "Yes", Database_local, getModel()));
                }
                ElmeDor.MessageBox.Show(Database_local + " " + getModel().ToString() + " was added to database", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);

                // The device now exists in the database, so the option windows and the
                // synchronization can be used.
                AddSoft_BTN.IsEnabled = true;
                AddHard_BTN.IsEnabled = true;
                Button_Base_Import.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Any failure in the database steps is shown as a message, and the window closes.
                ElmeDor.MessageBox.Show(ex.Message, "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
                Close();
            }
        }

        private string getModel()
        {
            return TextBox_ShortModel.Text;
        }
        private string getWidth()
        {
            // A size left as shown in inches keeps its stored millimetres. Otherwise, in inch mode
            // exactly "19" gives 483 instead of 19 × 25.4 = 482.6, and any other value is
            // multiplied by 25.4, so "10" gives "254". Metric text is returned as typed.
            if (UnchangedSize(TextBox_Width, _shownInInches?.Width, mmToInchValue) is string width) return width;
            if (Inches_RBTN.IsChecked == true & TextBox_Width.Text == "19")
            {
                return 483.ToString();
            }
            else if (Inches_RBTN.IsChecked == true & TextBox_Width.Text != "19")
            {
                // ToString uses the current culture, so any decimal comma is replaced to keep a
                // point in the stored value.
                return (Convert.ToDouble(TextBox_Width.Text, CultureInfo.InvariantCulture) * inchValue).ToString().Replace(",", ".");
            }
            else
            {
                return TextBox_Width.Text;
            }
        }
        private string getHeight()
        {
            // Height in inches is converted with anotherInchValue, unlike width and depth.
            if (UnchangedSize(TextBox_Height, _shownInInches?.Height, anotherMmToInchValue) is string height) return height;
            if (Metric_RBTN.IsChecked == true)
            { return TextBox_Height.Text; }
            else
                return (Convert.ToDouble(TextBox_Height.Text, CultureInfo.InvariantCulture) * anotherInchValue).ToString().Replace(",", ".");

        }
        private string getDepth()
        {
            // Depth follows the same rule as width but has no special value; in inch mode "2"
            // gives "50.8".
            if (UnchangedSize(TextBox_Depth, _shownInInches?.Depth, mmToInchValue) is string depth) return depth;
            if (Inches_RBTN.IsChecked == true)
            {
                return (Convert.ToDouble(TextBox_Depth.Text, CultureInfo.InvariantCulture) * inchValue).ToString().Replace(",", ".");
            }
            else
                return TextBox_Depth.Text;
        }
        private string getPower()
        {
            return TextBox_Power.Text;
        }
        private string getComment()
        {
            return Comment_TextBox.Text;
        }

        private void TextBox_ShortName_TextInput(object sender, TextInputEventArgs e)
        {
        }

        private void TextBox_ShortName_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void MarkHandled(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }
        private void SetButton()
        {
            // Both buttons are enabled only when manufacturer, model and sysname are all
            // non-empty.
            BTN_Add_To_Base.IsEnabled = (!String.IsNullOrEmpty(TextBox_ShortName.Text) && !String.IsNullOrEmpty(TextBox_ShortModel.Text) && !String.IsNullOrEmpty(TextBox_Sysname.Text));
            BTN_Test_Block.IsEnabled=(!String.IsNullOrEmpty(TextBox_ShortName.Text) && !String.IsNullOrEmpty(TextBox_ShortModel.Text) && !String.IsNullOrEmpty(TextBox_Sysname.Text));
        }

        private void TextBox_ShortName_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();

            // Assigning Text moves the caret, so its position is saved and restored. Question
            // marks, double quotes, single quotes and pipes each become underscores, and the
            // length does not change.
            int caret = TextBox_ShortName.CaretIndex;
            TextBox_ShortName.Text = TextBox_ShortName.Text.Replace("?", "_");
            TextBox_ShortName.Text = TextBox_ShortName.Text.Replace("\"", "_");
            TextBox_ShortName.Text = TextBox_ShortName.Text.Replace("'", "_");
            TextBox_ShortName.Text = TextBox_ShortName.Text.Replace("|", "_");
            TextBox_ShortName.CaretIndex = caret;
        }

        private void TextBox_ShortModel_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
            int caret = TextBox_ShortModel.CaretIndex;
            TextBox_ShortModel.Text = TextBox_ShortModel.Text.Replace("?", "_");
            TextBox_ShortModel.Text = TextBox_ShortModel.Text.Replace("\"", "_");
            TextBox_ShortModel.Text = TextBox_ShortModel.Text.Replace("'", "_");
            TextBox_ShortModel.Text = TextBox_ShortModel.Text.Replace("|", "_");
            TextBox_ShortModel.CaretIndex = caret;
            // The model is part of the preview and of the parameters, so both are refreshed after
            // each edit.
            RefreshBlock();
            ParametersLoad();
        }

        private void TextBox_Sysname_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetButton();
            int caret = TextBox_Sysname.CaretIndex;
            TextBox_Sysname.Text = TextBox_Sysname.Text.Replace("?", "_");
            TextBox_Sysname.Text = TextBox_Sysname.Text.Replace("\"", "_");
            TextBox_Sysname.Text = TextBox_Sysname.Text.Replace("'", "_");
            TextBox_Sysname.Text = TextBox_Sysname.Text.Replace("|", "_");
            TextBox_Sysname.CaretIndex = caret;
            // The sysname is shown in the preview block.
            RefreshBlock();
        }

        /// <summary>
        /// Метод который лишь пропускает то что нам надо (числа, точку и запятую)
        /// </summary>
        public static void NormalizeNumericText(TextBox tb)
        {
            // Keeps only digits, points and commas, then turns commas into points; for example
            // "1,5 mm" becomes "1.5". Text is written back only when it changed, and the caret
            // then goes to the end.
            if (_updatingNumericText) return;

            // Текст может быть null — защита
            string raw = tb.Text ?? string.Empty;

            // Оставляем только цифры и ',', '.'
            var filtered = new string(raw.Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray());

            // Унифицируем: запятые → точки
            filtered = filtered.Replace(",", "."); 
            if (tb.Text != filtered)
            {
                _updatingNumericText = true;
                tb.Text = filtered;
                tb.CaretIndex = tb.Text.Length;
                _updatingNumericText = false;
            }
        }
        public static void NormalizeQuantityText(TextBox tb)
        {
            if (_updatingNumericText) return;

            // Текст может быть null — защита
            string raw = tb.Text ?? string.Empty;

            // Keeps digits and minus signs only, so "-3a" becomes "-3". Like NormalizeNumericText,
            // it writes only on change and uses the same static guard.
            var filtered = new string(raw.Where(c => char.IsDigit(c) || c=='-').ToArray());
          
            if (tb.Text != filtered)
            {
                _updatingNumericText = true;
                tb.Text = filtered;
                tb.CaretIndex = tb.Text.Length;
                _updatingNumericText = false;
            }
        }
        private void TextBox_Width_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Filters characters that get past the TextInput check, which blocks only typed input.
            NormalizeNumericText(TextBox_Width);
            SetButton();
        }

        private void TextBox_Height_TextChanged(object sender, TextChangedEventArgs e)
        {
            NormalizeNumericText(TextBox_Height);
            SetButton();
        }

        private void TextBox_Depth_TextChanged(object sender, TextChangedEventArgs e)
        {
            NormalizeNumericText(TextBox_Depth);
            SetButton();
        }

        private void TextBox_Power_TextChanged(object sender, TextChangedEventArgs e)
        {
            NormalizeNumericText(TextBox_Power);
            SetButton();
            // Power is drawn in the preview, so it redraws as well.
            RefreshBlock();
        }

        private void Comment_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string selected = Comment_TextBox.SelectedText;
            if (String.IsNullOrEmpty(selected))
            {
                Comment_TextBox.SelectedText = String.Empty;
            }
            SetButton();
            var _tb = (TextBox)sender;
            // The comment's surrounding Border turns yellow from 101 to 199 characters and red
            // from 200 on; at 100 or fewer its background is cleared.
            if (_tb.Text.Length > 100 & _tb.Text.Length < 200)
                ((_tb.Parent as Border)).Background = Avalonia.Media.Brushes.Yellow;
            else if (_tb.Text.Length >= 200)
                ((_tb.Parent as Border)).Background = Avalonia.Media.Brushes.Red;
            else
                ((_tb.Parent as Border)).ClearValue(Border.BackgroundProperty);
        }
        /// <summary>
        /// Raised before the window closes, so a listener can reload its list.
        /// </summary>
        public event EventHandler CreateDeviceRefreshListBox; /// <summary>
        /// метод для обновления ListBox
        /// </summary>
        private void deleteProfile_SubmitClicked(object sender, EventArgs e)
        {
            CreateDeviceRefreshListBox?.Invoke(this, new EventArgs());
            this.Close();
        }

        private void TextBox_ShortModel_TextInput(object sender, TextInputEventArgs e)
        {
        }

        private void TextBox_Sysname_TextInput(object sender, TextInputEventArgs e)
        {
        }

        private void Comment_TextBox_TextInput(object sender, TextInputEventArgs e)
        {
        }

        /// <summary>
        /// True when the text holds only digits and points, including empty text. Typed commas are
        /// therefore refused here.
        /// </summary>
        private static bool IsDigitsAllowed(string text)
        {
            var r = new Regex(@"[^0-9.]+");
            return !r.IsMatch(text);
        }

        private void TextBox_Width_TextInput(object sender, TextInputEventArgs e)
        {
            // Marking the event handled drops input that holds any other character.
            e.Handled = !IsDigitsAllowed(e.Text);
        }

        private void TextBox_Height_TextInput(object sender, TextInputEventArgs e)

        {
            e.Handled = !IsDigitsAllowed(e.Text);
        }

        private void TextBox_Depth_TextInput(object sender, TextInputEventArgs e)

        {
            e.Handled = !IsDigitsAllowed(e.Text);
        }
        private void TextBox_Power_TextInput(object sender, TextInputEventArgs e)

        {
            e.Handled = !IsDigitsAllowed(e.Text);
        }

        private void TextBox_ShortModel_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TextBox_Sysname_KeyDown(object sender, KeyEventArgs e)
        {
            // Space is swallowed in the sysname and in each numeric box.
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void TextBox_Width_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void TextBox_Height_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void TextBox_Depth_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void TextBox_Power_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space) e.Handled = true;
        }

        private void Comment_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // While text is selected, any key first deletes the selection.
            string selected = Comment_TextBox.SelectedText;
            if (!String.IsNullOrEmpty(selected))
            {
                Comment_TextBox.SelectedText = String.Empty;
            }
        }

        private async void AddSoft_BTN_Click(object sender, RoutedEventArgs e)
        {
            // Opens the soft options of this model as a dialog and, once it closes, records
            // whether options exist.
            ElmeDor.SoftOptions softOptions = new SoftOptions(Database_local, Table_local, getModel(), _addressOfBases);
            await softOptions.ShowDialog(this);
            _optionsExists = softOptions.ReturnIfOptionsExist();
        }

        private void Inches_RBTN_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Metric_RBTN_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void Inches_RBTN_Click(object sender, RoutedEventArgs e)
        {
            // Only the saved setting changes. Field values are not converted; the constructor
            // reads the new unit the next time the window opens.
            ApplicationSettingsManager.Current.SystemSettings = "Inches";
            ApplicationSettingsManager.Save();
            ElmeDor.MessageBox.Show("Please close this window to apply the changes.", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
        }

        private void Metric_RBTN_Click(object sender, RoutedEventArgs e)
        {
            ApplicationSettingsManager.Current.SystemSettings = "Metric";
            ApplicationSettingsManager.Save();
            ElmeDor.MessageBox.Show("Please close this window to apply the changes.", "Information", ElmeDor.MessageBox.MessageBoxButton.OK);
        }

        private void AddHard_BTN_Click(object sender, RoutedEventArgs e)
        {
            // Opens the hard option window for this model as a dialog owned by this window.
            ShowHardOptions optionsWindow = new ShowHardOptions(Database_local, getModel(), Table_local, _addressOfBases);
            optionsWindow.ShowDialog(this);
        }

        private void Height_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initial == true)
            {
                return;
            }
            try
            {
                if (Metric_RBTN.IsChecked==true)
                {
                    // "3U" is split at "U" to give 3; metric gives 44 × 3 = 132 mm, inches give 3
                    // × 1.75 = 5.25. Any exception, such as no selection, leaves the field
                    // unchanged.
                    double units = Convert.ToDouble(((Height_ComboBox.SelectedItem).ToString().Split(new string[] { "U" }, StringSplitOptions.None)).ElementAt(0));
                    TextBox_Height.Text = (44 * units).ToString();
                }
                else
                {
                    double units = Convert.ToDouble(((Height_ComboBox.SelectedItem).ToString().Split(new string[] { "U" }, StringSplitOptions.None)).ElementAt(0));
                    TextBox_Height.Text = (units * 1.75).ToString();

                }

            }
            catch (Exception)
            {

            }
        }

        private void Width_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initial == true)
            {
                return;
            }
            try
            {
                if (Metric_RBTN.IsChecked == true)
                {
                    // "19\"" is split at the quote to give 19; metric gives Math.Round(25.4 × 19)
                    // = 483. Inch mode writes "19", which getWidth also maps to 483.
                    double inches = Convert.ToDouble(((Width_ComboBox.SelectedItem).ToString().Split(new string[] { "\"" }, StringSplitOptions.None)).ElementAt(0));
                    TextBox_Width.Text = Math.Round(inchValue * inches).ToString();
                }
                else
                {
                    double inches = Convert.ToDouble(((Width_ComboBox.SelectedItem).ToString().Split(new string[] { "\"" }, StringSplitOptions.None)).ElementAt(0));
                    TextBox_Width.Text = inches.ToString();

                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The order of the list is the order shown in the width combo.
        /// </summary>
        private void fillWidthComboBox(List<string> list)
        {
                list.Add("19\"");
                list.Add("10\"");
                list.Add("8\"");
                list.Add("6\"");
                list.Add("3\"");
        }
        /// <summary>
        /// One entry per rack unit from 1U to 20U; the height handler reads the number in front of
        /// "U".
        /// </summary>
        private void fillHeightComboBox(List<string> list)
        {
                list.Add("1U");
                list.Add("2U");
                list.Add("3U");
                list.Add("4U");
                list.Add("5U");
                list.Add("6U");
                list.Add("7U");
                list.Add("8U");
                list.Add("9U");
                list.Add("10U");
                list.Add("11U");
                list.Add("12U");
                list.Add("13U");
                list.Add("14U");
                list.Add("15U");
                list.Add("16U");
                list.Add("17U");
                list.Add("18U");
                list.Add("19U");
                list.Add("20U");
        }
      

        private void AddInBTN_Click(object sender, RoutedEventArgs e)
        {
            // Appends one connector row to the input canvas; the next preview or save reads it
            // through GetConnectorsFromCanvas.
            CanvasMethods.AddUCtoCanvas(Canvas_IN);
        }

        private void AddOutBTN_Click(object sender, RoutedEventArgs e)
        {
            // Appends one connector row to the output canvas, in the same way as the input button.
            CanvasMethods.AddUCtoCanvas(Canvas_OUT);
        }
        public void NewSetTop(double i)
        {
        }
        public double GetTopOnIndex(int index, Canvas canvas)
        {
            // Reads the top offset of the row at index on its canvas; an index outside Children
            // throws.
            var ctrl = canvas.Children[index];
            var top = Canvas.GetTop(ctrl);
            return top;
        }
    }
}
