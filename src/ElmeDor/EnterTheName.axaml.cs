using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ElmeDor;

/// <summary>
/// Asks for one name. OK closes the dialog with true, and ReturnValue gives the text.
/// </summary>
public partial class EnterTheName : Window
{
    public EnterTheName() : this("") { }

    public EnterTheName(string prompt) : this(prompt, "") { }

    /// <summary>
    /// Pre-fills the box with the current name.
    /// </summary>
    public EnterTheName(string prompt, string current)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        PromptTextBlock.Text = prompt;
        NameTextBox.Text = current;
    }

    /// <summary>
    /// Pre-fills the box with the current name and the suffix, so that a copy gets a new name.
    /// </summary>
    public EnterTheName(string prompt, string current, string suffix) : this(prompt, current + suffix) { }

    public string ReturnValue() => NameTextBox.Text ?? "";

    private void SubmitBTN_Click(object sender, RoutedEventArgs e)
    {
        Close(true);
    }
}
