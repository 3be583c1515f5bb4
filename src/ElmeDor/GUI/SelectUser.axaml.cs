/*
 * A start-up chooser window lists eleven work areas in a combo box, shows a one-line description
 * of whichever is selected, and on Submit opens the matching window and closes itself. The theme
 * is kept in ApplicationSettingsManager.Current.ApplicationTheme: the constructor reads it, and
 * the toggle flips it, applies it to this window and saves it. The button caption always names the
 * opposite theme. The update check fetches a version string over HTTP synchronously and compares
 * it with StaticProperties.VersionNumber, then either reports that the software is current or
 * opens UpdateForm modally.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using ElmeDor.Analogs.GUI;
using ElmeDor.Kits.GUI;
using ElmeDor.Settings;
using ZenvaVan;
using ElmeDor.Additional;
using ElmeDor.LayersGUI;

namespace ElmeDor.GUI;

public partial class SelectUser : Window
{
    public SelectUser()
    {
        InitializeComponent();
        // These strings are also the keys that SubmitBTN_Click and AccessComboBox_SelectionChanged
        // compare SelectedItem.ToString() against. If an entry is renamed here but not in both
        // handlers, Submit does nothing for it and its description falls to "Nothing selected".
        List<string> access = new List<string>();
        access.Add("Device edit");
        access.Add("Parameters edit");
        access.Add("Equipment Lists");
        access.Add("Analogs");
        access.Add("Kits");
        access.Add("Layers");
        access.Add("Assignments");
        access.Add("Device Assignments");
        access.Add("Manufacturer Aliases");
        access.Add("Backup/Restore");
        access.Add("Settings");
        AccessComboBox.ItemsSource = access;
        // Index 0 makes "Device edit" the default, so Submit works without touching the list. The
        // description handler also maps a null selection to the "Device edit" text.
        AccessComboBox.SelectedIndex = 0;
        
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        // The caption names the theme the button switches to. A saved "Light" shows "Dark Mode",
        // and any other stored value shows "Light Mode".
        DarkModeBtn.Content = ApplicationSettingsManager.Current.ApplicationTheme=="Light"?"Dark Mode":"Light Mode";
    }

    private void DarkModeBTN_Click(object? sender, RoutedEventArgs e)
    {
        ToggleTheme();
    }

    /// <summary>
    /// Only the exact string "Light" counts as light, so from any other stored value the first
    /// toggle goes to Light. Only this window's RequestedThemeVariant changes here, and the saved
    /// value is what later windows read through GetCurrentTheme.
    /// </summary>
    private void ToggleTheme()
    {
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
        {
            this.RequestedThemeVariant = ThemeVariant.Dark;
            ApplicationSettingsManager.Current.ApplicationTheme = "Dark";
        }
        else
        {
            this.RequestedThemeVariant = ThemeVariant.Light;
            ApplicationSettingsManager.Current.ApplicationTheme = "Light";
        }
        DarkModeBtn.Content = ApplicationSettingsManager.Current.ApplicationTheme=="Light"?"Dark Mode":"Light Mode";
        
        // Saving comes after both the theme and the caption are updated, so the window already
        // reflects the change even if persisting fails.
        ApplicationSettingsManager.Save();
    }

    /// <summary>
    /// The handler dispatches on the selected text. Each branch constructs its window, shows it,
    /// then closes this chooser. If construction or Show throws, Close is skipped, so the chooser
    /// stays open and the error goes only to the console.
    /// </summary>
    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        if (AccessComboBox.SelectedItem?.ToString() == "Device edit")
        {
            try
            {
                MainWindow mw = new MainWindow();
                mw.Show();

                Close();
            }
            catch (HttpRequestException exh) 
            {
                // Only the "Device edit" branch separates HttpRequestException out, giving the
                // user a message box. Every other exception, here and in all the other branches,
                // is written to the console without any visible feedback.
                MessageBox.Show("Check your internet connection and restart the software.", "Information", MessageBox.MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Parameters edit")
        {
            try
            {
                Parameters pr = new Parameters();
                pr.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Equipment Lists")
        {
            try
            {
                WorkWithEquipmentLists wel = new WorkWithEquipmentLists();
                wel.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Analogs")
        {
            try
            {
                // The type is qualified because ElmeDor.Analogs.GUI is both a namespace and the
                // home of a class named Analogs, and the short name alone would not say which is
                // meant.
                Analogs.GUI.Analogs analogs = new Analogs.GUI.Analogs();
                analogs.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Kits")
        {
            try
            {
                Kits.GUI.Kits kits = new Kits.GUI.Kits();
                kits.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Layers")
        {
            try
            {
                LayersGUI.LayersGUI layers = new ElmeDor.LayersGUI.LayersGUI();
                layers.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Settings")
        {
            try
            {
                Settings.Settings settings = new ElmeDor.Settings.Settings();
                settings.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Assignments")
        {
            try
            {
                EquipmentAssignments assignments = new EquipmentAssignments();
                assignments.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        else if (AccessComboBox.SelectedItem?.ToString() == "Device Assignments")
        {
            try
            {
                DeviceAssignments da = new DeviceAssignments();
                da.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }else if (AccessComboBox.SelectedItem?.ToString() == "Backup/Restore")
        {
            try
            {
                BackupRestore br = new BackupRestore();
                br.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }else if (AccessComboBox.SelectedItem?.ToString() == "Manufacturer Aliases")
        {
            try
            {
                ManufacturerAliases aliases = new ManufacturerAliases();
                aliases.Show();
                Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
    
     private void AccessComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        try
        {
            // A null selection is grouped with "Device edit", so the default description shows
            // even before anything is picked. Text that matches no branch shows "Nothing
            // selected". Exceptions are swallowed, which leaves the previous description in place.
            if (AccessComboBox.SelectedItem?.ToString()=="Device edit"||AccessComboBox.SelectedItem==null)
            {
                SelectedDescriptionTextBlock.Text = "Full access to databases and parameters.";
            }
            else if (AccessComboBox.SelectedItem?.ToString() == "Parameters edit")
            {
                SelectedDescriptionTextBlock.Text = "Access to parameters.";
            }else if (AccessComboBox.SelectedItem?.ToString() == "Equipment Lists")
            {
                SelectedDescriptionTextBlock.Text = "Create and edit equipment lists.";
            }else if (AccessComboBox.SelectedItem?.ToString() == "Analogs")
            {
                SelectedDescriptionTextBlock.Text = "Create and edit analogs.";
            }else if (AccessComboBox.SelectedItem?.ToString() == "Kits")
            {
                SelectedDescriptionTextBlock.Text = "Create and edit kits."; 
            }else if (AccessComboBox.SelectedItem?.ToString() == "Layers")
            {
                SelectedDescriptionTextBlock.Text = "Create and edit custom layers.";
            }else if (AccessComboBox.SelectedItem?.ToString() == "Settings")
            {
                SelectedDescriptionTextBlock.Text = "Settings.";
            }else if (AccessComboBox.SelectedItem?.ToString() == "Assignments")
            {
                SelectedDescriptionTextBlock.Text = "Create and edits assignments"; 
            }else if (AccessComboBox.SelectedItem?.ToString() == "Device Assignments")
            {
                SelectedDescriptionTextBlock.Text = "Create and edits device assignments"; 
            }else if (AccessComboBox.SelectedItem?.ToString() == "Backup/Restore")
            {
                SelectedDescriptionTextBlock.Text = "Backup and Restore Databases"; 
            }else if (AccessComboBox.SelectedItem?.ToString() == "Manufacturer Aliases")
            {
                SelectedDescriptionTextBlock.Text = "Manage Manufacturer Aliases"; 
            }
            else
            {
                SelectedDescriptionTextBlock.Text = "Nothing selected";
            }
        }
        catch (Exception ex)
        {
            
        }
    }
     private void CheckForUpdate_Click(object? sender, RoutedEventArgs e)
     {
         // This runs on the UI thread, and DownloadText does not return until the response arrives
         // or the request fails, so the window stays unresponsive for that whole time.
         string localVersion = StaticProperties.VersionNumber;
         string url = "https://updates.example/files/s/"
                      + "SHARE_TOKEN/"     // share token
                      + "download/"
                      + "dm_crossplatform.txt";

         try
         {
             // блокируем UI, ждём ответ
             string remoteVersion = DownloadText(url);
             // Trimming drops the trailing newline or spaces a text file usually has, so a remote
             // "1.2.3\n" matches a local "1.2.3".
             remoteVersion = remoteVersion.Trim();

             // The comparison is ordinal, so it is exact and case-sensitive. Any difference,
             // including a remote version older than the local one, opens UpdateForm instead of
             // being reported as up to date.
             if (string.Equals(localVersion, remoteVersion, StringComparison.Ordinal))
             {
                 MessageBox.Show("You are running the most up-to-date version of the software.", "Version Check", MessageBox.MessageBoxButton.OK);
                 
             }
             else
             {
                 var win = new UpdateForm(remoteVersion);
                 // The owner is this window, so the dialog is modal to it. The Task returned by
                 // ShowDialog is not awaited, so the handler returns as soon as the dialog is
                 // opened.
                 win.ShowDialog(this);
             }
         }
         catch (Exception ex)
         {
             // DNS or connection failures, non-success HTTP status codes (which make
             // GetStringAsync throw) and timeouts all end up here, shown with their own message
             // text.
             MessageBox.Show("Error while checking version:\n" + ex.Message, "Error", MessageBox.MessageBoxButton.OK);
         }
     }

    // блокирующая загрузка, чтобы не менять остальной код
    private static string DownloadText(string url)
    {
        // Task.Run moves the async request onto the thread pool, so blocking the UI thread with
        // GetResult does not deadlock waiting for a continuation on that same thread.
        // GetAwaiter().GetResult() rethrows the original exception rather than an
        // AggregateException, so the caller shows the HTTP error message directly.
        return Task.Run(async () =>
        {
            // A new HttpClient is created and disposed for each check, so no client is shared
            // between calls.
            using var client = new HttpClient();
            return await client.GetStringAsync(url);
        }).GetAwaiter().GetResult();
    }
}
