/*
 * Checks the equipment list window against a spreadsheet built with SpreadsheetLight over two
 * databases, one analog pair and two kits set up by the AnalogsKitsTests helpers. Open prepares
 * that data, writes the workbook, opens it through the file picker and returns the window. The
 * tests then read the device and kit grids through their ItemsSource, so they see the rows the
 * window loaded, and chain add, analog swap, edit, delete, kit change, save and reopen steps that
 * each assume the state the previous step left.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ElmeDor.Analogs.GUI;
using ElmeDor.Classes;
using ElmeDor.GUI;
using ElmeDor.Kits.GUI;
using ElmeDor.VM;
using SpreadsheetLight;
using Xunit;
using AnalogsWindow = ElmeDor.Analogs.GUI.Analogs;
using KitsWindow = ElmeDor.Kits.GUI.Kits;

namespace ElmeDor.Tests;

public class EquipmentListTests : UiTest
{
    /// <summary>
    /// Workbook path under the test home folder; Open overwrites it on every call.
    /// </summary>
    private static readonly string File1 = Path.Combine(TestApp.Home, "list.xlsx");

    /// <summary>
    /// Two databases, one analog pair, two kits, and a list made in a spreadsheet: four devices
    /// and one kit.
    /// </summary>
    private static WorkWithEquipmentLists Open()
    {
        AnalogsKitsTests.Databases();
        var analogs = new AnalogsWindow();
        analogs.Show();
        AnalogsKitsTests.AddPair(analogs, "Acme", "SW 8", "Beta", "B8");
        analogs.Close();
        var kits = new KitsWindow();
        kits.Show();
        AnalogsKitsTests.CreateKit(kits, "Studio", "1");
        AnalogsKitsTests.CreateKit(kits, "Studio", "2");
        kits.Close();
        // The first sheet is renamed "Equipment List" and gets a header row plus four device rows;
        // a "Kits" sheet lists one kit with quantity 1.
        using (var sl = new SLDocument())
        {
            sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Equipment List");
            string[][] rows = { new[] { "Manufacturer", "Model", "Quantity" }, new[] { "Acme", "SW 8", "1" }, new[] { "Acme", "SW 4", "2" }, new[] { "Beta", "B8", "1" }, new[] { "Acme", "SW 4", "5" } };
            // Cell rows and columns start at 1, hence r + 1 and c + 1, so the header lands in row
            // 1.
            for (int r = 0; r < rows.Length; r++) for (int c = 0; c < 3; c++) sl.SetCellValue(r + 1, c + 1, rows[r][c]);
            sl.AddWorksheet("Kits");
            sl.SetCellValue(1, 1, "Kit");
            sl.SetCellValue(1, 2, "Quantity");
            sl.SetCellValue(2, 1, "Studio 1");
            sl.SetCellValue(2, 2, "1");
            sl.SaveAs(File1);
        }
        var window = new WorkWithEquipmentLists();
        window.Show();
        Picker.Choose(File1);
        Ui.Click(window.Get<Button>("OpenBTN"));
        Ui.Settle();
        return window;
    }

    private static List<ExcelItem> Devices(Window w) => w.Get<DataGrid>("EquipmentDataGrid").ItemsSource.Cast<ExcelItem>().ToList();
    private static List<KitQuantity> Kits(Window w) => w.Get<DataGrid>("KitsDataGrid").ItemsSource.Cast<KitQuantity>().ToList();
    /// <summary>
    /// Formats each row as "Manufacturer Model xQuantity" joined by ";", so one string compares a
    /// whole grid in order.
    /// </summary>
    private static string Text(IEnumerable<ExcelItem> items) => string.Join(";", items.Select(i => $"{i.Manufacturer} {i.Model} x{i.Quantity}"));

    [AvaloniaFact]
    public void OpensAnExcelListWithItsDevicesAndKits()
    {
        var w = Open();
        // Acme SW 4 appears twice, x2 and x5, so rows from the sheet are kept as they are, not
        // merged.
        Assert.Equal("Acme SW 8 x1;Acme SW 4 x2;Beta B8 x1;Acme SW 4 x5", Text(Devices(w)));
        Assert.Equal("Studio 1", Kits(w).Single().Kit);

        // A workbook with one device row and no "Kits" sheet must open with an empty kit grid.
        string noKits = Path.Combine(TestApp.Home, "nokits.xlsx");
        using (var sl = new SLDocument())
        {
            sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Equipment List");
            sl.SetCellValue(2, 1, "Acme");
            sl.SetCellValue(2, 2, "SW 8");
            sl.SetCellValue(2, 3, "1");
            sl.SaveAs(noKits);
        }
        Picker.Choose(noKits);
        Ui.Click(w.Get<Button>("OpenBTN"));
        Ui.Settle();
        Assert.Empty(Kits(w));
    }

    [AvaloniaFact]
    public void AddsEditsDeletesAndSwitchesDevicesToAnalogs()
    {
        var w = Open();
        var grid = w.Get<DataGrid>("EquipmentDataGrid");
        Ui.Click(w.Get<Button>("AddDeviceBTN"));
        var add = Ui.WaitFor<ChangeModel>();
        AnalogsKitsTests.Pick(add, "ManufacturerCombobox", "Beta");
        AnalogsKitsTests.Pick(add, "ModelCombobox", "B8");
        add.Get<TextBox>("QuantityTextBox").Text = "3";
        Ui.Click(add.Get<Button>("SubmitAndAddBTN"));
        // Submit-and-add opens a second ChangeModel window; cancelling it leaves the B8 x3 row
        // appended at index 4.
        Ui.Click(Ui.WaitFor<ChangeModel>(c => c != add).Get<Button>("CancelBTN"));
        Ui.Settle();
        Assert.Equal("Beta B8 x3", Text(Devices(w).Skip(4)));

        grid.SelectedIndex = 0;
        Ui.Click(w.Get<Button>("AnalogBTN"));
        var select = Ui.WaitFor<SelectAnalog>();
        Ui.Click(select.Get<Canvas>("AnalogsCanvas").Children.OfType<AnalogSingleUC>().Single().FindControl<Button>("SelectBTN"));
        Ui.Settle();
        // Row 0, Acme SW 8 x1, is replaced by its analog Beta B8, keeping quantity 1.
        Assert.Equal("Beta B8 x1", Text(Devices(w).Take(1)));

        grid.SelectedIndex = 1;
        Ui.Click(w.Get<Button>("EditDeviceBTN"));
        Ui.Click(Ui.WaitFor<ChangeModel>().Get<Button>("CancelBTN"));
        Ui.Settle();
        // Cancelling the edit leaves row 1 unchanged.
        Assert.Equal("Acme SW 4 x2", Text(Devices(w).Skip(1).Take(1)));

        grid.SelectedIndex = 3;
        Ui.Click(w.Get<Button>("DeleteDeviceBTN"));
        // Deleting index 3 removes Acme SW 4 x5, leaving four rows.
        Assert.Equal("Beta B8 x1;Acme SW 4 x2;Beta B8 x1;Beta B8 x3", Text(Devices(w)));
    }

    [AvaloniaFact]
    public void ChangesAKitShowsItsContentsAndSavesAListThatOpensAgain()
    {
        var w = Open();
        var kits = w.Get<DataGrid>("KitsDataGrid");
        kits.SelectedIndex = 0;
        Ui.Click(w.Get<Button>("EditKitBTN"));
        var select = Ui.WaitFor<SelectKit>();
        select.Get<ComboBox>("KitComboBox").SelectedItem = "Studio 2";
        select.Get<TextBox>("QuantityTextBox").Text = "4";
        Ui.Click(select.Get<Button>("SubmitBTN"));
        Ui.Settle();
        Assert.Equal("Studio 2 x4", string.Join(";", Kits(w).Select(k => $"{k.Kit} x{k.Quantity}")));
        // Creates KitsDevices if missing and adds one Acme SW 4 row to the kit with version 2, so
        // the contents window has a device to show.
        Dm.Scalar(Dm.Parameters, "CREATE TABLE IF NOT EXISTS KitsDevices (id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250)); INSERT INTO KitsDevices (kit_id, manufacturer, model, quantity) SELECT id, 'Acme', 'SW 4', '3' FROM Kits WHERE kit_version = '2'");
        kits.SelectedIndex = 0;
        Ui.Click(w.Get<Button>("KitItemsBTN"));
        var contents = Ui.WaitFor<KitItems>();
        Assert.Equal("Studio 2", contents.Title);
        Assert.Equal("SW 4", contents.Get<DataGrid>("DevicesDataGrid").ItemsSource.Cast<KitDevice>().Single().Model);
        // The contents window opened from the list hides both add buttons.
        Assert.False(contents.Get<Button>("AddKitDevice").IsVisible || contents.Get<Button>("AddKitAdditional").IsVisible);
        contents.Close();
        Ui.Click(w.Get<Button>("AddKitBTN"));
        Ui.Click(Ui.WaitFor<SelectKit>().Get<Button>("CancelBTN"));
        Ui.Settle();
        // Cancelling the add-kit dialog leaves one kit in the grid.
        Assert.Single(Kits(w));

        string saved = Path.Combine(TestApp.Home, "saved.xlsx");
        File.Delete(saved);
        Picker.Choose(saved);
        Ui.Click(w.Get<Button>("SaveBTN"));
        Ui.Answer("File saved");
        var again = new WorkWithEquipmentLists();
        again.Show();
        Picker.Choose(saved);
        Ui.Click(again.Get<Button>("OpenBTN"));
        Ui.Settle();
        // After saving and reopening, the new window shows the same device rows and kit as the one
        // that saved them.
        Assert.Equal(Text(Devices(w)), Text(Devices(again)));
        Assert.Equal("Studio 2", Kits(again).Single().Kit);
    }
}
