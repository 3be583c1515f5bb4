/*
 * Shows the parameter names stored in a Parameters.sqlite3 file inside a bases folder, and lets
 * the user add, edit or delete them. The constructor keeps the folder and base name, and the add
 * and edit handlers pass these on to the CreateEditParameter dialog. After each dialog closes or a
 * delete runs, the list box is refilled by re-reading the file. Any exception in a handler is
 * shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ElmeDor.GUI;

public partial class ParametersList : Window
{

    /// <summary>
    /// Folder that holds Parameters.sqlite3, and is also passed on to the dialog.
    /// </summary>
    private string addressOfBases;
    private string baseName;

    public ParametersList(string addressOfBases, string baseName)
    {

        InitializeComponent();
    
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        this.addressOfBases = addressOfBases;
        this.baseName = baseName;

        // Fills the list on opening; if the file does not exist yet, the list is empty.
        ParametersListBox.ItemsSource = getParameters();

    }


    
    private async void AddParameterBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            CreateEditParameter cep = new CreateEditParameter(addressOfBases, baseName);
            // Awaiting the modal dialog makes the reload below run only after it closes, so the
            // changes made in it appear.
            await cep.ShowDialog(this);
            ParametersListBox.ItemsSource = getParameters();
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }
    private async void EditParameterBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // With nothing selected, SelectedItem is null and ToString throws; the catch below
            // then shows that message instead of opening the dialog.
            string oldName = ParametersListBox.SelectedItem.ToString();
            CreateEditParameter cep = new CreateEditParameter(addressOfBases, baseName, oldName);
            await cep.ShowDialog(this);
            ParametersListBox.ItemsSource = getParameters();
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }
    private async void DeleteParameterBTN_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string oldName = ParametersListBox.SelectedItem.ToString();
            // Single quotes are doubled for the SQL string literals, so O'Neil becomes O''Neil.
            string escapedName = oldName.Replace("'", "''");
            
            // Warning to user
            MessageBox.MessageBoxResult dialogResult = await MessageBox.Show("Do you really want to delete this Parameter?", "Warning", MessageBox.MessageBoxButton.YesNo);
            
            // The steps run in order: the id is read while the Parameters row still exists, and
            // the Devices rows that refer to it are removed before the parameter itself.
            if(dialogResult == MessageBox.MessageBoxResult.Yes)
            {
                // Retrieving ParameterID
                string parameterID =
                    SoftDatabase.ReturnValue("Data Source=" + Path.Combine(addressOfBases, "Parameters.sqlite3"),
                        $"SELECT id FROM Parameters WHERE parameter = '{escapedName}';");
                
                // Deleting Devices with the same parameterID
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases, "Parameters.sqlite3"), $"DELETE FROM Devices WHERE parameter = '{parameterID?.Replace("'", "''")}';");
                
                // Deleting Parameter from the list
                SoftDatabase.RunQuery("Data Source=" + Path.Combine(addressOfBases, "Parameters.sqlite3"), $"DELETE FROM Parameters WHERE parameter = '{escapedName}';");
            }

            // The list is reloaded even when the user answered No.
            ParametersListBox.ItemsSource = getParameters();
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    
    
    /// <summary>
    /// Returns the parameter column of every Parameters row. A missing file gives an empty list,
    /// and a failed read also gives an empty list after showing the error.
    /// </summary>
    private List<string> getParameters()
    {
        List<string> returnValue = new List<string>();
        
        if (File.Exists(Path.Combine(addressOfBases, "Parameters.sqlite3")))
        {
            try
            {
                returnValue = SoftDatabase.ReturnList("Data Source=" + Path.Combine(addressOfBases, "Parameters.sqlite3"),
                    "SELECT * FROM Parameters", "parameter");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        return returnValue;
    }


}
