using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ElmeDor.GUI;
using Xunit;
using Xunit.Abstractions;

namespace ElmeDor.Tests;

public class ExploreTests(ITestOutputHelper output)
{
    [AvaloniaFact]
    public void OpenEveryMode()
    {
        Directory.CreateDirectory(ApplicationSettingsManager.Current.GetCurrentDatabasePath());
        foreach (var mode in new[] { "Device edit", "Parameters edit", "Equipment Lists", "Analogs", "Kits", "Layers", "Assignments", "Device Assignments", "Manufacturer Aliases", "Backup/Restore", "Settings" })
        {
            var picker = new SelectUser();
            picker.Show();
            picker.FindControl<ComboBox>("AccessComboBox").SelectedItem = mode;
            Ui.Click(picker.FindControl<Button>("SubmitBTN"));
            Ui.Settle();
            output.WriteLine(mode + " -> " + string.Join(" | ", Ui.Windows.Select(w => w.GetType().Name + ":" + w.Title + ":" + string.Join("/", Ui.Texts(w).Take(3)))));
            foreach (var w in Ui.Windows.ToList()) w.Close();
        }
    }
}
public class ExploreMain(ITestOutputHelper output)
{
    [AvaloniaFact]
    public void OpenMain()
    {
        try { var w = new ZenvaVan.MainWindow(); w.Show(); } catch (Exception ex) { output.WriteLine(ex.ToString()); throw; }
    }
}
