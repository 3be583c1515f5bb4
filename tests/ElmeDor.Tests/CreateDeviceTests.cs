/*
 * Exercises the device editor end to end: each test starts from Acme, which sets metric units and
 * adds an Acme database with a Switchers table, then fills a CreateDevice window, saves it and
 * reads the stored rows back with SQL. Save clicks the add button and expects a message, so a test
 * that meets a different prompt passes that prompt's text. The option helpers save a device first,
 * because its hard option button stays disabled until then, as the first test checks. WithOptions
 * builds the SW 8 device with one option of each kind, which the copy and duplicate tests start
 * from.
 */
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
        // Set before the editor opens so that sizes are read as millimetres; EditsADeviceInInches
        // switches to Inches later.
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
        // A new device takes the database name as its short name; saving and test drawing wait for
        // the form to be filled, and hard options wait for the first save.
        Assert.Equal("Acme", cd.Get<TextBox>("TextBox_ShortName").Text);
        Assert.False(cd.Get<Button>("BTN_Add_To_Base").IsEnabled);
        Assert.False(cd.Get<Button>("BTN_Test_Block").IsEnabled);
        Assert.False(cd.Get<Button>("AddHard_BTN").IsEnabled);
        cd.Fill("SW 8", new[] { "HDMI", "SDI", "DVI" }, new[] { "HDMI", "SDI" });
        cd.Get<TextBox>("TextBox_Width").Text = "483";
        cd.Get<TextBox>("TextBox_Power").Text = "25";
        Ui.Click(cd.Get<Button>("BTN_Test_Block"));
        Assert.NotEmpty(cd.Get<Canvas>("Block_Canvas_Create").Children);
        // 1..2 is not a number, so saving is refused with "must be numbers" and the table stays
        // empty; 0 is then accepted.
        cd.Get<TextBox>("TextBox_Depth").Text = "1..2";
        Save(cd, "must be numbers");
        Assert.Equal("0", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Switchers"));
        cd.Get<TextBox>("TextBox_Depth").Text = "0";
        Save(cd);
        Assert.True(cd.Get<Button>("AddHard_BTN").IsEnabled);
        cd.Close();
        Ui.Settle();
        string ins = Dm.Scalar(Dm.Db("Acme"), "SELECT INs FROM Switchers WHERE Model='SW 8'");
        Assert.Contains("HDMI", ins);
        Assert.Contains("DVI", ins);
        Assert.Contains("SDI", Dm.Scalar(Dm.Db("Acme"), "SELECT OUTs FROM Switchers WHERE Model='SW 8'"));
        // Width and power are read from Full_Table, not from Switchers.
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
        // The same model in Matrix prompts to replace the SW 8 in Switchers; answering Yes moves
        // it, leaving 0 rows there and 1 in Matrix.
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
        Ui.Settle();
        // Switched before reopening so the editor shows inches: 483 mm becomes 19.02 (483 / 25.4 =
        // 19.016, shown with two decimals) and 254 mm becomes exactly 10.
        ApplicationSettingsManager.Current.SystemSettings = "Inches";
        mw.Select("Listbox_Devices", "SW 8");
        mw.Press("Edit selected device");
        cd = Ui.WaitFor<CreateDevice>();
        Assert.True(cd.Get<RadioButton>("Inches_RBTN").IsChecked);
        Assert.Equal("19.02", cd.Get<TextBox>("TextBox_Width").Text);
        Assert.Equal(3.5, double.Parse(cd.Get<TextBox>("TextBox_Height").Text, System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(10, double.Parse(cd.Get<TextBox>("TextBox_Depth").Text, System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(new[] { "HDMI", "SDI" }, Rows(cd, "Canvas_IN").Take(2).Select(r => r.FindControl<TextBox>("ConnTextBox").Text));
        // Only depth is edited: 12 inches is stored as 304.8 mm, while the untouched width and
        // height keep their stored 483 and 88 and are not converted back from the rounded inches.
        cd.Get<TextBox>("TextBox_Depth").Text = "12";
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        // Editing an existing model asks twice, first that it is already there and then to confirm
        // the change, before the saved message appears.
        Ui.Answer("already in the Database");
        Ui.Answer("really want to modify", "Yes");
        Ui.Answer("was added to database");
        ApplicationSettingsManager.Current.SystemSettings = "Metric";
        Assert.Equal(304.8, double.Parse(Dm.Scalar(Dm.Db("Acme"), "SELECT Depth FROM Switchers WHERE Model='SW 8'"), System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal(88, double.Parse(Dm.Scalar(Dm.Db("Acme"), "SELECT Height FROM Switchers WHERE Model='SW 8'"), System.Globalization.CultureInfo.InvariantCulture), 3);
        Assert.Equal("483", Dm.Scalar(Dm.Db("Acme"), "SELECT Width FROM Switchers WHERE Model='SW 8'"));
        cd.Close();
    }

    [AvaloniaFact]
    public void AddsMovesAndEmptiesConnectorRows()
    {
        var mw = Acme();
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "HDMI", "SDI" }, new string[0]);
        int rows = Rows(cd, "Canvas_IN").Count;
        // The count is taken before the click, so the test doesn't depend on how many IN rows Fill
        // leaves; "Add row" adds exactly one.
        Ui.Click(cd.Tip("Add row"));
        Assert.Equal(rows + 1, Rows(cd, "Canvas_IN").Count);
        // MoveUC on the second IN row, SDI, sends it to the outputs, where it becomes the first
        // OUT row.
        Ui.Click(Rows(cd, "Canvas_IN")[1].FindControl<Button>("MoveUC"));
        Ui.Settle();
        Assert.Equal("SDI", Rows(cd, "Canvas_OUT")[0].FindControl<TextBox>("ConnTextBox").Text);
        var first = Rows(cd, "Canvas_IN")[0];
        // Setting IsChecked in code raises no Click, so the click follows for any handler bound to
        // it.
        first.FindControl<CheckBox>("EmptyTextBox").IsChecked = true;
        Ui.Click(first.FindControl<CheckBox>("EmptyTextBox"));
        Ui.Settle();
        Assert.False(first.FindControl<TextBox>("ConnTextBox").IsVisible);
        Save(cd);
        // The moved SDI is saved among the outputs.
        Assert.Contains("SDI", Dm.Scalar(Dm.Db("Acme"), "SELECT OUTs FROM Switchers WHERE Model='SW 8'"));
        cd.Close();
    }

    /// <summary>
    /// Saves a device and opens its hard options window from the device editor.
    /// </summary>
    private static (CreateDevice, ElmeDor.ShowHardOptions) HardOptionsOf(MainWindow mw, string model)
    {
        var cd = NewDevice(mw);
        cd.Fill(model, new[] { "HDMI" }, new[] { "HDMI" });
        Save(cd);
        // AddHard_BTN is enabled only after Save, as the first test asserts.
        Ui.Click(cd.Get<Button>("AddHard_BTN"));
        return (cd, Ui.WaitFor<ElmeDor.ShowHardOptions>());
    }

    private static void CreateHardOption(ElmeDor.ShowHardOptions sho, string name, string connector)
    {
        Ui.Click(sho.Get<Button>("CreateHO_BTN"));
        var ho = Ui.WaitFor<ElmeDor.HardOptions>();
        ho.Get<TextBox>("TextBox_OptName").Text = name;
        var row = Rows(ho, "Canvas_IN")[0];
        // The first IN row of a new hard option gets layer 0, quantity 2 and the connector; the
        // confirmation must name the option.
        row.FindControl<ComboBox>("LayerComboBox").SelectedIndex = 0;
        row.FindControl<TextBox>("QuantityTextBox").Text = "2";
        row.FindControl<TextBox>("ConnTextBox").Text = connector;
        Ui.Click(ho.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer(name + " was added to database");
        ho.Close();
        Ui.Settle();
    }

    private static ElmeDor.SoftOptions SoftOptionsOf(CreateDevice cd)
    {
        Ui.Click(cd.Get<Button>("AddSoft_BTN"));
        return Ui.WaitFor<ElmeDor.SoftOptions>();
    }

    private static void AddSoftOption(ElmeDor.SoftOptions so, string name)
    {
        Ui.Click(so.Get<Button>("Add_SoftOption_BTN"));
        var add = Ui.WaitFor<ElmeDor.AddSoftOption>();
        add.Get<TextBox>("OptName_TextBox").Text = name;
        add.Get<TextBox>("OptDescr_TextBox").Text = name + " licence";
        Ui.Click(add.Get<Button>("AddOptionBTN"));
        Ui.Settle();
    }

    [AvaloniaFact]
    public void CreatesEditsAndRemovesHardOptions()
    {
        var mw = Acme();
        var (cd, sho) = HardOptionsOf(mw, "SW 8");
        CreateHardOption(sho, "Card A", "SDI");
        Assert.Equal(new[] { "Card A" }, sho.Items("HO_ListBox"));
        // The device row's Options_Hard flag reads Yes while the device has a hard option and No
        // after the last one is removed.
        Assert.Equal("Yes", Dm.Scalar(Dm.Db("Acme"), "SELECT Options_Hard FROM Switchers WHERE Model='SW 8'"));
        sho.Select("HO_ListBox", "Card A");
        // Selecting the option draws its block on Block_Canvas.
        Assert.NotEmpty(sho.Get<Canvas>("Block_Canvas").Children);
        Ui.Click(sho.Get<Button>("EditHO_BTN"));
        var ho = Ui.WaitFor<ElmeDor.HardOptions>();
        Assert.Equal("SDI", Rows(ho, "Canvas_IN")[0].FindControl<TextBox>("ConnTextBox").Text);
        ho.Close();
        Ui.Settle();
        Ui.Click(sho.Get<Button>("RemoveHO_BTN"));
        Ui.Answer("really want to delete Hard Option", "Yes");
        Ui.Settle();
        Assert.Empty(sho.Items("HO_ListBox"));
        Assert.Equal("No", Dm.Scalar(Dm.Db("Acme"), "SELECT Options_Hard FROM Switchers WHERE Model='SW 8'"));
    }

    [AvaloniaFact]
    public void AddsAndDeletesSoftOptionsAndRefusesADuplicate()
    {
        var mw = Acme();
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "HDMI" }, new[] { "HDMI" });
        Save(cd);
        var so = SoftOptionsOf(cd);
        AddSoftOption(so, "Dante");
        Assert.Equal(new[] { "Dante" }, so.Items("Listbox_SoftOptions"));
        // Options is the soft option flag: Yes with one option, No after it is deleted.
        Assert.Equal("Yes", Dm.Scalar(Dm.Db("Acme"), "SELECT Options FROM Switchers WHERE Model='SW 8'"));
        Ui.Click(so.Get<Button>("Add_SoftOption_BTN"));
        var add = Ui.WaitFor<ElmeDor.AddSoftOption>();
        add.Get<TextBox>("OptName_TextBox").Text = "Dante";
        // A second option with the same name is refused, and the add window is left for the test
        // to close.
        Ui.Click(add.Get<Button>("AddOptionBTN"));
        Ui.Answer("Option already exists");
        add.Close();
        so.Select("Listbox_SoftOptions", "Dante");
        Ui.Click(so.Get<Button>("Delete_SoftOption_BTN"));
        Ui.Answer("really want to delete Soft Option", "Yes");
        Ui.Settle();
        Assert.Empty(so.Items("Listbox_SoftOptions"));
        Assert.Equal("No", Dm.Scalar(Dm.Db("Acme"), "SELECT Options FROM Switchers WHERE Model='SW 8'"));
    }

    /// <summary>
    /// SW 8 with the hard option "Card A" and the soft option "Dante".
    /// </summary>
    private static MainWindow WithOptions()
    {
        var mw = Acme();
        var (cd, sho) = HardOptionsOf(mw, "SW 8");
        CreateHardOption(sho, "Card A", "SDI");
        sho.Close();
        AddSoftOption(SoftOptionsOf(cd), "Dante");
        cd.Close();
        return mw;
    }

    /// <summary>
    /// In the device list that a Copy button opened, copies every option of the model.
    /// </summary>
    private static void CopyAllOptionsOf(string model)
    {
        var devices = Ui.WaitFor<DeviceList>();
        devices.Select("DevicesListBox", model);
        // The first context menu entry of the device list opens an OptionsList for that model;
        // SelectAll takes every option in it.
        Ui.Click(devices.Get<ListBox>("DevicesListBox").ContextMenu.Items.OfType<MenuItem>().First(), MenuItem.ClickEvent);
        var options = Ui.WaitFor<OptionsList>();
        options.Get<ListBox>("OptionsListBox").SelectAll();
        Ui.Click(options.Get<Button>("SubmitBTN"));
        Ui.Answer("Done.");
        devices.Close();
    }

    [AvaloniaFact]
    public void DuplicatesADeviceWithItsOptions()
    {
        var mw = WithOptions();
        Ui.Settle();
        mw.Select("Listbox_Devices", "SW 8");
        // The first context menu entry duplicates the selected device; SW 16 is given as the new
        // name, and the new editor is found by that model text, not by being the latest window.
        var menu = mw.Get<ListBox>("Listbox_Devices").ContextMenu.Items.OfType<MenuItem>().First();
        Ui.Click(menu, MenuItem.ClickEvent);
        Dm.Enter("SW 16");
        Ui.Answer("copy the options of the original device", "Yes");
        var copy = Ui.WaitFor<CreateDevice>(w => w.Get<TextBox>("TextBox_ShortModel").Text == "SW 16");
        Save(copy);
        // After the copy is saved, SW 16 has one row each for Card A and Dante, and its
        // Options_Hard flag is Yes.
        Assert.Equal("1", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Options_Hard WHERE Model='SW 16' AND OptName='Card A'"));
        Assert.Equal("1", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Options WHERE Model='SW 16' AND OptName='Dante'"));
        Assert.Equal("Yes", Dm.Scalar(Dm.Db("Acme"), "SELECT Options_Hard FROM Switchers WHERE Model='SW 16'"));
    }

    [AvaloniaFact]
    public void CopiesOptionsFromAnotherDevice()
    {
        var mw = WithOptions();
        // SW 4 is a second device with no options of its own, so anything listed afterwards came
        // from SW 8.
        var (cd, sho) = HardOptionsOf(mw, "SW 4");
        Ui.Click(sho.Get<Button>("CopyBTN"));
        CopyAllOptionsOf("SW 8");
        Ui.Settle();
        Assert.Equal(new[] { "Card A" }, sho.Items("HO_ListBox"));
        sho.Close();
        var so = SoftOptionsOf(cd);
        Ui.Click(so.Get<Button>("CopyBTN"));
        CopyAllOptionsOf("SW 8");
        Ui.Settle();
        // Soft options are checked in the Options table, under model SW 4.
        Assert.Equal("1", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Options WHERE Model='SW 4' AND OptName='Dante'"));
    }

    [AvaloniaFact]
    public void SavesOptionAndDeviceParametersAndSynchronizesTheDatabase()
    {
        var mw = Acme();
        mw.AddParameters("List of parameters", "Weight");
        var cd = NewDevice(mw);
        cd.Fill("SW 8", new[] { "HDMI" }, new[] { "HDMI" });
        Save(cd);
        cd.Get<TextBox>("TextBox_ShortModel").Text = "SW 8";
        // The single parameter row with its value 0 comes from the Weight list added above.
        var row = cd.Get<Canvas>("MainCanvas").Children.OfType<ParameterValueSmall>().Single();
        Assert.Equal("0", row.FindControl<TextBox>("ValueTextBox").Text);
        row.FindControl<TextBox>("ValueTextBox").Text = "3";
        Ui.Click(cd.Get<Button>("SaveParametersBTN"));
        Ui.Answer("Parameters saved");
        // Parameter values are stored in the Devices table of the Parameters database, keyed by
        // manufacturer and model.
        Assert.Equal("3", Dm.Scalar(Dm.Parameters, "SELECT value FROM Devices WHERE manufacturer='Acme' AND model='SW 8'"));
        var so = SoftOptionsOf(cd);
        AddSoftOption(so, "Dante");
        so.Select("Listbox_SoftOptions", "Dante");
        Ui.Click(so.Get<Button>("Parameters_BTN"));
        var pv = Ui.WaitFor<ParameterValues>();
        pv.Get<Canvas>("MainCanvas").Children.OfType<Value>().Single().FindControl<TextBox>("ValueTextBox").Text = "0.1";
        Ui.Click(pv.Get<Button>("SubmitBTN"));
        Ui.Settle();
        // A soft option's parameter is stored with the option name, Dante, in the model column.
        Assert.Equal("0.1", Dm.Scalar(Dm.Parameters, "SELECT value FROM Devices WHERE manufacturer='Acme' AND model='Dante'"));
        so.Close();
        Ui.Click(cd.Get<Button>("Button_Base_Import"));
        // Synchronization writes Acme.xml under Dm.Shared.
        Ui.Answer("Synchronization of Acme was successful");
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Acme.xml")));
    }
}
