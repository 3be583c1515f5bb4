/*
 * Drives the analog-pair and kit windows headlessly and checks both the controls and the
 * Parameters database after each step. Databases seeds two manufacturers whose names and models
 * are the strings Pick later selects. AddPair and CreateKit go through the add windows and, when a
 * refusal text is given, answer it and close the window themselves. The first test checks that a
 * pair is unique in either order and that search filters the rows. The second builds a kit, swaps
 * a device for its analog, clones the kit and deletes the clone.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using ElmeDor.Analogs.GUI;
using ElmeDor.Classes;
using ElmeDor.Kits.GUI;
using Xunit;
using AnalogsWindow = ElmeDor.Analogs.GUI.Analogs;
using KitsWindow = ElmeDor.Kits.GUI.Kits;

namespace ElmeDor.Tests;

public class AnalogsKitsTests : UiTest
{
    internal static void Databases()
    {
        Dm.Reset();
        // These manufacturer, table and model names are the exact strings the tests pick later;
        // Pick's First throws on a missing one, so a change here fails at the pick.
        Dm.MakeElsewhere(Dm.Folder, "Acme", "Switchers", "SW 8", "SW 4");
        Dm.MakeElsewhere(Dm.Folder, "Beta", "Cams", "B8");
    }

    internal static void Pick(Window w, string combo, string item)
    {
        Ui.Settle();
        // The same control name may be an AutoCompleteBox or a ComboBox; both are matched on the
        // item's ToString text exactly, case included.
        if (w.Get<Control>(combo) is AutoCompleteBox auto)
            auto.SelectedItem = auto.ItemsSource.Cast<object>().First(x => x.ToString() == item);
        else
        {
            var box = w.Get<ComboBox>(combo);
            box.SelectedItem = box.Items.Cast<object>().First(x => x.ToString() == item);
        }
        Ui.Settle();
    }

    internal static void AddPair(AnalogsWindow analogs, string m1, string d1, string m2, string d2, string refusal = null)
    {
        Ui.Click(analogs.Get<Button>("AddAnalogBtn"));
        var add = Ui.WaitFor<AddAnalog>();
        Pick(add, "Manufacturer1Combobox", m1);
        Pick(add, "Model1Combobox", d1);
        Pick(add, "Manufacturer2Combobox", m2);
        Pick(add, "Model2Combobox", d2);
        Ui.Click(add.Get<Button>("SubmitBTN"));
        // On a refusal the test closes the add window itself after answering the message.
        if (refusal != null) { Ui.Answer(refusal); add.Close(); }
        Ui.Settle();
    }

    private static List<AnalogUC> Rows(AnalogsWindow a) => a.Get<StackPanel>("AnalogsGrid").Children.OfType<AnalogUC>().ToList();

    [AvaloniaFact]
    public void AddsEditsDeletesAndSearchesAnalogPairs()
    {
        Databases();
        var analogs = new AnalogsWindow();
        analogs.Show();
        AddPair(analogs, "Acme", "SW 8", "Beta", "B8");
        AddPair(analogs, "Acme", "SW 4", "Beta", "B8");
        // Beta B8 with Acme SW 8 is the first pair reversed, so a pair counts as a duplicate in
        // either order, and only 2 rows remain.
        AddPair(analogs, "Beta", "B8", "Acme", "SW 8", "This item already exists");
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM Analogs"));
        Assert.Equal(2, Rows(analogs).Count);

        // The first button in a row opens its edit window; the last one deletes the row, as done
        // further down.
        Ui.Click(Rows(analogs)[1].GetLogicalDescendants().OfType<Button>().First());
        var edit = Ui.WaitFor<AddAnalog>();
        // Both rows end in B8, so giving this row SW 8 and B8 matches the first pair, and the edit
        // is refused.
        Pick(edit, "Model1Combobox", "SW 8");
        Pick(edit, "Model2Combobox", "B8");
        Ui.Click(edit.Get<Button>("SubmitBTN"));
        Ui.Answer("This item already exists");
        edit.Close();

        analogs.Get<TextBox>("SearchTextBox").Text = "SW 4";
        Ui.Settle();
        // Only the SW 4 pair contains that text, so one row is left; clearing the box restores
        // both rows before the delete.
        Assert.Single(Rows(analogs));
        analogs.Get<TextBox>("SearchTextBox").Text = "";
        Ui.Settle();
        Ui.Click(Rows(analogs)[0].GetLogicalDescendants().OfType<Button>().Last());
        Ui.Answer("delete this item", "Yes");
        Ui.Settle();
        Assert.Equal("1", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM Analogs"));
    }

    private static void Menu(DataGrid grid, string header)
    {
        // Header is matched on a substring, so "nalog" finds the item whatever the case of its
        // first letter; the click is passed as MenuItem.ClickEvent.
        Ui.Click(grid.ContextMenu.Items.OfType<MenuItem>().First(m => m.Header?.ToString().Contains(header) == true), MenuItem.ClickEvent);
    }

    internal static void CreateKit(KitsWindow kits, string title, string version, string refusal = null)
    {
        Ui.Click(kits.Get<Button>("AddKitBtn"));
        var create = Ui.WaitFor<CreateKit>();
        create.Get<TextBox>("KitTitleTextBox").Text = title;
        create.Get<TextBox>("KitVersionTextBox").Text = version;
        Ui.Click(create.Get<Button>("CreateKitBTN"));
        if (refusal != null) { Ui.Answer(refusal); create.Close(); }
        Ui.Settle();
    }

    [AvaloniaFact]
    public void MakesFillsClonesAndDeletesKits()
    {
        Databases();
        var analogs = new AnalogsWindow();
        analogs.Show();
        AddPair(analogs, "Acme", "SW 8", "Beta", "B8");
        analogs.Close();
        var kits = new KitsWindow();
        kits.Show();
        CreateKit(kits, "Studio", "1");
        CreateKit(kits, "Studio", "1", "This kit already exists");
        CreateKit(kits, "Studio 2", "x");
        var grid = kits.Get<DataGrid>("KitsDataGrid");
        grid.SelectedItem = grid.ItemsSource.Cast<Kit>().First(k => k.KitTitle == "Studio");
        Menu(grid, "Edit");
        var items = Ui.WaitFor<KitItems>();
        Ui.Click(items.Get<Button>("AddKitDevice"));
        var device = Ui.WaitFor<CreateKitDevice>();
        Pick(device, "ManufacturerCombobox", "Acme");
        Pick(device, "ModelCombobox", "SW 8");
        device.Get<TextBox>("QuantityTextBox").Text = "2";
        Ui.Click(device.Get<Button>("SubmitAndAddBTN"));
        // SubmitAndAddBTN leaves a new CreateKitDevice to fill, so the predicate skips the old
        // instance.
        device = Ui.WaitFor<CreateKitDevice>(d => d != device);
        Pick(device, "ManufacturerCombobox", "Acme");
        Pick(device, "ModelCombobox", "SW 4");
        device.Get<TextBox>("QuantityTextBox").Text = "1";
        Ui.Click(device.Get<Button>("SubmitBTN"));
        Ui.Settle();
        var devices = items.Get<DataGrid>("DevicesDataGrid");
        // Devices keep the order they were added in: SW 8, then SW 4.
        Assert.Equal(new[] { "SW 8", "SW 4" }, devices.ItemsSource.Cast<KitDevice>().Select(d => d.Model));
        Ui.Click(items.Get<Button>("AddKitAdditional"));
        var extra = Ui.WaitFor<CreateKitAdditional>();
        extra.Get<TextBox>("AdditionalTextBox").Text = "Cables";
        // Typed through Ui.Type instead of set through Text; the stored quantity 10 shows that the
        // x in 1x0 was dropped.
        Ui.Type(extra.Get<TextBox>("QuantityTextBox"), "1x0");
        Ui.Click(extra.Get<Button>("SubmitBTN"));
        Ui.Settle();
        Assert.Equal("10", Dm.Scalar(Dm.Parameters, "SELECT quantity FROM KitsAdditional"));
        devices.SelectedItem = devices.ItemsSource.Cast<KitDevice>().First(d => d.Model == "SW 8");
        Menu(devices, "nalog");
        var select = Ui.WaitFor<SelectAnalog>();
        // SW 8 has only one analog, Beta B8 from the pair added above, so Single finds its select
        // button; after Yes, the kit row for Beta holds B8.
        Ui.Click(select.Get<Canvas>("AnalogsCanvas").Children.OfType<AnalogSingleUC>().Single().FindControl<Button>("SelectBTN"));
        Ui.Answer("", "Yes");
        Ui.Settle();
        Assert.Equal("B8", Dm.Scalar(Dm.Parameters, "SELECT model FROM KitsDevices WHERE manufacturer='Beta'"));
        items.Close();
        Ui.Settle();

        // Clone works on the selected kit, which is still Studio.
        Menu(grid, "Clone");
        Ui.Settle();
        var clone = Ui.WaitFor<CreateKit>();
        clone.Get<TextBox>("KitVersionTextBox").Text = "2 x";
        Ui.Click(clone.Get<Button>("CreateKitBTN"));
        Ui.Settle();
        // The clone at version "2 x" copies both devices, and KitsAdditional now holds two rows,
        // one Cables row for each kit.
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM KitsDevices WHERE kit_id = (SELECT id FROM Kits WHERE kit_version = '2 x')"));
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM KitsAdditional"));
        grid.SelectedItem = grid.ItemsSource.Cast<Kit>().First(k => k.KitVersion == "2 x");
        Menu(grid, "Delete");
        Ui.Answer("", "Yes");
        Ui.Settle();
        // Deleting the clone leaves the two kits made by hand and only Studio's two devices.
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM Kits"));
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM KitsDevices"));
    }
}
