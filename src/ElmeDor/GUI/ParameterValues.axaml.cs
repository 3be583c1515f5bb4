/*
 * Shows one editable row for each parameter name in the Parameters table, for one manufacturer and
 * model. Each row is filled with any value already stored in the Devices table of
 * Parameters.sqlite3 in the given folder. The constructor makes sure the Devices table exists,
 * reads this device's rows once and matches each name through FindValue. SubmitBTN_Click walks the
 * rows, finds the parameter and device row ids, writes one Devices row per parameter and closes
 * the window.
 */
using ElmeDor.Classes;
using ElmeDor.GUI;
using ElmeDor.UserControls;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeDor.GUI
{
    public partial class ParameterValues : Window
    {
        /// <summary>
        /// Folder holding Parameters.sqlite3, kept with the device identity so the submit handler
        /// writes to the same rows the constructor read.
        /// </summary>
        string addressOfBases;
        string manufacturer;
        string model;
        public ParameterValues(string addressOfBases, string Manufacturer, string Model)
        {
            InitializeComponent();

            // Устанавливаем тему
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            this.addressOfBases = addressOfBases;
            this.manufacturer = Manufacturer;
            this.model = Model;

            ManufacturerLabel.Content = Manufacturer + " " + Model;

            SoftDatabase.RunQuery($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}",
                $"CREATE TABLE IF NOT EXISTS Devices ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer STRING, model STRING, value STRING, parameter INTEGER, FOREIGN KEY(parameter) REFERENCES Parameters(id))");

            // Stored rows for this device, read once here and then searched for each name by
            // FindValue.
            List<Parameter> parameters = SoftDatabase.ReturnParameters($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}",
                $"SELECT * FROM Devices WHERE manufacturer='{EscapeSql(Manufacturer)}' AND model='{EscapeSql(Model)}'");

            List<string> parameterNames = SoftDatabase.ReturnList($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}", "SELECT * FROM Parameters", "parameter");

            int count = 0;
            // Each name gets a 30-pixel row and the canvas grows by the same amount, so the third
            // name (count 2) sits at top 60.
            foreach (string name in parameterNames)
            {
                MainCanvas.Height += 30;

                Value value = new Value(name, FindValue(name, parameters));

                MainCanvas.Children.Add(value);
                Canvas.SetLeft(value, 20);
                Canvas.SetTop(value, count * 30);

                count++;
            }
        }

        private void SubmitBTN_Click(object sender, RoutedEventArgs e)
        {
            // Every canvas child is a Value row added by the constructor, which is why the cast
            // holds.
            for (int i = 0; i < MainCanvas.Children.Count; i++)
            {
                Value value = (Value)MainCanvas.Children[i];
                string param = value.ParameterTextBlock.Text;
                string val = value.ValueTextBox.Text;

                if (!File.Exists(Path.Combine(addressOfBases, "Parameters.sqlite3")))
                {
                    MessageBox.Show("There is no parameters database", "Information", MessageBox.MessageBoxButton.OK);
                    return;
                }
                string parameterRowID = SoftDatabase.ReturnValue($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}", $"SELECT ID FROM Parameters WHERE parameter='{EscapeSql(param)}'");

                string deviceRowID = SoftDatabase.ReturnValue($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}", $"SELECT ID FROM Devices WHERE manufacturer='{EscapeSql(manufacturer)}' and model='{EscapeSql(model)}' and parameter={parameterRowID}");

                // An empty id means this device has no stored row for the parameter yet, so the
                // insert leaves out id and the table assigns one. Otherwise REPLACE with the found
                // id overwrites that row instead of adding a second one.
                if (deviceRowID == "")
                {
                    SoftDatabase.RunQuery($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}", string.Format("REPLACE INTO Devices(manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}' )", EscapeSql(manufacturer), EscapeSql(model), EscapeSql(val), EscapeSql(parameterRowID)));
                }
                else
                {
                    SoftDatabase.RunQuery($"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}", string.Format("REPLACE INTO Devices(id, manufacturer, model, value, parameter) VALUES ('{0}','{1}','{2}','{3}', '{4}')", EscapeSql(deviceRowID), EscapeSql(manufacturer), EscapeSql(model), EscapeSql(val), EscapeSql(parameterRowID)));
                }
            }

            Close();
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted SQL literal: it's becomes
        /// it''s. Null passes through as null.
        /// </summary>
        private static string EscapeSql(string text)
        {
            return text?.Replace("'", "''");
        }

        /// <summary>
        /// Returns the Value of the first entry whose ParameterForeign equals the name, or "0" when
        /// the list is empty or nothing matches.
        /// </summary>
        private string FindValue(string parameter, List<Parameter> parameters)
        {
            string returnValue = "0";

            Parameter param = null;

            if (parameters.Count > 0)
            {
                List<Parameter> ps = parameters.Where(x => x.ParameterForeign == parameter).ToList();
                if (ps.Count > 0)
                {
                    param = ps.First();
                }
            }

            if (param != null)
            {
                returnValue = param.Value;
            }

            return returnValue;
        }
    }
}
