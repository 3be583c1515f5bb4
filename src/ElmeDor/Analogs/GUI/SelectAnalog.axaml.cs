/*
 * Builds a window that lists the devices recorded as analogs of one device, given as either a
 * KitDevice or an ExcelItem. Each parameterized constructor applies the current theme and makes
 * sure Parameters.sqlite3 and its Analogs table exist in the configured database folder. It then
 * loads every pair in which the device appears on either side. For each pair it adds an
 * AnalogSingleUC for the other device, stacking rows 30 units apart on AnalogsCanvas. The
 * parameterless constructor only loads the layout.
 */
using ElmeDor.Classes;
using ElmeDor.VM;
using Avalonia.Controls;
using System;
using System.IO;
using static ElmeDor.MessageBox;

namespace ElmeDor.Analogs.GUI;

/// <summary>
/// Окно поиска аналогов устройства
/// </summary>
public partial class SelectAnalog : Window
{
    private string _manufacturer,_model;
    /// <summary>
    /// Database folder taken from application settings by the parameterized constructors; it stays
    /// empty when the parameterless constructor is used.
    /// </summary>
    private string _addressOfBases = "";
    /// <summary>
    /// Конструктор окна поиска аналогов
    /// </summary>
    public SelectAnalog()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Конструктор окна с выбором аналога для конкретного устройства
    /// </summary>
    /// <param name="kd">Устройство KitDevice для которого необходимо найти аналог</param>
    public SelectAnalog(KitDevice kd)
    {  
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        var addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressOfBases;
            Title = string.Format("Select the device-analog for {0} {1}", kd.Manufacturer, kd.Model);
            // File.Create makes a zero-length file and the using disposes its stream at once, so
            // the handle is closed before SQLite opens the same path; SQLite treats an empty file
            // as an empty database.
            if (!File.Exists(string.Format(Path.Combine(_addressOfBases, "Parameters.sqlite3"))))
            {
                using var fs = File.Create(Path.Combine(_addressOfBases, "Parameters.sqlite3"));
            }
        // IF NOT EXISTS makes this a no-op on later openings, so existing pairs are kept.
        SoftDatabase.RunQuery(string.Format("Data Source={0};", Path.Combine(_addressOfBases, "Parameters.sqlite3").ToString()),
            string.Format("CREATE TABLE IF NOT EXISTS Analogs ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer1 VARCHAR(250), model1 VARCHAR(250), manufacturer2 VARCHAR(250), model2 VARCHAR(250))"));
        // Single quotes are doubled so a name like A'B becomes the SQL literal 'A''B'; a null
        // manufacturer or model is formatted as an empty string. A pair may hold the device in
        // either column set, so both are checked.
        var analogs = SoftDatabase.ReturnAnalogs(string.Format("Data Source={0};", Path.Combine(_addressOfBases, "Parameters.sqlite3").ToString()),
        string.Format("SELECT * FROM Analogs WHERE (manufacturer1='{0}' AND model1='{1}') OR (manufacturer2='{0}' AND model2='{1}')", kd.Manufacturer?.Replace("'", "''"), kd.Model?.Replace("'", "''")));
            //添加模仪型号的项
        foreach(Analog analog in analogs)
        {

                // The canvas grows by 30 for every returned row, before the side check, so its
                // height follows the query's row count.
                AnalogsCanvas.Height += 30;
                // The device may be either side of a pair, so the opposite side is shown; when
                // both sides equal the device, only this first branch runs.
                if (analog.Manufacturer1 == kd.Manufacturer && analog.Model1 == kd.Model)
                {
                        var uc = new AnalogSingleUC(analog.Manufacturer2, analog.Model2, kd);
                        AnalogsCanvas.Children.Add(uc);
                        Canvas.SetLeft(uc, 20);
                        // Count is read after the add, so the first row sits at top 0 and the
                        // third at 60, provided the canvas held no children beforehand.
                        Canvas.SetTop(uc, (AnalogsCanvas.Children.Count - 1) * 30);
                }
                else if  (analog.Manufacturer2 == kd.Manufacturer && analog.Model2 == kd.Model)
                {
                        var uc1 = new AnalogSingleUC(analog.Manufacturer1, analog.Model1, kd);
                        AnalogsCanvas.Children.Add(uc1);
                        Canvas.SetLeft(uc1, 20);
                        Canvas.SetTop(uc1, (AnalogsCanvas.Children.Count - 1) * 30);
                }
        }
    }
    /// <summary>
    /// Конструктор окна с выбором аналога для конкретного устройства
    /// </summary>
    /// <param name="kd">Устройство ExcelItem для которого необходимо найти аналог</param>
    public SelectAnalog(ExcelItem kd)
    {  
        InitializeComponent();
        // Same steps as the KitDevice constructor, with the ExcelItem passed on to each
        // AnalogSingleUC.
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        var addressOfBases = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        _addressOfBases = addressOfBases;
        Title = string.Format("Select the device-analog for {0} {1}",kd.Manufacturer,kd.Model);
        if(!File.Exists(string.Format(Path.Combine(_addressOfBases, "Parameters.sqlite3"))))
        {
            using var fs = File.Create(Path.Combine(_addressOfBases, "Parameters.sqlite3"));
        }
        SoftDatabase.RunQuery(string.Format("Data Source={0};", Path.Combine(_addressOfBases, "Parameters.sqlite3").ToString()), 
            string.Format("CREATE TABLE IF NOT EXISTS Analogs ( id INTEGER PRIMARY KEY AUTOINCREMENT, manufacturer1 VARCHAR(250), model1 VARCHAR(250), manufacturer2 VARCHAR(250), model2 VARCHAR(250))"));
        var analogs = SoftDatabase.ReturnAnalogs(string.Format("Data Source={0};", Path.Combine(_addressOfBases, "Parameters.sqlite3").ToString()), 
        string.Format("SELECT * FROM Analogs WHERE (manufacturer1='{0}' AND model1='{1}') OR (manufacturer2='{0}' AND model2='{1}')",kd.Manufacturer?.Replace("'", "''"), kd.Model?.Replace("'", "''")));
        //добавляем модель прибора в сиок прикрепленных аналогов
        foreach (Analog analog in analogs)
        {

            AnalogsCanvas.Height += 30;
            if (analog.Manufacturer1 == kd.Manufacturer && analog.Model1 == kd.Model)
            {
                var uc = new AnalogSingleUC(analog.Manufacturer2, analog.Model2,kd);
                AnalogsCanvas.Children.Add(uc);
                Canvas.SetLeft(uc, 20);
                Canvas.SetTop(uc, (AnalogsCanvas.Children.Count - 1) * 30);
            }
            else if (analog.Manufacturer2 == kd.Manufacturer && analog.Model2 == kd.Model)
            {
                var uc1 = new AnalogSingleUC(analog.Manufacturer1, analog.Model1,kd);
                AnalogsCanvas.Children.Add(uc1);
                Canvas.SetLeft(uc1, 20);
                Canvas.SetTop(uc1, (AnalogsCanvas.Children.Count - 1) * 30);
            }
        }
    }
}
