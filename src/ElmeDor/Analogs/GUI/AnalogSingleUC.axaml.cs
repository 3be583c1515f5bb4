/*
 * A user control that offers one analog device, shown by its manufacturer and model, and acts on
 * it when its button is clicked. The constructor that is used sets the mode. With a KitDevice, a
 * Yes/No prompt is shown, and Yes rewrites that kit row in Parameters.sqlite3 with the shown
 * manufacturer and model. With an ExcelItem, the choice is saved straight to application settings.
 * Both paths close the window that holds the control.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.IO;
using ElmeDor.Classes;
using ElmeDor.VM;
using Window = Avalonia.Controls.Window;
using Canvas = Avalonia.Controls.Canvas;
using ScrollViewer = Avalonia.Controls.ScrollViewer;
using StackPanel = Avalonia.Controls.StackPanel;
using Grid = Avalonia.Controls.Grid;
using Button = Avalonia.Controls.Button;

namespace ElmeDor.Analogs.GUI
{
    public partial class AnalogSingleUC : UserControl
    {
        /// <summary>
        /// Set only by the KitDevice constructor, and read only in the kit branch of the click
        /// handler.
        /// </summary>
        private KitDevice _kd;
        private ExcelItem _ei;
        private List<string> _models = new();
        private List<string> _manufacturers = new();
        /// <summary>
        /// Folder of the current database, captured once when the control is built, so later
        /// changes to the setting do not reach this control.
        /// </summary>
        private string _addressOfBases = "";

        /// <summary>
        /// Picks the click branch: true means a database update of _kd, false means saving to
        /// settings.
        /// </summary>
        private bool _kitDevice = false;

        private string _manufacturer = "";
        private string _model = "";

        public AnalogSingleUC(string manufacturer, string model, KitDevice kd)
        {
            InitializeComponent();
            Manufacturer.Text = manufacturer;
            Model.Text = model;
            _kd = kd;

            string baseAddress = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

            _kitDevice = true;
            _addressOfBases = baseAddress;
        }


        public AnalogSingleUC(string manufacturer, string model, ExcelItem kd)
        {
            InitializeComponent();
            Manufacturer.Text = manufacturer;
            Model.Text = model;
            _ei = kd;

            string baseAddress = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

            _kitDevice = false;
            _addressOfBases = baseAddress;
        }

        private static string? EscapeSql(object? value)
        {
            // Doubles single quotes so that the value stays inside a quoted SQL literal, for
            // example O'Neil becomes O''Neil.
            return Convert.ToString(value)?.Replace("'", "''");
        }

        private async void SelectBTN_Click(object? sender, RoutedEventArgs e)
        {
            if (_kitDevice)
            {
                //Проверка, что так устроить пользователя?
                var result = await MessageBox.Show("Do you want to replace " +
                    _kd.Manufacturer + " " + _kd.Model +
                    " with " + Manufacturer.Text + " " + Model.Text,"Information",MessageBox.MessageBoxButton.YesNo);
                
                // Any other answer leaves the database and the window untouched.
                if (result == MessageBox.MessageBoxResult.Yes)
                {
                    //В базе изменить строку на новые значения
                    string connectionString = "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";";
                    // Quantity is written back unchanged from the kit device, and the row is found
                    // by its ID.
                    SoftDatabase.RunQuery(connectionString, "UPDATE KitsDevices " +
                        "SET manufacturer = '" + EscapeSql(Manufacturer.Text) + "', model = '" + EscapeSql(Model.Text) + "'" +
                                              ",quantity = '" + EscapeSql(_kd.Quantity) + "'" +
                        " WHERE id = '" + EscapeSql(_kd.ID) + "'");
                    //Считаем перезаписанными остальные значения, т.к. они всё же совпадают
                    //Закрыть данный UC
                   
                    var canvas = this.Parent as Canvas;
                    // The window is reached through a fixed parent chain, so the control must sit
                    // in a Canvas inside a ScrollViewer, StackPanel and Grid.
                    var scroll = canvas.Parent as ScrollViewer;
                    var stack = scroll.Parent as StackPanel;
                    var grid = stack.Parent as Grid;
                    var window = grid.Parent as Window;
                    window.Close();
                }

            }
            else
            {
                // There is no confirmation in this branch.
                ApplicationSettingsManager.Current.AnalogDeviceManufacturer = Manufacturer.Text;
                ApplicationSettingsManager.Current.AnalogDeviceModel= Model.Text;
                // Save is called so the chosen device persists beyond the in-memory settings.
                ApplicationSettingsManager.Save();

                var canvas = this.Parent as Canvas;
                var scroll = canvas.Parent as ScrollViewer;
                var stack = scroll.Parent as StackPanel;
                var grid = stack.Parent as Grid;
                var window = grid.Parent as Window;
                window.Close();
            }
        }
    }
}
