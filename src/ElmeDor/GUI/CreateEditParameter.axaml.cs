/*
 * Dialog window that either adds a parameter name to the Parameters table of Parameters.sqlite3
 * inside the addressOfBases folder, or renames an existing one there. The constructor chosen sets
 * the mode: two arguments mean create, and three mean rename oldName with its text prefilled.
 * Submitting runs one query in the current mode and then closes the window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.IO;

namespace ElmeDor.GUI;

public partial class CreateEditParameter : Window
{
    private bool create = true;
    private string addressOfBases;
    private string baseName;
    private string oldName;

    public CreateEditParameter()
    {
        InitializeComponent();
    }
    
    public CreateEditParameter(string addressOfBases, string baseName)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        this.addressOfBases = addressOfBases;
        this.baseName = baseName;
        create = true;
    }
    
    public CreateEditParameter(string addressOfBases, string baseName, string oldName)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        this.addressOfBases = addressOfBases;
        this.baseName = baseName;
        this.oldName = oldName;
        create = false;
        ParameterTitleTextBox.Text = oldName;
    }

    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        // Single quotes are doubled so the text stays inside one quoted SQL literal, e.g. it's
        // becomes it''s.
        string? title = ParameterTitleTextBox.Text?.Replace("'", "''");
        if (create)
        {
            // Inserts only when no row already holds this name, so a duplicate title adds nothing.
            SoftDatabase.RunQuery($@"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}",
                $"INSERT INTO Parameters(parameter) SELECT '{title}' WHERE NOT EXISTS(SELECT 1 FROM Parameters WHERE parameter = '{title}');");
        }
        else
        {
            // Renames every row whose value equals oldName, with oldName escaped the same way as
            // the title.
            SoftDatabase.RunQuery($@"Data Source={Path.Combine(addressOfBases, "Parameters.sqlite3")}",
                $"UPDATE Parameters SET parameter = '{title}' WHERE parameter = '{oldName?.Replace("'", "''")}';");
        }
        Close();
    }
}
