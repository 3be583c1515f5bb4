using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using ElmeDor.GUI;
using Xunit;

namespace ElmeDor.Tests;

public class SelectUserTests
{
    [AvaloniaFact]
    public void OffersTheElevenModesAndSavesTheChosenTheme()
    {
        ApplicationSettingsManager.Current.ApplicationTheme = "Light";
        var picker = new SelectUser();
        picker.Show();
        var modes = picker.FindControl<ComboBox>("AccessComboBox").ItemsSource.Cast<string>().ToList();
        Assert.Equal(11, modes.Count);
        Assert.Contains("Equipment Lists", modes);

        Ui.Click(picker.FindControl<Button>("DarkModeBtn"));
        Assert.Equal(ThemeVariant.Dark, picker.RequestedThemeVariant);
        ApplicationSettingsManager.Load();
        Assert.Equal("Dark", ApplicationSettingsManager.Current.ApplicationTheme);
        Assert.Equal("Light Mode", picker.FindControl<Button>("DarkModeBtn").Content);
        Ui.Click(picker.FindControl<Button>("DarkModeBtn"));
        picker.Close();
    }
}
