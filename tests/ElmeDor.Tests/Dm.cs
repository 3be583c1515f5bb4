using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Data.Sqlite;
using ZenvaVan;

namespace ElmeDor.Tests;

/// <summary>
/// What the tests do as a user of the program: an emptied databases folder, the device edit
/// window as the mode picker opens it, and its buttons and dialogs.
/// </summary>
public static class Dm
{
    public static string Folder => ApplicationSettingsManager.Current.GetCurrentDatabasePath();
    public static string Shared => ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath();
    public static string Parameters => Path.Combine(Folder, "Parameters.sqlite3");

    /// <summary>
    /// Empties the databases and shared folders and closes every window.
    /// </summary>
    public static void Reset()
    {
        foreach (var w in Ui.Windows.ToList()) w.Close();
        SqliteConnection.ClearAllPools();
        foreach (var dir in new[] { Folder, Shared })
        {
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }
    }

    public static T Get<T>(this Window w, string name) where T : Control => w.FindControl<T>(name);

    /// <summary>
    /// The button whose icon carries this tooltip.
    /// </summary>
    public static Button Tip(this Window w, string tip) =>
        w.GetLogicalDescendants().OfType<Button>().First(b => b.Content is Control c && Equals(ToolTip.GetTip(c), tip) || Equals(ToolTip.GetTip(b), tip));

    public static void Press(this Window w, string tip) => Ui.Click(w.Tip(tip));

    public static void Enter(string name)
    {
        var dialog = Ui.WaitFor<EnterTheName>();
        dialog.Get<TextBox>("NameTextBox").Text = name;
        Ui.Click(dialog.Get<Button>("SubmitBTN"));
        Ui.Settle();
    }

    public static MainWindow OpenDeviceEdit()
    {
        var mw = new MainWindow();
        mw.Show();
        Ui.Settle();
        return mw;
    }

    public static void Select(this Window w, string list, string item)
    {
        w.Get<ListBox>(list).SelectedItem = w.Get<ListBox>(list).Items.Cast<object>().First(x => x.ToString() == item);
        Ui.Settle();
    }

    public static List<string> Items(this Window w, string list) =>
        w.Get<ListBox>(list).Items.Cast<object>().Select(x => x.ToString()).ToList();

    public static void AddDatabase(this MainWindow mw, string name)
    {
        mw.Press("Add new database");
        Enter(name);
        mw.Select("Listbox_Base", name);
    }

    public static void AddTable(this MainWindow mw, string name)
    {
        mw.Press("Add new table");
        Enter(name);
        mw.Select("Listbox_Tables", name);
    }

    /// <summary>
    /// Adds a device through the device editor: its model, system name, and one IN row and one
    /// OUT row of each given connector.
    /// </summary>
    public static void AddDevice(this MainWindow mw, string model, string[] ins, string[] outs)
    {
        mw.Press("Add new device");
        var cd = Ui.WaitFor<CreateDevice>();
        cd.Fill(model, ins, outs);
        Ui.Click(cd.Get<Button>("BTN_Add_To_Base"));
        Ui.Answer("was added to database");
        cd.Close();
        Ui.Settle();
    }

    public static void Fill(this CreateDevice cd, string model, string[] ins, string[] outs)
    {
        cd.Get<TextBox>("TextBox_ShortModel").Text = model;
        cd.Get<TextBox>("TextBox_Sysname").Text = model.Replace(" ", "");
        Rows(cd.Get<Canvas>("Canvas_IN"), ins);
        Rows(cd.Get<Canvas>("Canvas_OUT"), outs);
        Ui.Settle();
    }

    private static void Rows(Canvas canvas, string[] connectors)
    {
        var rows = canvas.Children.OfType<UserControls.UC>().ToList();
        for (int i = 0; i < connectors.Length; i++)
        {
            rows[i].FindControl<ComboBox>("LayerComboBox").SelectedIndex = 0;
            rows[i].FindControl<TextBox>("QuantityTextBox").Text = "1";
            rows[i].FindControl<TextBox>("ConnTextBox").Text = connectors[i];
            rows[i].FindControl<TextBox>("DescrTextBox").Text = connectors[i] + " port";
        }
    }

    public static string Scalar(string file, string sql)
    {
        using var conn = new SqliteConnection("Data Source=" + file);
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        return Convert.ToString(cmd.ExecuteScalar());
    }

    public static string Db(string name) => Path.Combine(Folder, name + ".xml");

    /// <summary>
    /// Adds parameters through the parameters list that the window opens from its button.
    /// </summary>
    public static void AddParameters(this Window owner, string tip, params string[] names)
    {
        owner.Press(tip);
        var list = Ui.WaitFor<GUI.ParametersList>();
        foreach (var name in names)
        {
            Ui.Click(list.Get<Button>("AddParameterBTN"));
            var edit = Ui.WaitFor<GUI.CreateEditParameter>();
            edit.Get<TextBox>("ParameterTitleTextBox").Text = name;
            Ui.Click(edit.Get<Button>("SubmitBTN"));
            Ui.Settle();
        }
        list.Close();
        Ui.Settle();
    }

    /// <summary>
    /// Makes a manufacturer database in another folder through a device edit window opened on it,
    /// then points the settings back at the databases folder.
    /// </summary>
    public static string MakeElsewhere(string folder, string database, string table, params string[] models)
    {
        string home = Folder;
        Directory.CreateDirectory(folder);
        ApplicationSettingsManager.Current.SetCurrentDatabasePath(folder);
        var mw = OpenDeviceEdit();
        mw.AddDatabase(database);
        mw.AddTable(table);
        foreach (var m in models) mw.AddDevice(m, new[] { "HDMI" }, new[] { "HDMI" });
        mw.Close();
        ApplicationSettingsManager.Current.SetCurrentDatabasePath(home);
        SqliteConnection.ClearAllPools();
        return Path.Combine(folder, database + ".xml");
    }
}
