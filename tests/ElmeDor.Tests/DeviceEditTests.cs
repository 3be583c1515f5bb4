using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ElmeDor.GUI;
using Xunit;
using ZenvaVan;

namespace ElmeDor.Tests;

public class DeviceEditTests
{
    [AvaloniaFact]
    public void AddsADatabaseWithItsSchemaAndRefusesAnExistingName()
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        Assert.Equal("3", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM sqlite_master WHERE name IN ('Full_Table','Options','Options_Hard')"));
        mw.Press("Add new database");
        Dm.Enter("ACME");
        Ui.Answer("is already in list of bases");
        Assert.Equal(new[] { "Acme" }, mw.Items("Listbox_Base"));
    }

    [AvaloniaFact]
    public void AddsRenamesAndDeletesATable()
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        mw.AddTable("Switchers");
        mw.AddDevice("SW 8", new[] { "HDMI" }, new[] { "HDMI" });
        mw.Press("Edit selected table");
        Dm.Enter("Matrix");
        Assert.Equal(new[] { "Matrix" }, mw.Items("Listbox_Tables"));
        mw.Select("Listbox_Tables", "Matrix");
        Assert.Equal(new[] { "SW 8" }, mw.Items("Listbox_Devices"));
        mw.Press("Delete selected table");
        Ui.Answer("really want to delete", "Yes");
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Tables"));
    }

    private static MainWindow WithDevice(string model = "SW 8")
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        mw.AddTable("Switchers");
        mw.AddDevice(model, new[] { "HDMI", "SDI" }, new[] { "HDMI" });
        mw.Select("Listbox_Devices", model);
        return mw;
    }

    private static void Menu(MainWindow mw, string header)
    {
        var item = mw.Get<ListBox>("Listbox_Devices").ContextMenu.Items.OfType<MenuItem>().First(m => (string)m.Header == header);
        item.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
        Ui.Settle();
    }

    [AvaloniaFact]
    public void ShowsTheSelectedDevicesBlockCommentAndOptionFlags()
    {
        var mw = WithDevice();
        Assert.NotEmpty(mw.Get<Canvas>("Block_Canvas").Children);
        Assert.Equal("No comments", mw.Get<TextBox>("Textbox_Description").Text);
        Assert.True(mw.Get<RadioButton>("Rbtn_HO_no").IsChecked);
        Assert.True(mw.Get<RadioButton>("Rbtn_SO_no").IsChecked);
    }

    [AvaloniaFact]
    public void FiltersDatabasesTablesAndDevicesAndSearchesEverywhere()
    {
        var mw = WithDevice();
        mw.AddDevice("Scaler", new[] { "VGA" }, new[] { "HDMI" });
        mw.Get<TextBox>("TextBox_Find_Device").Text = "sca";
        Ui.Settle();
        Assert.Equal(new[] { "Scaler" }, mw.Items("Listbox_Devices"));
        mw.Get<TextBox>("TextBox_Find_Device").Text = "";
        mw.Get<TextBox>("TextBox_Find_Table").Text = "zzz";
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Tables"));
        mw.Get<TextBox>("TextBox_Find_Manufacturer").Text = "acm";
        Ui.Settle();
        Assert.Equal(new[] { "Acme" }, mw.Items("Listbox_Base"));
        mw.Select("Listbox_Base", "Acme");
        mw.Get<TextBox>("TextBox_Find_Table").Text = "";
        mw.Select("Listbox_Tables", "Switchers");
        Assert.Equal(new[] { "SW 8", "Scaler" }, mw.Items("Listbox_Devices"));
    }

    [AvaloniaFact]
    public void SearchEverywhereShowsTheFoundDevicesFlags()
    {
        var mw = WithDevice();
        mw.Get<RadioButton>("Rbtn_HO_yes").IsChecked = true;
        mw.Get<RadioButton>("Rbtn_HO_yes").RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        Assert.Equal("Yes", Dm.Scalar(Dm.Db("Acme"), "SELECT Options_Hard FROM Switchers WHERE Model='SW 8'"));
        mw.AddTable("Scalers");
        mw.Get<CheckBox>("SearchEverywhereCheckBox").IsChecked = true;
        mw.Get<TextBox>("TextBox_Find_Device").Text = "SW";
        Ui.Settle();
        Assert.Contains(mw.Items("Listbox_Devices"), x => x.Contains("SW 8"));
        mw.Get<RadioButton>("Rbtn_HO_no").IsChecked = true;
        mw.Get<ListBox>("Listbox_Devices").SelectedIndex = 0;
        Ui.Settle();
        Assert.True(mw.Get<RadioButton>("Rbtn_HO_yes").IsChecked);
    }
}
