/*
 * Tests the start window, which lists the modes, switches the theme and opens the chosen mode. One
 * theory maps each mode name to the window it must open. Another sends five modes to a missing
 * database folder, where the folder picker either is cancelled or answers with the real folder.
 * Picker.Later makes that picker answer through the dispatcher.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Styling;
using ElmeDor.GUI;
using Xunit;

namespace ElmeDor.Tests;

public class SelectUserTests : UiTest
{
    [AvaloniaFact]
    public void OffersTheElevenModesAndSavesTheChosenTheme()
    {
        // Starting from Light means one click gives Dark.
        ApplicationSettingsManager.Current.ApplicationTheme = "Light";
        var picker = new SelectUser();
        picker.Show();
        var modes = picker.FindControl<ComboBox>("AccessComboBox").ItemsSource.Cast<string>().ToList();
        Assert.Equal(11, modes.Count);
        Assert.Contains("Equipment Lists", modes);

        Ui.Click(picker.FindControl<Button>("DarkModeBtn"));
        Assert.Equal(ThemeVariant.Dark, picker.RequestedThemeVariant);
        ApplicationSettingsManager.Load();
        // Reloading the settings from disk shows that the click saved the theme, and the button
        // label then offers the other theme.
        Assert.Equal("Dark", ApplicationSettingsManager.Current.ApplicationTheme);
        Assert.Equal("Light Mode", picker.FindControl<Button>("DarkModeBtn").Content);
        // The second click switches the theme back.
        Ui.Click(picker.FindControl<Button>("DarkModeBtn"));
        picker.Close();
    }

    [AvaloniaTheory]
    [InlineData("Device edit", typeof(ZenvaVan.MainWindow))]
    [InlineData("Parameters edit", typeof(ZenvaVan.Parameters))]
    [InlineData("Equipment Lists", typeof(WorkWithEquipmentLists))]
    [InlineData("Analogs", typeof(Analogs.GUI.Analogs))]
    [InlineData("Kits", typeof(Kits.GUI.Kits))]
    [InlineData("Layers", typeof(LayersGUI.LayersGUI))]
    [InlineData("Assignments", typeof(EquipmentAssignments))]
    [InlineData("Device Assignments", typeof(DeviceAssignments))]
    [InlineData("Manufacturer Aliases", typeof(ManufacturerAliases))]
    [InlineData("Backup/Restore", typeof(BackupRestore))]
    [InlineData("Settings", typeof(Settings.Settings))]
    public void OkOpensTheChosenModeAndClosesThePicker(string mode, Type window)
    {
        Dm.Reset();
        var picker = new SelectUser();
        picker.Show();
        picker.FindControl<ComboBox>("AccessComboBox").SelectedItem = mode;
        Ui.Click(picker.FindControl<Button>("SubmitBTN"));
        // The exact type is matched, so a window of a derived type does not count.
        Assert.IsType(window, Ui.WaitFor<Window>(w => w.GetType() == window));
        Assert.DoesNotContain(picker, Ui.Windows);
    }

    [AvaloniaTheory]
    [InlineData("Kits")]
    [InlineData("Assignments")]
    [InlineData("Device Assignments")]
    [InlineData("Manufacturer Aliases")]
    [InlineData("Analogs")]
    public void AMissingFolderIsAskedForWithoutHangingAndCancelStaysInThePicker(string mode)
    {
        Dm.Reset();
        string home = Dm.Folder;
        var picker = new SelectUser();
        picker.Show();
        picker.FindControl<ComboBox>("AccessComboBox").SelectedItem = mode;
        Picker.Later = true;
        try
        {
            ApplicationSettingsManager.Current.SetCurrentDatabasePath(Path.Combine(TestApp.Home, "gone"));
            Ui.Click(picker.FindControl<Button>("SubmitBTN"));
            // No path is queued, so the folder picker is cancelled and the start window must stay
            // the only one open, not hanging or closing.
            Assert.Contains(picker, Ui.Windows);
            Assert.Single(Ui.Windows);

            Picker.Choose(home);
            // The missing folder is set again, so the second attempt starts as the first did, this
            // time with the real folder queued.
            ApplicationSettingsManager.Current.SetCurrentDatabasePath(Path.Combine(TestApp.Home, "gone"));
            Ui.Click(picker.FindControl<Button>("SubmitBTN"));
            Assert.DoesNotContain(picker, Ui.Windows);
            Assert.Equal(home, ApplicationSettingsManager.Current.GetCurrentDatabasePath());
        }
        finally
        {
            Picker.Later = false;
            // Restored and saved in finally, so a failed assertion still leaves Later off and the
            // real folder in the settings.
            ApplicationSettingsManager.Current.SetCurrentDatabasePath(home);
            ApplicationSettingsManager.Save();
        }
    }

    [AvaloniaFact]
    public void CheckForUpdatesEndsInItsErrorWithNoServer()
    {
        var picker = new SelectUser();
        picker.Show();
        Ui.Click(picker.FindControl<Button>("CheckForUpdate"));
        // The update check must end in its error message.
        Ui.Answer("Error while checking version");
    }
}
