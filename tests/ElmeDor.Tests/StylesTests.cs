/*
 * Checks the shared control styles: the start window's OK button keeps the same accent background
 * in the light and dark themes, with white text, and an empty name box accepts typed text.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Styling;
using ElmeDor.GUI;
using Xunit;

namespace ElmeDor.Tests;

public class StylesTests : UiTest
{
    [AvaloniaFact]
    public void GalririoButtonTakesTheThemeAccentBrush()
    {
        var picker = new SelectUser();
        picker.Show();
        var ok = picker.FindControl<Button>("SubmitBTN");
        Assert.Equal(Color.Parse("#2C91BD"), ((ISolidColorBrush)ok.Background).Color);
        Assert.Equal(Colors.White, ((ISolidColorBrush)ok.Foreground).Color);
        // Switching to the dark theme and settling lets the styles apply again before the
        // background is read a second time.
        picker.RequestedThemeVariant = ThemeVariant.Dark;
        Ui.Settle();
        Assert.Equal(Color.Parse("#2C91BD"), ((ISolidColorBrush)ok.Background).Color);
        picker.Close();
    }

    [AvaloniaFact]
    public void EmptyGalririoTextBoxTakesTypedText()
    {
        var dialog = new EnterTheName("Enter the name");
        dialog.Show();
        var box = dialog.FindControl<TextBox>("NameTextBox");
        Assert.Contains("GalririoTextBox", box.Classes);
        box.Focus();
        // Text input goes to the dialog and reaches the focused box, so the focus step is needed.
        dialog.KeyTextInput("Rack");
        Assert.Equal("Rack", box.Text);
        dialog.Close();
    }
}
