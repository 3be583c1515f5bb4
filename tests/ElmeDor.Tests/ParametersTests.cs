/*
 * Tests the parameters window against two manufacturers, Acme with SW 8 and SW 4 and Beta with C1.
 * Open builds that data, shows the window and optionally adds parameter names through the "List of
 * parameters." button. SaveValues selects a manufacturer, the first table and a device, fills the
 * value boxes in canvas order and saves. The tests then check the lists, a second window, exported
 * and reimported workbooks, and folder and mode changes.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using ElmeDor.GUI;
using ElmeDor.UserControls;
using SpreadsheetLight;
using Xunit;

namespace ElmeDor.Tests;

public class ParametersTests : UiTest
{
    private static ZenvaVan.Parameters Open(params string[] parameters)
    {
        Dm.Reset();
        Dm.MakeElsewhere(Dm.Folder, "Acme", "Switchers", "SW 8", "SW 4");
        Dm.MakeElsewhere(Dm.Folder, "Beta", "Cams", "C1");
        var window = new ZenvaVan.Parameters();
        window.Show();
        Ui.Settle();
        // Parameters are added only when names are given, so Open() leaves the list empty.
        if (parameters.Length > 0) window.AddParameters("List of parameters.", parameters);
        return window;
    }

    /// <summary>
    /// The value boxes come back in canvas order, which the tests expect to follow the order the
    /// parameters were added in.
    /// </summary>
    private static List<TextBox> Values(Window w) =>
        w.Get<Canvas>("MainCanvas").Children.OfType<ParameterValueSmall>().Select(p => p.FindControl<TextBox>("ValueTextBox")).ToList();

    private static void SaveValues(ZenvaVan.Parameters w, string database, string device, params string[] values)
    {
        w.Select("Listbox_Base", database);
        // The table is chosen by index, and Settle then lets its device list fill before the
        // device is selected.
        w.Get<ListBox>("Listbox_Tables").SelectedIndex = 0;
        Ui.Settle();
        w.Select("Listbox_Devices", device);
        // The i-th value goes into the i-th box; passing more values than boxes throws.
        for (int i = 0; i < values.Length; i++) Values(w)[i].Text = values[i];
        Ui.Click(w.Get<Button>("SaveParametersBTN"));
        Ui.Answer("saved");
    }

    [AvaloniaFact]
    public void BrowsesAndFiltersDevicesWithTheirBlocks()
    {
        var w = Open();
        Assert.Equal(new[] { "Acme", "Beta" }, w.Items("Listbox_Base"));
        w.Select("Listbox_Base", "Acme");
        w.Select("Listbox_Tables", "Switchers");
        w.Get<TextBox>("TextBox_Find_Device").Text = "4";
        Ui.Settle();
        // The device filter "4" leaves only SW 4 of SW 8 and SW 4.
        Assert.Equal(new[] { "SW 4" }, w.Items("Listbox_Devices"));
        w.Select("Listbox_Devices", "SW 4");
        // A device with no stored description shows "No comments".
        Assert.Equal("No comments", w.Get<TextBox>("Textbox_Description").Text);
        Assert.NotEmpty(w.Get<Canvas>("Block_Canvas").Children);
        w.Get<TextBox>("TextBox_Find_Manufacturer").Text = "be";
        Ui.Settle();
        // Lowercase "be" still finds Beta, so the manufacturer filter ignores case.
        Assert.Equal(new[] { "Beta" }, w.Items("Listbox_Base"));
    }

    [AvaloniaFact]
    public void ManagesTheParameterList()
    {
        var w = Open("Weight", "Power", "Colour");
        w.Press("List of parameters.");
        var list = Ui.WaitFor<ParametersList>();
        list.Select("ParametersListBox", "Power");
        Ui.Click(list.Get<Button>("EditParameterBTN"));
        var edit = Ui.WaitFor<CreateEditParameter>();
        Assert.Equal("Power", edit.Get<TextBox>("ParameterTitleTextBox").Text);
        edit.Get<TextBox>("ParameterTitleTextBox").Text = "Consumption";
        Ui.Click(edit.Get<Button>("SubmitBTN"));
        Ui.Settle();
        list.Select("ParametersListBox", "Colour");
        Ui.Click(list.Get<Button>("DeleteParameterBTN"));
        Ui.Answer("", "Yes");
        Ui.Settle();
        // The renamed parameter keeps its place, so Consumption follows Weight and Colour is gone.
        Assert.Equal(new[] { "Weight", "Consumption" }, list.Items("ParametersListBox"));
    }

    [AvaloniaFact]
    public void SavesValuesAndShowsThemAgainInANewWindow()
    {
        var w = Open("Weight", "Power");
        SaveValues(w, "Acme", "SW 8", "2.5", "30");
        w.Close();
        var again = new ZenvaVan.Parameters();
        again.Show();
        again.Select("Listbox_Base", "Acme");
        again.Select("Listbox_Tables", "Switchers");
        again.Select("Listbox_Devices", "SW 8");
        // A new window reads back the saved values in the same order, and a device never saved
        // shows "0" for each parameter.
        Assert.Equal(new[] { "2.5", "30" }, Values(again).Select(t => t.Text));
        again.Select("Listbox_Devices", "SW 4");
        Assert.Equal(new[] { "0", "0" }, Values(again).Select(t => t.Text));
    }

    [AvaloniaFact]
    public void ExportsAndImportsParametersAsExcel()
    {
        var w = Open("Weight", "Power");
        SaveValues(w, "Acme", "SW 8", "2.5", "30");
        string file = Path.Combine(TestApp.Home, "params.xlsx");
        File.Delete(file);
        Picker.Choose(file);
        w.Press("Save parameters as Excel");
        Ui.Answer("File saved");
        using (var book = new ClosedXML.Excel.XLWorkbook(file))
            Assert.Equal(4, book.Worksheet("Parameters").AutoFilter.Range.RangeAddress.LastAddress.RowNumber);
        using (var sheet = new SLDocument(file))
        {
            Assert.True(sheet.SelectWorksheet("Parameters"));
            Assert.Equal(new[] { "Manufacturer", "Model", "Weight", "Power" }, Enumerable.Range(1, 4).Select(c => sheet.GetCellValueAsString(1, c)));
            Assert.Equal(4, sheet.GetWorksheetStatistics().EndRowIndex);
            // The SW 8 row is looked up by model instead of being assumed, because the row order
            // is not fixed here.
            var row = Enumerable.Range(2, 3).First(r => sheet.GetCellValueAsString(r, 2) == "SW 8");
            Assert.Equal("2.5", sheet.GetCellValueAsString(row, 3));
            sheet.SetCellValue(row, 3, "4");
            sheet.SaveAs(file);
        }
        Picker.Choose(file);
        w.Press("Load parameters from Excel");
        Ui.Answer("replace the table of parameters", "Yes");
        Ui.Answer("Completed");
        // The weight changed in the workbook from 2.5 to 4 is what the database now holds after
        // the confirmed reload.
        Assert.Equal("4", Dm.Scalar(Dm.Parameters, "SELECT d.value FROM Devices d JOIN Parameters p ON p.id = d.parameter WHERE d.model='SW 8' AND p.parameter='Weight'"));

        // A sheet holding only the Manufacturer and Model headers has no parameter columns, so
        // loading it leaves no parameters at all.
        using (var empty = new SLDocument())
        {
            empty.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Parameters");
            empty.SetCellValue(1, 1, "Manufacturer");
            empty.SetCellValue(1, 2, "Model");
            empty.SaveAs(file);
        }
        Picker.Choose(file);
        w.Press("Load parameters from Excel");
        Ui.Answer("replace the table of parameters", "Yes");
        Ui.Answer("Completed");
        Assert.Equal("0", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM Parameters"));
    }

    [AvaloniaFact]
    public void CopiesTheParametersFileChangesFolderAndMode()
    {
        var w = Open("Weight");
        w.Press("Synchronize parameters and kits.");
        Ui.Settle();
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Parameters.sqlite3")));
        string other = Directory.CreateTempSubdirectory("dbs").FullName;
        string home = Dm.Folder;
        Picker.Choose(other);
        w.Press("Change Databases Folder");
        Ui.Settle();
        // The new temporary folder is empty, so no manufacturers are listed.
        Assert.Empty(w.Items("Listbox_Base"));
        // The settings are pointed back at the original folder before the mode change opens the
        // start window.
        ApplicationSettingsManager.Current.SetCurrentDatabasePath(home);
        w.Press("Change Mode");
        Ui.Answer("mode", "Yes");
        Ui.WaitFor<SelectUser>();
    }
}
