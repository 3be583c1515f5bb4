/*
 * Shows pairs of equivalent manufacturer and model entries stored in the Analogs table of a
 * Parameters.sqlite3 file inside a user-chosen folder. The constructor resolves that folder,
 * asking with a folder dialog and saving the choice when it is unset or missing. It then colours
 * the Light theme, makes sure the file and table exist, and fills AnalogsGrid with one AnalogUC
 * per row. The add and search handlers rebuild the grid from fresh queries against the same
 * folder. Changing mode hands over to SelectUser.
 */
using ElmeDor.Classes;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.IO;
using System;
using ElmeDor.GUI;

namespace ElmeDor.Analogs.GUI;

public partial class Analogs : Window
{
    /// <summary>
    /// Folder holding Parameters.sqlite3. Every handler builds its connection string from it, so
    /// the constructor must set it before any handler runs.
    /// </summary>
    private string _addressOfBases = "";
    /// <summary>
    /// Units added to AnalogsGrid.Height for each entry the search handler shows.
    /// </summary>
    double height = 40;

    public Analogs()
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        string address = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        // An empty setting or a folder that no longer exists both lead to the folder picker.
        if (address == "" || !Directory.Exists(address))
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog())
            {
                if (fbd.ShowDialog(this).WaitOnDispatcher() == DialogResult.OK)
                {
                    // Saving the pick means later windows open the same folder without asking.
                    ApplicationSettingsManager.Current.SetCurrentDatabasePath(fbd.SelectedPath);
                    ApplicationSettingsManager.Save();
                    // address is set too because _addressOfBases is reassigned from address
                    // further down, which would otherwise restore the old value.
                    _addressOfBases = address = fbd.SelectedPath;
                }
                else
                {
                    // Cancelling closes the window before the database is created or any entries
                    // are loaded, so the mode is not opened.
                    Close();
                    return;
                }
            }    
        }

        // Only the Light theme gets these explicit colours; other themes keep what the controls
        // already have.
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
        {
            this.MainGrid.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"), 1);
            this.MainScrollViewer.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFEFEFEF"),1);

            this.Man1Label.Background = Avalonia.Media.Brushes.White;
            this.Mod1Label.Background = Avalonia.Media.Brushes.White;

            this.Man2Label.Background = Avalonia.Media.Brushes.White;
            this.Mod2Label.Background = Avalonia.Media.Brushes.White;

            this.AddAnalogBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"), 1);
            this.ChangeModeBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"), 1);

            this.AddAnalogBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"), 1);
            this.ChangeModeBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"), 1);
        }

        _addressOfBases = address;

        try
        {
            // SQLite treats a zero-length file as a new empty database. The using disposes the
            // stream at once so the file is not left open.
            if (!File.Exists(String.Format(Path.Combine(_addressOfBases, "Parameters.sqlite3"))))
            {
                using var stream = File.Create(Path.Combine(_addressOfBases, "Parameters.sqlite3"));
            }

            // IF NOT EXISTS lets this run on every open without touching existing rows.
            SoftDatabase.RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                "CREATE TABLE IF NOT EXISTS Analogs ( " +
                "id INTEGER PRIMARY KEY AUTOINCREMENT, " +
                "manufacturer1 VARCHAR(250), model1 VARCHAR(250), " +
                "manufacturer2 VARCHAR(250), model2 VARCHAR(250))");

            List<Analog> analogs = SoftDatabase.ReturnAnalogs("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";", @"SELECT * FROM Analogs");

            foreach(Analog analog in analogs)
            {
                AnalogUC analogUC = new AnalogUC(analog);
                this.AnalogsGrid.Children.Add(analogUC);
            }
        }
        catch(Exception e)
        {
            // Any failure in creating the file or table or in loading rows is shown, and then the
            // window closes.
            MessageBox.Show(e.Message, "Information", MessageBox.MessageBoxButton.OK);
            this.Close();
        }

    }

    private async void AddAnalogBTN_Click(Object? sender, RoutedEventArgs e)
    {
        AddAnalog addAnalog = new AddAnalog();
        bool? result = await addAnalog.ShowDialog<bool?>(this);

        // A null or false result means nothing was added, so the grid is left as it is.
        if (result == true)
        {
            // The whole table is reloaded rather than one row appended, so the grid matches the
            // database.
            List<Analog> analogs = SoftDatabase.ReturnAnalogs("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3"), @"SELECT * FROM Analogs");

            AnalogsGrid.Children.Clear();
           

            foreach (Analog analog in analogs)
            {
                AnalogUC uc = new AnalogUC(analog);
                this.AnalogsGrid.Children.Add(uc);
            }

        }

    }

    private async void ChangeModeBTN_Click(Object? sender, RoutedEventArgs e)
    {
        MessageBox.MessageBoxResult questionResult = await MessageBox.Show("Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);

        // Any answer other than Yes keeps this window open.
        if (questionResult == MessageBox.MessageBoxResult.Yes)
        {
            SelectUser selectUser = new SelectUser();
            selectUser.Show();
            this.Close();
        }
    }

    private void SearchTextBox_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // Empty text shows every row.
        if (this.SearchTextBox.Text == "")
        {
            List<Analog> analogs = SoftDatabase.ReturnAnalogs("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                @"SELECT * FROM Analogs");
            this.AnalogsGrid.Children.Clear();

            foreach (Analog analog in analogs)
            {
                this.AnalogsGrid.Height += height;
                AnalogUC analogUC = new AnalogUC(analog);
                this.AnalogsGrid.Children.Add(analogUC);
            }
        }
        else
        {
            // Doubling single quotes keeps the text inside the SQL literal, so O'Neil becomes
            // O''Neil. A % or _ typed by the user still acts as a LIKE wildcard.
            string search = (SearchTextBox.Text ?? "").Replace("'", "''");

            // A row matches if any of the four columns contains the text; typing ab gives the
            // pattern '%ab%'.
            List<Analog> analogs = SoftDatabase.ReturnAnalogs("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";",
                $"SELECT * FROM Analogs WHERE " +
                $"manufacturer1 LIKE '%{search}%' OR " +
                $"model1 LIKE '%{search}%' OR " +
                $"manufacturer2 LIKE '%{search}%' OR " +
                $"model2 LIKE '%{search}%'");

            this.AnalogsGrid.Children.Clear();

            foreach (Analog analog in analogs)
            {
                this.AnalogsGrid.Height += height;
                AnalogUC analogUC = new AnalogUC(analog);
                this.AnalogsGrid.Children.Add(analogUC);
            }
        }
    }
    
}
