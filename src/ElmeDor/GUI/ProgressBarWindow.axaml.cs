/*
 * A window whose progress bar fills as a count is reported, up to the total passed at
 * construction, and which closes itself when that total is reached.
 */
using Avalonia.Controls;

namespace ElmeDor.GUI;

public partial class ProgressBarWindow : Window
{
    private int _value;

    public ProgressBarWindow(int databasesCounter)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        _value = databasesCounter;
        pbLoad.Maximum = databasesCounter;
    }

    public void UpdateProgress(int percentage)
    {
        pbLoad.Value = percentage;
        // Closing needs exact equality, so a value that skips past the total leaves the window
        // open.
        if (percentage == _value)
        {
            Close();
        }
    }
}
