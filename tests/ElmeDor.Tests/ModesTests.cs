/*
 * Drives six of the program's windows headless, as a user would: the layers, equipment assignment,
 * device assignment, manufacturer alias, backup/restore and settings windows. Controls are filled
 * or clicked through Ui, and each message box is answered by a piece of its text. File dialogs are
 * answered in advance with Picker.Choose, whose paths are taken one per picker call in the order
 * the dialogs open. Results are checked on disk, in spreadsheets or with SQL through Dm.Scalar.
 * Every test first calls Dm.Reset, and UiTest closes any windows the test leaves open.
 */
using System.IO.Compression;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using ElmeDor.GUI;
using ElmeDor.Layers;
using SpreadsheetLight;
using Xunit;

namespace ElmeDor.Tests;

/// <summary>
/// Taking UiTest as the base means the windows a test opens, mode windows and dialogs alike, are
/// closed when it ends.
/// </summary>
public class ModesTests : UiTest
{
    /// <summary>
    /// Takes the first context-menu item whose header text equals header exactly and raises
    /// MenuItem.ClickEvent on it from the dispatcher; First throws if no item has that header.
    /// </summary>
    private static void Menu(DataGrid grid, string header) =>
        Ui.Click(grid.ContextMenu.Items.OfType<MenuItem>().First(m => m.Header?.ToString() == header), MenuItem.ClickEvent);

    [AvaloniaFact]
    public void LayersAreAddedRemovedSavedExportedAndLoaded()
    {
        Dm.Reset();
        var w = new LayersGUI.LayersGUI();
        w.Show();
        // Each "Add rows" press is expected to append a LayerRow at the end of the canvas, which
        // is why Last() is taken as the new row.
        foreach (var name in new[] { "Dante", "Control", "Power" })
        {
            w.Press("Add rows");
            w.Get<Canvas>("MainCanvas").Children.OfType<LayerRow>().Last().FindControl<TextBox>("LayerRowTextBox").Text = name;
        }
        var control = w.Get<Canvas>("MainCanvas").Children.OfType<LayerRow>().Single(r => r.FindControl<TextBox>("LayerRowTextBox").Text == "Control");
        // Raising a click event by hand does not toggle a CheckBox, so the unchecked state is set
        // first and the click only runs the window's handler; the saved file then holds Dante and
        // Power but not Control.
        control.FindControl<CheckBox>("StateTextBox").IsChecked = false;
        Ui.Click(control.FindControl<CheckBox>("StateTextBox"));
        Ui.Click(w.Get<Button>("OkBTN"));
        Ui.Answer("Saved");
        string layers = Path.Combine(Dm.Shared, "Settings", "Layers.txt");
        Assert.Equal(new[] { "Dante", "Power" }, File.ReadAllLines(layers));

        string export = Path.Combine(TestApp.Home, "layers.txt");
        Picker.Choose(export);
        w.Press("Save Layers");
        Ui.Answer("Saved");
        Assert.Equal(new[] { "Dante", "Power" }, File.ReadAllLines(export));
        // The exported file is rewritten with Power (already present) and Fibre (new); after
        // loading, the sorted list Dante, Fibre, Power shows Power is not doubled and Dante is
        // kept, while OrderBy keeps the check independent of the order in the file.
        File.WriteAllLines(export, new[] { "Power", "Fibre" });
        Picker.Choose(export);
        w.Press("Load Layers");
        Ui.Answer("Loaded");
        Assert.Equal(new[] { "Dante", "Fibre", "Power" }, File.ReadAllLines(layers).OrderBy(x => x));
    }

    [AvaloniaFact]
    public void AssignmentsAreAddedImportedExportedAndDeleted()
    {
        Dm.Reset();
        var w = new EquipmentAssignments();
        w.Show();
        w.Press("Add assignment");
        var add = Ui.WaitFor<AddEditEquipmentAssignment>();
        add.Get<AutoCompleteBox>("FamilyComboBox").Text = "Audio";
        add.Get<TextBox>("DescriptionTextBox").Text = "Mixer";
        add.Get<TextBox>("QuantityTextBox").Text = "2";
        Ui.Click(add.Get<Button>("SubmitBTN"));
        // Settle lets the dialog's submit handler finish before the row count is read.
        Ui.Settle();
        Assert.Equal("1", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM EquipmentAssignments"));

        string file = Path.Combine(TestApp.Home, "assignments.xlsx");
        using (var sl = new SLDocument())
        {
            // Header row plus three data rows, one of them equal to the assignment just added; a
            // count of 3 afterwards rules out the duplicate being inserted twice.
            string[][] rows = { new[] { "Family", "Description", "Quantity" }, new[] { "Audio", "Mixer", "2" }, new[] { "Video", "Camera", "3" }, new[] { "Video", "Mixer", "2" } };
            // SpreadsheetLight rows and columns start at 1, hence r + 1 and c + 1.
            for (int r = 0; r < rows.Length; r++) for (int c = 0; c < 3; c++) sl.SetCellValue(r + 1, c + 1, rows[r][c]);
            sl.SaveAs(file);
        }
        Picker.Choose(file);
        w.Press("Import from Excel");
        Ui.Answer("Import completed successfully.");
        Assert.Equal("3", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM EquipmentAssignments"));

        string export = Path.Combine(TestApp.Home, "exported.xlsx");
        // Deleted first so the check below reads this export and not a file left from an earlier
        // run.
        File.Delete(export);
        Picker.Choose(export);
        w.Press("Export to Excel");
        Ui.Answer("Export completed successfully.");
        using (var sl = new SLDocument(export))
            Assert.Equal(4, sl.GetWorksheetStatistics().EndRowIndex);

        // With the folder at Dm.Shared gone, synchronizing must end in its error message; once the
        // folder is recreated it succeeds and Parameters.sqlite3 appears there.
        Directory.Delete(Dm.Shared, true);
        w.Press("Synchronize assignments");
        Ui.Answer("Error during synchronization");
        Directory.CreateDirectory(Dm.Shared);
        w.Press("Synchronize assignments");
        Ui.Answer("synchronization has been completed");
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Parameters.sqlite3")));

        var grid = w.Get<DataGrid>("AssignmentsDatagrid");
        grid.SelectedIndex = 0;
        Menu(grid, "Edit");
        var edit = Ui.WaitFor<AddEditEquipmentAssignment>();
        // The first grid row is the Audio Mixer entry, so its quantity goes from 2 to 6, as the
        // concatenated check below shows.
        edit.Get<TextBox>("QuantityTextBox").Text = "6";
        Ui.Click(edit.Get<Button>("SubmitBTN"));
        Ui.Answer("Do you want to update it?", "Yes");
        Ui.Settle();
        // group_concat over rows sorted by Family and Description gives one string regardless of
        // insertion order.
        Assert.Equal("Audio Mixer 6, Video Camera 3, Video Mixer 2", Dm.Scalar(Dm.Parameters, "SELECT group_concat(Family || ' ' || Description || ' ' || Quantity, ', ') FROM (SELECT * FROM EquipmentAssignments ORDER BY Family, Description)"));
        grid.SelectedIndex = 0;
        Menu(grid, "Delete");
        Ui.Answer("delete selected items", "Yes");
        Ui.Settle();
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM EquipmentAssignments"));
        // Video Mixer survives the delete, so only the selected row went, not every row sharing
        // its description.
        Assert.Equal("1", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM EquipmentAssignments WHERE Family='Video' AND Description='Mixer'"));
    }

    [AvaloniaFact]
    public void TypedLayerNamesLoseTheConnectorSeparators()
    {
        Dm.Reset();
        var w = new LayersGUI.LayersGUI();
        w.Show();
        w.Press("Add rows");
        var box = w.Get<Canvas>("MainCanvas").Children.OfType<LayerRow>().Last().FindControl<TextBox>("LayerRowTextBox");
        // Typing one character at a time goes through the box's text input, so "Dante/Net:2" comes
        // out as "Dante Net 2", with each separator turned into a space.
        Ui.Type(box, "Dante/Net:2");
        Assert.Equal("Dante Net 2", box.Text);
    }

    [AvaloniaFact]
    public void DeviceAssignmentsNeedManufacturerAndModelAndKeepAnEmptyDescription()
    {
        Dm.Reset();
        var w = new DeviceAssignments();
        w.Show();
        w.Press("Add assignment");
        var add = Ui.WaitFor<AddEditDeviceAssignment>();
        add.Get<TextBox>("ManufacturerTextBox").Text = "Acme";
        // With only a manufacturer, submitting must raise the required-fields message and leave
        // the dialog open, so the same dialog is filled in and submitted again.
        Ui.Click(add.Get<Button>("SubmitBTN"));
        Ui.Answer("Manufacturer and Model are required.");
        add.Get<TextBox>("ModelTextBox").Text = "SW 8";
        Ui.Click(add.Get<Button>("SubmitBTN"));
        Ui.Settle();
        // An empty description is kept as an empty string.
        Assert.Equal("", Dm.Scalar(Dm.Parameters, "SELECT Description FROM Assignments WHERE Model='SW 8'"));

        string export = Path.Combine(TestApp.Home, "devices.xlsx");
        File.Delete(export);
        Picker.Choose(export);
        w.Press("Export to Excel");
        Ui.Answer("Export completed successfully.");
        // Emptying the table before the import means the single row counted afterwards comes from
        // the exported file.
        Dm.Scalar(Dm.Parameters, "DELETE FROM Assignments");
        Picker.Choose(export);
        // The import button is pressed with a pointer press and release at its centre instead of a
        // raised click event.
        Ui.MouseClick(w.Tip("Import from Excel"));
        Ui.Answer("Import completed successfully.");
        Assert.Equal("1", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM Assignments"));

        w.Press("Add assignment");
        add = Ui.WaitFor<AddEditDeviceAssignment>();
        add.Get<TextBox>("ManufacturerTextBox").Text = "Acme";
        add.Get<TextBox>("ModelTextBox").Text = "SW 8";
        add.Get<TextBox>("DescriptionTextBox").Text = "Spot";
        Ui.Click(add.Get<Button>("SubmitBTN"));
        Ui.Settle();
        var grid = w.Get<DataGrid>("AssignmentsDatagrid");
        // Two rows now share manufacturer and model and differ only in description; selecting the
        // empty one and deleting it must leave just "Spot".
        grid.SelectedItem = grid.ItemsSource.Cast<DeviceAssignments.Assignment>().First(a => a.Description == "");
        Menu(grid, "Delete");
        Ui.Answer("delete selected items", "Yes");
        Ui.Settle();
        Assert.Equal("Spot", Dm.Scalar(Dm.Parameters, "SELECT group_concat(Description) FROM Assignments"));
    }

    [AvaloniaFact]
    public void AliasesAreAddedEditedTickedAndDeleted()
    {
        Dm.Reset();
        Dm.MakeElsewhere(Dm.Folder, "Acme", "Switchers", "SW 8");
        // Creates an empty file at the path Dm.Db gives for Beta and releases its handle at once.
        File.Create(Dm.Db("Beta")).Dispose();
        var w = new ManufacturerAliases();
        w.Show();
        w.Press("Add alias");
        var empty = Ui.WaitFor<AddEditManufacturerAlias>();
        Ui.Click(empty.Get<Button>("SubmitBTN"));
        Ui.Answer("Database and Alias are required.");
        // The required-fields message leaves the dialog open, so it is closed before the real
        // entries are added.
        empty.Close();
        foreach (var alias in new[] { "ACME Corp", "Acme Inc" })
        {
            w.Press("Add alias");
            var add = Ui.WaitFor<AddEditManufacturerAlias>();
            // Picks Acme from the drop-down with the mouse, failing if the list reopens while the
            // pick is closing it.
            Ui.MousePick(add.Get<AutoCompleteBox>("ManufacturerComboBox"), "Acme");
            add.Get<TextBox>("ManufacturerTextBox").Text = alias;
            Ui.Click(add.Get<Button>("SubmitBTN"));
            Ui.Settle();
        }
        Assert.Equal("2", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM ManufacturerAliases"));
        var grid = w.Get<DataGrid>("ManufacturerAliasesDatagrid");
        // Settle lets the grid build its rows, so their checkboxes exist before they are
        // collected.
        Ui.Settle();
        // ToList takes every checkbox before any click, so changes to the visual tree during the
        // loop cannot break the enumeration.
        foreach (var tick in grid.GetVisualDescendants().OfType<CheckBox>().ToList())
        {
            tick.IsChecked = true;
            Ui.Click(tick);
        }
        // After ticking every row only one row is left marked; the IN list accepts the value
        // stored as text or as an integer.
        Assert.Equal("1", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM ManufacturerAliases WHERE UseAsDefaultExport IN ('1', 1, 'True')"));
        grid.SelectedIndex = 1;
        Menu(grid, "Edit");
        var edit = Ui.WaitFor<AddEditManufacturerAlias>();
        edit.Get<TextBox>("ManufacturerTextBox").Text = "ACME Corp";
        Ui.Click(edit.Get<Button>("SubmitBTN"));
        // Renaming the second alias to the first one's name asks about the existing entry; "No"
        // must leave the edit dialog open, and "Yes" on the retry removes the Acme Inc row.
        Ui.Answer("This entry already exists", "No");
        Ui.Settle();
        Assert.Contains(edit, Ui.Windows);
        Ui.Click(edit.Get<Button>("SubmitBTN"));
        Ui.Answer("This entry already exists", "Yes");
        Ui.Settle();
        Assert.Equal("0", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM ManufacturerAliases WHERE Name2='Acme Inc'"));
        grid.SelectedIndex = 0;
        Menu(grid, "Delete");
        // An empty part matches any plain message window with text, so the newest one, the delete
        // confirmation, is answered.
        Ui.Answer("", "Yes");
        Ui.Settle();
        Assert.Equal("0", Dm.Scalar(Dm.Parameters, "SELECT count(*) FROM ManufacturerAliases WHERE Name2='ACME Corp'"));
    }

    [AvaloniaFact]
    public void BacksUpAndRestoresTheDatabasesFolder()
    {
        Dm.Reset();
        Dm.MakeElsewhere(Dm.Folder, "Acme", "Switchers", "SW 8");
        var w = new BackupRestore();
        w.Show();
        Picker.Choose(Path.Combine(Dm.Folder, "inside.zip"));
        Ui.Click(w.Get<Button>("BackupBtn"));
        // A backup inside the working database folder is refused with a message before anything is
        // written.
        Ui.Answer("can't save the backup to the working database folder");
        string zip = Path.Combine(TestApp.Home, "backup.zip");
        File.Delete(zip);
        Picker.Choose(zip);
        Ui.Click(w.Get<Button>("BackupBtn"));
        Ui.Answer("Backup created successfully!");
        Assert.Contains(ZipFile.OpenRead(zip).Entries, e => e.Name == "Acme.xml");
        // Pooled SQLite connections can keep the database file open, so the pools are cleared
        // before the file is deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(Dm.Db("Acme"));
        Picker.Choose(zip);
        Ui.Click(w.Get<Button>("RestoreBtn"));
        Ui.Answer("overwrite all existing files", "Yes");
        Ui.Answer("Restore completed successfully!");
        Assert.True(File.Exists(Dm.Db("Acme")));

        // "../outside.txt" resolved against the database folder lands exactly here, in its parent,
        // so this is the file the restore must not create.
        string outside = Path.Combine(Path.GetDirectoryName(Dm.Folder), "outside.txt");
        File.Delete(outside);
        string escaping = Path.Combine(TestApp.Home, "escaping.zip");
        File.Delete(escaping);
        // The writer is disposed before the archive, so the entry's content is flushed before the
        // zip is written.
        using (var archive = ZipFile.Open(escaping, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("../outside.txt").Open()))
            writer.Write("x");
        Picker.Choose(escaping);
        Ui.Click(w.Get<Button>("RestoreBtn"));
        Ui.Answer("overwrite all existing files", "Yes");
        // The restore confirms overwriting, then refuses the entry with its folder message, and
        // the file outside stays absent.
        Ui.Answer("outside the database folder");
        Assert.False(File.Exists(outside));
    }

    [AvaloniaFact]
    public void SettingsSaveThePremiumServerAndTranslateAssignments()
    {
        Dm.Reset();
        var w = new Settings.Settings();
        w.Show();
        w.Get<RadioButton>("Server2Rbtn").IsChecked = true;
        Ui.Settle();
        // Reloading from disk shows that choosing the second server radio button saved the setting
        // at once.
        ApplicationSettingsManager.Load();
        Assert.Equal("DROPBOX", ApplicationSettingsManager.Current.PremiumServer);
        ApplicationSettingsManager.Current.PremiumServer = "NEXTCLOUD";

        Directory.CreateDirectory(Path.Combine(Dm.Shared, "Assignments"));
        File.WriteAllText(Path.Combine(Dm.Shared, "Assignments", "Assignment.xml"),
            "<Assignments><Assignment><Family>Audio</Family><Description>Mixer</Description><Quantity>2</Quantity></Assignment></Assignments>");
        string xlsx = Path.Combine(TestApp.Home, "translated.xlsx");
        File.Delete(xlsx);
        Picker.Choose(xlsx);
        Ui.Click(w.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, "Translate Assignments")));
        Ui.Answer("Excel file successfully created");
        using (var sl = new SLDocument(xlsx))
            Assert.Equal("Mixer", sl.GetCellValueAsString(2, 2));
        // RadioButton derives from Button, so the exact type check skips the radio button and
        // finds the plain "Server 2" button, which opens the license window.
        Ui.Click(w.GetLogicalDescendants().OfType<Button>().First(b => b.GetType() == typeof(Button) && Equals(b.Content, "Server 2")));
        Ui.WaitFor<MeldeRix.OurLicenseMain>();
    }
}
