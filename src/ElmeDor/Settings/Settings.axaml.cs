/*
 * Settings window that shows the stored premium server choice as three radio buttons and saves
 * each new choice at once. It also opens two license dialogs modally, exports the assignment list
 * from the shared XML file to a spreadsheet, and switches mode by opening the user selection
 * window and closing itself.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using Path = System.IO.Path;
using File = System.IO.File;
using System.Xml.Linq;
using System.Linq;

namespace ElmeDor.Settings;

public partial class Settings: Window
{
    public Settings()
    {
        InitializeComponent();
        // The theme comes from the stored settings before the server choice is shown, so the
        // window matches the rest of the application.
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        //Set Radiobutton Server Checked
        if (ApplicationSettingsManager.Current.PremiumServer == "YANDEX")
        {
            Server1Rbtn.IsChecked = true;
        }

        else if (ApplicationSettingsManager.Current.PremiumServer == "DROPBOX")
        {
            Server2Rbtn.IsChecked = true;
        }

        else
        {
            // Any stored value other than the first two strings, including an empty one, falls
            // through to the third button.
            Server3Rbtn.IsChecked = true;
        }
    }

    //Server1_Click
    private async void Server1_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            CSharp_WPF.LicenseMainWindow license = new CSharp_WPF.LicenseMainWindow();
            // Passing this window as owner makes the dialog modal, and the handler waits here
            // until it closes; any failure while building or showing it is reported in a message
            // box.
            await license.ShowDialog(this);
        }

        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    //Server2_Click
    private async void Server2_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            var license = new MeldeRix.OurLicenseMain();
            await license.ShowDialog(this);
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    //Server1Rbtn_Checked
    private void Server1Rbtn_Checked(object? sender, RoutedEventArgs e)
    {
        // The IsChecked guard limits the write to the button that became checked; the value is
        // saved straight away, so there is no separate save step.
        if (Server1Rbtn.IsChecked == true)
        {
            ApplicationSettingsManager.Current.PremiumServer = "YANDEX";
            ApplicationSettingsManager.Save();
        }
    }

    //Server2Rbtn_Checked
    private void Server2Rbtn_Checked(object? sender, RoutedEventArgs e)
    {
        if (Server2Rbtn.IsChecked == true)
        {
            ApplicationSettingsManager.Current.PremiumServer = "DROPBOX";
            ApplicationSettingsManager.Save();
        }
    }

    //Server3Rbtn_Checked
    private void Server3Rbtn_Checked(object? sender, RoutedEventArgs e)
    {
        if (Server3Rbtn.IsChecked == true)
        {
            ApplicationSettingsManager.Current.PremiumServer = "NEXTCLOUD";
            ApplicationSettingsManager.Save();
        }
    }

    // TranslateAssignmentsBtn_Click
    private async void TranslateAssignmentsBtn_Click(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The file sits under the shared database path in an Assignments folder; if it is
            // missing, the handler returns without telling the user.
            string xmlFilePath = System.IO.Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Assignments", "Assignment.xml");

            if (!System.IO.File.Exists(xmlFilePath))
                return;

            //reading an XML file into a list
            List<AssignmentItem> assignments;
            try
            {
                var xdoc = System.Xml.Linq.XDocument.Load(xmlFilePath);
                // Missing child elements become an empty string or 0, and a document without a
                // root yields an empty list. For example, an Assignment holding only Family "A"
                // maps to Family "A", Description "" and Quantity 0. A non-numeric Quantity makes
                // the int cast throw, which the catch below reports.
                assignments = xdoc.Root? 
                                  .Elements("Assignment")
                                  .Select(x => new AssignmentItem
                                  {
                                      Family = (string?)x.Element("Family") ?? string.Empty,
                                      Description = (string?)x.Element("Description") ?? string.Empty,
                                      Quantity = (int?)x.Element("Quantity") ?? 0,
                                  })
                                  .ToList()
                              ?? [];
            }
            catch (Exception ex)
            {
                await MessageBox.Show($"Failed to read XML file:\n{ex.Message}", "Error", 
                              MessageBox.MessageBoxButton.OK);
                return;
            }

            // A file with no Assignment elements is reported instead of producing a spreadsheet
            // with only headers.
            if (assignments.Count == 0)
            {
                await MessageBox.Show($"No data found in XML file", "Information",
                              MessageBox.MessageBoxButton.OK);
                return;
            }

            //We save the data to an Excel file
            var saveFileDialog = new SaveFileDialog
            {
                Title = "Save Backup As",
                Filter = "Excel Files (*.xlsx)|*xlsx",
                FileName = "Assignments.xlsx"
            };
            var result = await saveFileDialog.ShowDialog(this);

            // Cancelling the dialog ends the export before anything is written.
            if (!result) return;

            using var slDocument = new SpreadsheetLight.SLDocument();

            // Row 1 holds the headers and data starts at row 2, so three assignments fill rows 2
            // to 4.
            slDocument.SetCellValue(1, 1, "Family");
            slDocument.SetCellValue(1, 2, "Description");
            slDocument.SetCellValue(1, 3, "Quantity");

            int rowIndex = 2;
            foreach (var item in assignments)
            {
                slDocument.SetCellValue(rowIndex, 1, item.Family);
                slDocument.SetCellValue(rowIndex, 2, item.Description);
                slDocument.SetCellValue(rowIndex, 3, item.Quantity);
                rowIndex++;
            }

            // Columns are auto-fitted only after every row is written, so the widths account for
            // all the data.
            slDocument.AutoFitColumn(1, 3);
            slDocument.SaveAs(saveFileDialog.SelectedPath);

            await MessageBox.Show($"Excel file successfully created", "Success",
                          MessageBox.MessageBoxButton.OK);
        }

        catch (Exception ex)
        {
            // This outer catch reports failures from the save dialog, from writing the cells and
            // from saving the file.
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    //ChangeModeBTN_Click
    private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
    {
        // The dialog task is started here and awaited in the comparison below.
        var questionResult = MessageBox.Show("Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);

        if (await questionResult == MessageBox.MessageBoxResult.Yes)
        {
            // Only a Yes answer opens the user selection window, which is not modal, and then
            // closes this settings window.
            var select = new GUI.SelectUser();
            select.Show();
            Close();
        }
    }
}
