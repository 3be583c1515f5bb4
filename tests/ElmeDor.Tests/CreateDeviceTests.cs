using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using ElmeDor.GUI;
using ElmeDor.UserControls;
using Xunit;
using ZenvaVan;

namespace ElmeDor.Tests;

public class CreateDeviceTests : UiTest
{
    private static MainWindow Acme()
    {
        Dm.Reset();
        ApplicationSettingsManager.Current.SystemSettings = "Metric";
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        mw.AddTable("Switchers");
        return mw;
    }

    private static CreateDevice NewDevice(MainWindow mw)
    {
        mw.Press("Add new device");
        return Ui.WaitFor<CreateDevice>();
    }

    private static void Save(CreateDevice cd, string message = "was added to database")
    {
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer(message);
    }

    private static List<UC> Rows(Window w, string canvas) => w.Get<Canvas>(canvas).Children.OfType<UC>().ToList();

    [AvaloniaFact]
    public void AddsANewDeviceWithItsRowsAndDrawsItsBlock()
    {
        var mw = Acme();
        var cd = NewDevice(mw);
        Assert.Equal("Acme", cd.Get<TextBox>("TextBox_ShortName").Text);
        Assert.False(cd.Get<Button>("BTN_Add_To_Base").IsEnabled);
        Assert.False(cd.Get<Button>("BTN_Test_Block").IsEnabled);
        Assert.False(cd.Get<Button>("AddHard_BTN").IsEnabled);
        cd.Fill("SW 8", new[] { "HDMI", "SDI", "DVI" }, new[] { "HDMI", "SDI" });
        cd.Get<TextBox>("TextBox_Width").Text = "483";
        cd.Get<TextBox>("TextBox_Power").Text = "25";
        Ui.Click(cd.Get<Button>("BTN_Test_Block"));
        Assert.NotEmpty(cd.Get<Canvas>("Block_Canvas_Create").Children);
        Save(cd);
        Assert.True(cd.Get<Button>("AddHard_BTN").IsEnabled);
        cd.Close();
        Ui.Settle();
        string ins = Dm.Scalar(Dm.Db("Acme"), "SELECT INs FROM Switchers WHERE Model='SW 8'");
        Assert.Contains("HDMI", ins);
        Assert.Contains("DVI", ins);
        Assert.Contains("SDI", Dm.Scalar(Dm.Db("Acme"), "SELECT OUTs FROM Switchers WHERE Model='SW 8'"));
        Assert.Equal("483", Dm.Scalar(Dm.Db("Acme"), "SELECT Width FROM Full_Table WHERE Model='SW 8'"));
        Assert.Equal("25", Dm.Scalar(Dm.Db("Acme"), "SELECT Power FROM Full_Table WHERE Model='SW 8'"));
        Assert.Equal(new[] { "SW 8" }, mw.Items("Listbox_Devices"));
    }

    [AvaloniaFact]
    public void OffersToReplaceAModelThatIsInAnotherTable()
    {
        var mw = Acme();
        mw.AddDevice("SW 8", new[] { "HDMI" }, new[] { "HDMI" });
        mw.AddTable("Matrix");
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "SDI" }, new[] { "SDI" });
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer("This device is in another table Switchers", "Yes");
        Ui.Answer("was added to database");
        Assert.Equal("0", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Switchers"));
        Assert.Equal("1", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Matrix"));
        cd.Close();
    }

    [AvaloniaFact]
    public void EditsADeviceInInches()
    {
        var mw = Acme();
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "HDMI", "SDI" }, new[] { "HDMI" });
        cd.Get<TextBox>("TextBox_Width").Text = "483";
        cd.Get<TextBox>("TextBox_Height").Text = "88";
        cd.Get<TextBox>("TextBox_Depth").Text = "254";
        Save(cd);
        cd.Close();
        ApplicationSettingsManager.Current.SystemSettings = "Inches";
        mw.Select("Listbox_Devices", "SW 8");
        mw.Press("Edit selected device");
        cd = Ui.WaitFor<CreateDevice>();
        Assert.True(cd.Get<RadioButton>("Inches_RBTN").IsChecked);
        Assert.Equal(3.5, double.Parse(cd.Get<TextBox>("TextBox_Height").Text, System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(10, double.Parse(cd.Get<TextBox>("TextBox_Depth").Text, System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(new[] { "HDMI", "SDI" }, Rows(cd, "Canvas_IN").Take(2).Select(r => r.FindControl<TextBox>("ConnTextBox").Text));
        cd.Get<TextBox>("TextBox_Depth").Text = "12";
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer("already in the Database");
        Ui.Answer("really want to modify", "Yes");
        Ui.Answer("was added to database");
        ApplicationSettingsManager.Current.SystemSettings = "Metric";
        Assert.Equal(304.8, double.Parse(Dm.Scalar(Dm.Db("Acme"), "SELECT Depth FROM Switchers WHERE Model='SW 8'"), System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(88, double.Parse(Dm.Scalar(Dm.Db("Acme"), "SELECT Height FROM Switchers WHERE Model='SW 8'"), System.Globalization.CultureInfo.InvariantCulture), 3);
        cd.Close();
    }

    [AvaloniaFact]
    public void AddsMovesAndEmptiesConnectorRows()
    {
        var mw = Acme();
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "HDMI", "SDI" }, new string[0]);
        int rows = Rows(cd, "Canvas_IN").Count;
        Ui.Click(cd.Tip("Add row"));
        Assert.Equal(rows + 1, Rows(cd, "Canvas_IN").Count);
        Ui.Click(Rows(cd, "Canvas_IN")[1].FindControl<Button>("MoveUC"));
        Ui.Settle();
        Assert.Equal("SDI", Rows(cd, "Canvas_OUT")[0].FindControl<TextBox>("ConnTextBox").Text);
        var first = Rows(cd, "Canvas_IN")[0];
        first.FindControl<CheckBox>("EmptyTextBox").IsChecked = true;
        first.FindControl<CheckBox>("EmptyTextBox").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Ui.Settle();
        Assert.False(first.FindControl<TextBox>("ConnTextBox").IsVisible);
        Save(cd);
        Assert.Contains("SDI", Dm.Scalar(Dm.Db("Acme"), "SELECT OUTs FROM Switchers WHERE Model='SW 8'"));
        cd.Close();
    }
}
