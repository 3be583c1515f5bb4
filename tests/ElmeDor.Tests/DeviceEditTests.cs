/*
 * Drives the device edit window headlessly through the Dm helpers, checking both what its lists
 * and controls show and what lands in the SQLite files, which carry an .xml extension, behind
 * them. Every test starts from Dm.Reset, directly or through WithDevice, so the databases and
 * shared folders are emptied and earlier windows are closed. Most tests must build in order: a
 * database is added and selected, then a table in it, then a device in that table, because each
 * list is filled from the selection above it. Prompts are answered in the order the window raises
 * them.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using ElmeDor.GUI;
using Xunit;
using ZenvaVan;

namespace ElmeDor.Tests;

public class DeviceEditTests : UiTest
{
    [AvaloniaFact]
    public void AddsADatabaseWithItsSchemaAndRefusesAnExistingName()
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        // A new database must hold three named tables: Full_Table, Options and Options_Hard, so a
        // count of 3 means all were created.
        Assert.Equal("3", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM sqlite_master WHERE name IN ('Full_Table','Options','Options_Hard')"));
        mw.Press("Add new database");
        // "ACME" differs from "Acme" only in case, yet it is refused, so the name check ignores
        // case and the list keeps a single entry.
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
        // Renaming keeps the table's rows: after Switchers becomes Matrix, selecting Matrix still
        // lists SW 8.
        Assert.Equal(new[] { "Matrix" }, mw.Items("Listbox_Tables"));
        mw.Select("Listbox_Tables", "Matrix");
        Assert.Equal(new[] { "SW 8" }, mw.Items("Listbox_Devices"));
        mw.Press("Delete selected table");
        Ui.Answer("really want to delete", "Yes");
        // Settling after the confirmation lets the list refresh that follows the deletion run
        // before the list is read.
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Tables"));
    }

    /// <summary>
    /// Gives each caller a fresh Acme database with a Switchers table and one device, with IN rows
    /// HDMI and SDI and one HDMI OUT row, left selected so the block canvas, description and option
    /// flags show that device.
    /// </summary>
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

    /// <summary>
    /// Finds the device list's context menu entry by its exact header, throwing if none matches,
    /// raises its Click event and settles so the dialog it opens is ready.
    /// </summary>
    private static void Menu(MainWindow mw, string header)
    {
        var item = mw.Get<ListBox>("Listbox_Devices").ContextMenu.Items.OfType<MenuItem>().First(m => (string)m.Header == header);
        Ui.Click(item, MenuItem.ClickEvent);
        Ui.Settle();
    }

    [AvaloniaFact]
    public void ShowsTheSelectedDevicesBlockCommentAndOptionFlags()
    {
        var mw = WithDevice();
        Assert.NotEmpty(mw.Get<Canvas>("Block_Canvas").Children);
        // A device saved without a comment shows "No comments", and both option flags start at
        // "no".
        Assert.Equal("No comments", mw.Get<TextBox>("Textbox_Description").Text);
        Assert.True(mw.Get<RadioButton>("Rbtn_HO_no").IsChecked);
        Assert.True(mw.Get<RadioButton>("Rbtn_SO_no").IsChecked);
    }

    [AvaloniaFact]
    public void FiltersDatabasesTablesAndDevicesAndSearchesEverywhere()
    {
        var mw = WithDevice();
        mw.AddDevice("Scaler", new[] { "VGA" }, new[] { "HDMI" });
        // "sca" keeps Scaler and drops SW 8, so the device filter matches text inside the model
        // and ignores case.
        mw.Get<TextBox>("TextBox_Find_Device").Text = "sca";
        Ui.Settle();
        Assert.Equal(new[] { "Scaler" }, mw.Items("Listbox_Devices"));
        mw.Get<TextBox>("TextBox_Find_Device").Text = "";
        mw.Get<TextBox>("TextBox_Find_Table").Text = "zzz";
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Tables"));
        // "acm" matching "Acme" shows the manufacturer filter also ignores case.
        mw.Get<TextBox>("TextBox_Find_Manufacturer").Text = "acm";
        Ui.Settle();
        Assert.Equal(new[] { "Acme" }, mw.Items("Listbox_Base"));
        // Reselecting Acme and clearing the table filter brings Switchers back, and its device
        // list returns to both models.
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
        // Setting IsChecked alone does not save the flag; the click is what writes "Yes" to the
        // device's Options_Hard column.
        Ui.Click(mw.Get<RadioButton>("Rbtn_HO_yes"));
        Assert.Equal("Yes", Dm.Scalar(Dm.Db("Acme"), "SELECT Options_Hard FROM Switchers WHERE Model='SW 8'"));
        mw.AddTable("Scalers");
        mw.Get<CheckBox>("SearchEverywhereCheckBox").IsChecked = true;
        mw.Get<TextBox>("TextBox_Find_Device").Text = "SW";
        Ui.Settle();
        // With search everywhere on, entries are matched with Contains because a found entry
        // carries more than the bare model name.
        Assert.Contains(mw.Items("Listbox_Devices"), x => x.Contains("SW 8"));
        // The "no" radio is set by hand, then selecting the found entry reloads the flags from the
        // database, which turns "yes" back on.
        mw.Get<RadioButton>("Rbtn_HO_no").IsChecked = true;
        mw.Get<ListBox>("Listbox_Devices").SelectedIndex = 0;
        Ui.Settle();
        Assert.True(mw.Get<RadioButton>("Rbtn_HO_yes").IsChecked);
    }

    [AvaloniaFact]
    public void RemovesADatabase()
    {
        var mw = WithDevice();
        mw.Press("Remove selected database");
        Ui.Answer("really want to delete Acme", "Yes");
        Ui.Settle();
        // Removing a database deletes its file from the databases folder, not just its list entry.
        Assert.False(File.Exists(Dm.Db("Acme")));
        Assert.Empty(mw.Items("Listbox_Base"));
    }

    [AvaloniaFact]
    public void EditsADeviceInTheDeviceEditor()
    {
        var mw = WithDevice();
        mw.Press("Edit selected device");
        var cd = Ui.WaitFor<CreateDevice>();
        Assert.Equal("SW 8", cd.Get<TextBox>("TextBox_ShortModel").Text);
        cd.Get<TextBox>("Comment_TextBox").Text = "Eight inputs?";
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        // Saving under an existing model raises three prompts in turn: the name is already taken,
        // a confirmation to modify, and the success message.
        Ui.Answer("already in the Database");
        Ui.Answer("really want to modify", "Yes");
        Ui.Answer("was added to database");
        cd.Close();
        Ui.Settle();
        mw.Select("Listbox_Devices", "SW 8");
        Assert.Equal("Eight inputs?", mw.Get<TextBox>("Textbox_Description").Text);
        mw.Press("Edit selected device");
        cd = Ui.WaitFor<CreateDevice>();
        Assert.Equal("Eight inputs?", cd.Get<TextBox>("Comment_TextBox").Text);
        // The reopened editor shows the saved comment, and the width field reads "0" because no
        // width was ever entered.
        Assert.Equal("0", cd.Get<TextBox>("TextBox_Width").Text);
    }

    [AvaloniaFact]
    public void DrawsInputsWhoseDescriptionsHoldNoOrNoNumber()
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        mw.AddTable("Mixers");
        // Dm.Fill gives each row the description connector plus " port", so these inputs are
        // described "Nordic port" and "Analog audio input left channel port", and the first must
        // still be drawn on the block.
        mw.AddDevice("MX 1", new[] { "Nordic", "Analog audio input left channel" }, new[] { "HDMI" });
        mw.Select("Listbox_Devices", "MX 1");
        var texts = mw.Get<Canvas>("Block_Canvas").GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(texts, t => t.Contains("Nordic port"));
    }

    [AvaloniaFact]
    public void ButtonsNeedingADatabaseDoNothingWithNoneSelected()
    {
        Dm.Reset();
        var mw = Dm.OpenDeviceEdit();
        mw.Press("Remove selected database");
        mw.Press("Delete selected table");
        Ui.Click(mw.Get<Button>("Button_Devices_Add"));
        Ui.Settle();
        // With no database selected, none of the three buttons opens a dialog, so the main window
        // is the only one left.
        Assert.Equal(new[] { mw }, Ui.Windows);
    }

    [AvaloniaFact]
    public void DuplicatesADeviceUnderANewName()
    {
        var mw = WithDevice();
        Menu(mw, "Create similar device");
        var name = Ui.WaitFor<ElmeDor.EnterTheName>();
        // The suggested name is the model with "Copy" appended and no space: "SW 8" becomes "SW
        // 8Copy".
        Assert.Equal("SW 8Copy", name.Get<TextBox>("NameTextBox").Text);
        Dm.Enter("SW 16");
        var cd = Ui.WaitFor<CreateDevice>();
        Assert.Equal("SW 16", cd.Get<TextBox>("TextBox_ShortModel").Text);
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer("was added to database");
        cd.Close();
        Ui.Settle();
        Assert.Equal(new[] { "SW 16", "SW 8" }, mw.Items("Listbox_Devices"));
        // The copy keeps the original's INs column value unchanged under its new model name.
        Assert.Equal(Dm.Scalar(Dm.Db("Acme"), "SELECT INs FROM Switchers WHERE Model='SW 8'"), Dm.Scalar(Dm.Db("Acme"), "SELECT INs FROM Switchers WHERE Model='SW 16'"));
    }

    [AvaloniaFact]
    public void RemovesADevice()
    {
        var mw = WithDevice();
        mw.Press("Delete selected device");
        Ui.Answer("really want to delete the SW 8 device", "Yes");
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Devices"));
        // Deleting the device also removes its row from Full_Table, leaving a count of 0.
        Assert.Equal("0", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Full_Table"));
    }

    [AvaloniaFact]
    public void MovesADeviceToAnotherTable()
    {
        var mw = WithDevice();
        mw.AddTable("Matrix");
        mw.Select("Listbox_Tables", "Switchers");
        mw.Select("Listbox_Devices", "SW 8");
        Menu(mw, "Move device to another table");
        var tables = Ui.WaitFor<AllTables>();
        tables.Get<ListBox>("TablesListBox").SelectedItem = "Matrix";
        Ui.Click(tables.Get<Button>("SubmitBTN"));
        Ui.Settle();
        // Moving leaves no rows in Switchers and one SW 8 row in Matrix.
        Assert.Equal("0", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Switchers"));
        Assert.Equal("1", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Matrix WHERE Model='SW 8'"));
    }

    [AvaloniaFact]
    public void SavesTheDevicesParameterValues()
    {
        var mw = WithDevice();
        mw.AddParameters("List of parameters", "Weight");
        // Clearing and reselecting the device rebuilds its parameter rows so the newly added
        // Weight parameter appears, with a default value of "0".
        mw.Get<ListBox>("Listbox_Devices").SelectedIndex = -1;
        mw.Select("Listbox_Devices", "SW 8");
        var row = mw.Get<Canvas>("MainCanvas").Children.OfType<ElmeDor.UserControls.ParameterValueSmall>().Single();
        Assert.Equal("0", row.FindControl<TextBox>("ValueTextBox").Text);
        row.FindControl<TextBox>("ValueTextBox").Text = "2.5";
        Ui.Click(mw.Get<Button>("SaveParametersBTN"));
        Ui.Answer("Parameters saved");
        // Parameter values are stored in Parameters.sqlite3 in a Devices table keyed by
        // manufacturer and model.
        Assert.Equal("2.5", Dm.Scalar(Dm.Parameters, "SELECT value FROM Devices WHERE manufacturer='Acme' AND model='SW 8'"));
    }

    [AvaloniaFact]
    public void SynchronizesTheSelectedDatabaseAllDatabasesAndTheParameters()
    {
        var mw = WithDevice();
        mw.AddParameters("List of parameters", "Weight");
        mw.Press("Synchronize the selected database");
        Ui.Answer("Synchronization of Acme was successful");
        // Synchronizing one database copies its file to the shared folder and keeps the local one.
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Acme.xml")));
        Assert.True(File.Exists(Dm.Db("Acme")));
        mw.Press("Synchronize parameters and kits");
        Ui.Answer("parameter synchronization has been successfully completed");
        mw.AddDatabase("Zeta");
        mw.AddTable("Amps");
        mw.Press("Synchronize");
        Ui.Answer("synchronization of all databases and parameters was successful");
        // Synchronizing everything also copies Zeta, which was added after the first sync, and the
        // parameters file.
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Zeta.xml")));
        Assert.True(File.Exists(Path.Combine(Dm.Shared, "Parameters.sqlite3")));
        mw.Press("Manage Shared Folder");
        var shared = Ui.WaitFor<ManageShared>();
        shared.Select("ListBox_BELDAVIO_Bases", "Acme");
        Ui.Click(shared.Get<Button>("BTN_Delete"));
        Ui.Answer("Acme was removed successfully");
        // Deleting Acme from the shared folder leaves Zeta, and the tables list then shows Zeta's
        // Amps table.
        Assert.Equal(new[] { "Zeta" }, shared.Items("ListBox_BELDAVIO_Bases"));
        Assert.Equal(new[] { "Amps" }, shared.Items("ListBox_BELDAVIO_Tables"));
    }

    [AvaloniaFact]
    public void ImportsAndMergesDatabasesFromAnotherFolder()
    {
        Dm.Reset();
        string other = Path.Combine(TestApp.Home, "other");
        // Removes what an earlier run left in the other folder so MakeElsewhere starts empty.
        if (Directory.Exists(other)) Directory.Delete(other, true);
        string beta = Dm.MakeElsewhere(other, "Beta", "Cams", "C1");
        // A second Acme, holding SW 8 and SW 4, lives in a subfolder so it does not clash with
        // Beta's folder.
        string acme2 = Dm.MakeElsewhere(Path.Combine(other, "b"), "Acme", "Switchers", "SW 8", "SW 4");
        var mw = Dm.OpenDeviceEdit();
        mw.AddDatabase("Acme");
        mw.AddTable("Switchers");
        mw.AddDevice("SW 8", new[] { "HDMI" }, new[] { "HDMI" });
        Picker.Choose(beta);
        mw.Press("Import a database");
        Ui.Answer("Databases were imported");
        Assert.Equal(new[] { "Acme", "Beta" }, mw.Items("Listbox_Base").OrderBy(x => x));
        Picker.Choose(Path.Combine(other, "Gone.xml"));
        mw.Press("Import a database");
        // A chosen file that does not exist ends in a "Could not find file" message rather than an
        // import.
        Ui.Answer("Could not find file");
        Picker.Choose(acme2);
        mw.Press("Merge Databases");
        Ui.Answer("Merging was done");
        // The local Acme holds SW 8 and the other holds SW 8 and SW 4; the merge gives 2 rows, not
        // 3, so the shared model is not doubled.
        Assert.Equal("2", Dm.Scalar(Dm.Db("Acme"), "SELECT count(*) FROM Switchers"));
    }

    [AvaloniaFact]
    public void ChangesTheDatabasesFolderOpensTheLogsAndGoesBackToThePicker()
    {
        var mw = WithDevice();
        string home = Dm.Folder;
        string other = Directory.CreateTempSubdirectory("dbs").FullName;
        Picker.Choose(other);
        mw.Press("Change Databases Folder");
        Ui.Settle();
        Assert.Empty(mw.Items("Listbox_Base"));
        // Reloading the settings proves the new folder was saved; the old path is then written
        // back so later tests use the usual folder.
        ApplicationSettingsManager.Load();
        Assert.Equal(other, ApplicationSettingsManager.Current.GetCurrentDatabasePath());
        ApplicationSettingsManager.Current.SetCurrentDatabasePath(home);
        ApplicationSettingsManager.Save();
        mw.Press("View logs");
        // Viewing logs leaves an AVCAD folder under the system temp path.
        Assert.True(Directory.Exists(Path.Combine(Path.GetTempPath(), "AVCAD")));
        mw.Press("Change Mode");
        Ui.Answer("change the mode", "Yes");
        Ui.WaitFor<SelectUser>();
        // Changing mode closes the device edit window and opens the user picker.
        Assert.DoesNotContain(mw, Ui.Windows);
    }
}
