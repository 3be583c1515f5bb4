/*
 * Exercises two licence windows and a start-up gate headlessly. The first window keeps its
 * Activate label when activation cannot reach its server. The second rejects a badly formed key in
 * each of its three actions, and a well-formed key gets past that check to some other error shown
 * in a plain Window, while the count of stored licence files stays the same. The gate answers
 * false and shows its refusal message.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

namespace ElmeDor.Tests;

public class LicenceTests : UiTest
{
    private static Button Button(Window w, string content) =>
        w.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, content));

    private static readonly string Store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MeldeRix", "Licenses");

    /// <summary>
    /// Counts the stored licence files, or 0 when the folder does not exist yet.
    /// </summary>
    private static int StoredLicences() => Directory.Exists(Store) ? Directory.GetFiles(Store).Length : 0;

    [AvaloniaFact]
    public void TurboActivateWindowShowsNotActivatedAndRefusesAKey()
    {
        var window = new CSharp_WPF.LicenseMainWindow();
        window.Show();
        Assert.Equal("Activate", window.Get<Button>("ActivateBTN").Content);
        window.Get<TextBox>("SerialKeyTextBox").Text = "ABCD-EFGH";
        Ui.Click(window.Get<Button>("ActivateBTN"));
        Ui.Answer("activation server can't be reached");
        Assert.Equal("Activate", window.Get<Button>("ActivateBTN").Content);
    }

    [AvaloniaFact]
    public void LicenceServerWindowChecksTheKeyFormatBeforeAskingTheServer()
    {
        int stored = StoredLicences();
        var window = new MeldeRix.OurLicenseMain();
        window.Show();
        window.Get<TextBox>("SerialKeyTextBox").Text = "not-a-key";
        foreach (var action in new[] { "Activate", "Check Status", "Deactivate" })
        {
            Ui.Click(Button(window, action));
            Ui.Answer("Invalid serial key format");
        }
        window.Get<TextBox>("SerialKeyTextBox").Text = "ABCD-EFGH-IJKL-MNOP-QRST-UVWX-YZ12";
        Ui.Click(Button(window, "Activate"));
        // The error window is matched by its exact type, so window subclasses are skipped.
        var error = Ui.WaitFor<Window>(w => w.GetType() == typeof(Window));
        Assert.DoesNotContain(Ui.Texts(error), t => t.Contains("Invalid serial key format"));
        Assert.Equal(stored, StoredLicences());
    }

    [AvaloniaFact]
    public void PremiumGateAnswersNoWithItsMessage()
    {
        Assert.False(ZenvaVan.MainWindow.CanUseTheSoftware());
        Ui.Answer("You are not allowed to run the app");
    }
}
