/*
 * An Avalonia row control that shows one analog pairing (two manufacturer and model pairs) in four
 * text fields and lets the user delete or edit it. Both actions end by reading every row from the
 * Analogs table of Parameters.sqlite3 in the folder captured at construction. They then rebuild
 * the parent StackPanel with one new control per row, replacing this control too. Helpers fill a
 * model ComboBox from a per-manufacturer database file and list the file names in a folder.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ElmeDor.Analogs.GUI;
using ElmeDor.Classes;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace ElmeDor.Analogs.GUI;

public partial class AnalogUC : UserControl
{
    List<string> _models = new List<string>();
    List<string> _manufacturers = new List<string>();
    /// <summary>
    /// Folder that holds Parameters.sqlite3. Only the Analog constructor sets it, so with the
    /// parameterless constructor it stays empty and Path.Combine yields a bare relative file name.
    /// </summary>
    string _addressOfBases = "";

    public AnalogUC()
    {
        InitializeComponent();
    }

    public AnalogUC(Analog an)
    {
        InitializeComponent();
        Manufacturer1.Text = an.Manufacturer1;
        Model1.Text = an.Model1;
        Manufacturer2.Text = an.Manufacturer2;
        Model2.Text = an.Model2;
        var path = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        if (path == "" || !Directory.Exists(path))
        {
            
        }

        // The path is stored as returned, whether or not the folder exists.
        _addressOfBases = path;
    }

    private void UpBTN_Click(object? sender, RoutedEventArgs e)
    {
    }

    private void GetModelsFromDatabase(ComboBox manufacturers, ComboBox models, string model)
    {
        try
        {
            var query = "SELECT Model from Full_Table";
            // The database file is named after the selected manufacturer plus ".xml" in the shared
            // database folder. A null SelectedItem throws here and lands in the catch below.
            var connectionString = @"Data Source=" +
                                   Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(),
                                       manufacturers.SelectedItem!.ToString() + ".xml") + ";";
            var columnModel = "Model";
            _models = SQLite.SQLiteMethods.ReturnList(connectionString, query, columnModel);
            models.ItemsSource = _models;
            models.SelectedItem = model;
        }
        catch (Exception ex)
        {
            var error = ex.Message;
            // On any failure the list is emptied and rebound, so the ComboBox shows no models
            // rather than those of an earlier manufacturer.
            _models.Clear();
            models.ItemsSource = _models;
        }
    }

    private List<string> GetFilesFromFolder(string folder)
    {
        List<string> baseNames = new List<string>();
        var files = Directory.GetFiles(folder);
        foreach (var file in files)
        {
            // Names starting with a dot are skipped. For "b.db", ".hidden" and "a.db" the result
            // is "a.db" then "b.db", sorted by the default string comparer.
            if (Path.GetFileName(file).StartsWith(".")) continue;
            baseNames.Add(Path.GetFileName(file));
        }

        baseNames = baseNames.OrderBy(x => x).ToList();

        return baseNames;
    }

    private void DownBTN_Click(object? sender, RoutedEventArgs e)
    {
    }

    private void StateTextBox_Checked(object? sender, RoutedEventArgs e)
    {
    }

    private void StateTextBox_Click(object? sender, RoutedEventArgs e)
    {
    }

    private static string EscapeSqlLiteral(string? value)
    {
        // Doubles each single quote, so O'Neil becomes O''Neil and stays inside the quoted SQL
        // literal. Null becomes an empty string.
        return (value ?? "").Replace("'", "''");
    }

    private async void DeleteBTN_Click(object? sender, RoutedEventArgs e)
    {
        var message = await MessageBox.Show("Do you want to delete this item?", "Information",
            MessageBox.MessageBoxButton.YesNo);
        if (message == MessageBox.MessageBoxResult.Yes)
        {
            var manufacturer1 = Manufacturer1.Text;
            var manufacturer2 = Manufacturer2.Text;
            var model1 = Model1.Text;
            var model2 = Model2.Text;
            // The delete matches all four text values, so it removes every row holding exactly
            // this pairing.
            var connectionPath = "Data Source=" + Path.Combine(this._addressOfBases, "Parameters.sqlite3") + ";";
            var deleteQuery =
                "DELETE from Analogs WHERE manufacturer1='{0}' AND model1 = '{1}' AND manufacturer2 = '{2}' AND model2 = '{3}'";

            SoftDatabase.RunQuery(connectionPath,
                string.Format(deleteQuery, EscapeSqlLiteral(manufacturer1), EscapeSqlLiteral(model1),
                    EscapeSqlLiteral(manufacturer2), EscapeSqlLiteral(model2)));
        }

        // This reload runs whether the user answered Yes or No.
        var listAnalogs = SoftDatabase.ReturnAnalogs(
            "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";", "SELECT * FROM Analogs");
        // Rebuilding happens only when the parent is a StackPanel. Each row adds 40 to its current
        // Height.
        if (Parent is StackPanel AnalogsCanvas)
        {
            AnalogsCanvas.Children.Clear();
            foreach (var analog in listAnalogs)
            {
                AnalogsCanvas.Height += 40;
                AnalogUC uc = new AnalogUC(analog);
                AnalogsCanvas.Children.Add(uc);
            }
        }
    }

    private async void EditBTN_Click(object? sender, RoutedEventArgs e)
    {
        var manufacturer1 = Manufacturer1.Text;
        var manufacturer2 = Manufacturer2.Text;
        var model1 = Model1.Text;
        var model2 = Model2.Text;


        Analog an = new Analog
        {
            Manufacturer1 = manufacturer1,
            Model1 = model1,
            Manufacturer2 = manufacturer2,
            Model2 = model2
        };

        AddAnalog addAnalog = new AddAnalog(an);
        // The owner window is reached by climbing exactly five Parent levels. A change in the
        // visual nesting makes a null or a failed cast throw here.
        await addAnalog.ShowDialog((Window)Parent!.Parent!.Parent!.Parent!.Parent!);


        // Reloads after the dialog closes, so the list reflects whatever the dialog saved.
        var listAnalogs = SoftDatabase.ReturnAnalogs(
            "Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";", "SELECT * FROM Analogs");
        if (Parent is StackPanel AnalogsCanvas)
        {
            AnalogsCanvas.Children.Clear();
            foreach (var analog in listAnalogs)
            {
                AnalogsCanvas.Height += 40;
                AnalogUC uc = new AnalogUC(analog);
                AnalogsCanvas.Children.Add(uc);
            }
        }
    }
}
