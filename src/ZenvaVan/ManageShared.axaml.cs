/*
 * Lists the SQLite database files kept with an .xml extension in the shared database folder, shows
 * the user tables of the chosen one, and deletes either a whole file or a single table. The
 * constructor makes sure the folder exists, fills the database list from the file names, selects
 * the first entry and loads its tables through FillDataComboBases. The selection handler repeats
 * that load whenever the database changes. Deleting a table goes through DropTable, and after
 * either delete the lists are rebuilt so the removed entry disappears.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Data.Sqlite;
using System.IO;
using ElmeDor;

namespace ZenvaVan;

public partial class ManageShared : Window
{
    /// <summary>
    /// Name of the database last loaded into the table list, without its extension; being static,
    /// it is shared by every ManageShared window.
    /// </summary>
    private static string Database;
    private static string Table;
    public ManageShared()
    {
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Runs before Directory.GetFiles below, which would throw if the folder were missing.
        CheckFolderExist(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath());
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        CanResize = true;
        // Only *.xml files are listed, and each is later opened by its name plus ".xml", so a
        // database named Parts is read from Parts.xml in the shared folder.
        string[] fileEntries = Directory.GetFiles(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "*.xml");
        foreach (string filePath in fileEntries)
        {
            ListBox_BELDAVIO_Bases.Items.Add(Path.GetFileNameWithoutExtension(filePath));
        }

        if (ListBox_BELDAVIO_Bases.Items.Count != 0)
        {
            if (ListBox_BELDAVIO_Bases.SelectedIndex == -1)
            { ListBox_BELDAVIO_Bases.SelectedIndex = 0; }
            Database = ListBox_BELDAVIO_Bases.SelectedValue.ToString();
            FillDataComboBases(Database, ListBox_BELDAVIO_Tables);
        }
        // Checked separately because the table list stays empty when there is no database or the
        // first one has no user tables.
        if (ListBox_BELDAVIO_Tables.Items.Count != 0)
        {
            if (ListBox_BELDAVIO_Tables.SelectedIndex == -1)
                ListBox_BELDAVIO_Tables.SelectedIndex = 0;
            Table = ListBox_BELDAVIO_Tables.SelectedValue.ToString();
        }
    }
    /// <summary>
    /// Reads the table names from sqlite_master and puts them in LB as a fresh list on each call,
    /// replacing what it showed before.
    /// </summary>
    private void FillDataComboBases(string database, ListBox LB)
    {
        List<string> bases = new List<string>();
        using (var connection = new SqliteConnection("Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), database + ".xml")))
        {
            connection.Open();

            // Skips SQLite's own sequence table and three fixed tables, so only the other tables
            // appear, sorted by name.
            string sql = @"
            SELECT name  
            FROM sqlite_master 
            WHERE type='table' 
              AND name NOT IN ('sqlite_sequence','Options','Options_Hard','Full_Table') 
            ORDER BY name";

            using (var cmd = connection.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        bases.Add(reader.GetString(0));
                    }
                }
            }
        }
        LB.ItemsSource = bases;
    }
    private void ListBox_BELDAVIO_Bases_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (ListBox_BELDAVIO_Bases.Items.Count != 0)
        {
            if (ListBox_BELDAVIO_Bases.SelectedIndex == -1)
            { ListBox_BELDAVIO_Bases.SelectedIndex = 0; }
            // While a removal is changing the list the index above does not take; the delete
            // selects the first database again once it is done.
            if (ListBox_BELDAVIO_Bases.SelectedValue == null) return;
            Database = ListBox_BELDAVIO_Bases.SelectedValue.ToString();
            FillDataComboBases(Database, ListBox_BELDAVIO_Tables);
            // After a reload nothing is selected, so the first table is picked to keep a selection
            // for the table delete button.
            if (ListBox_BELDAVIO_Tables.SelectedIndex == -1) ListBox_BELDAVIO_Tables.SelectedIndex = 0;
        }
    }
    /// <summary>
    /// CreateDirectory also creates any missing parent folders of the path.
    /// </summary>
    private void CheckFolderExist(string Path)
    {
        if (!Directory.Exists($@"{Path}"))
        {
            DirectoryInfo di = Directory.CreateDirectory(Path);
        }
    }

    private void BTN_Delete_Click(object sender, RoutedEventArgs e)
    {
        if (ListBox_BELDAVIO_Bases.SelectedItem == null)
            return;
        var SelectedItem = ListBox_BELDAVIO_Bases.SelectedItem.ToString();
        // Releases pooled connections so no idle handle still holds the file open when it is
        // deleted.
        SqliteConnection.ClearAllPools();
        File.Delete(Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), SelectedItem + ".xml"));
        ListBox_BELDAVIO_Bases.Items.Remove(SelectedItem);
        MessageBox.Show(SelectedItem + " was removed successfully", "Information", MessageBox.MessageBoxButton.OK);
        if (ListBox_BELDAVIO_Bases.Items.Count == 0)
        {
            ListBox_BELDAVIO_Tables.ItemsSource = null;
            ListBox_BELDAVIO_Bases.ItemsSource = null;
        }
        else
        {
            var bases = ListBox_BELDAVIO_Bases.ItemsSource;
            ListBox_BELDAVIO_Bases.ItemsSource = null;
            ListBox_BELDAVIO_Bases.ItemsSource = bases;
            // Setting the index raises SelectionChanged, which loads the tables of the newly
            // selected database.
            ListBox_BELDAVIO_Bases.SelectedIndex = 0;
        }
        // Setting ItemsSource to null and back makes the table list redraw from its current
        // source.
        var tables = ListBox_BELDAVIO_Tables.ItemsSource;
        ListBox_BELDAVIO_Tables.ItemsSource = null;
        ListBox_BELDAVIO_Tables.ItemsSource = tables;

    }

    private void BTN_Delete_Tables_Click(object sender, RoutedEventArgs e)
    {
        // Both a database and a table must be selected, since each name is needed to find what to
        // drop.
        if (ListBox_BELDAVIO_Bases.SelectedItem == null || ListBox_BELDAVIO_Tables.SelectedValue == null)
            return;
        var BaseName = ListBox_BELDAVIO_Bases.SelectedItem.ToString();
        var TableName = ListBox_BELDAVIO_Tables.SelectedValue.ToString();
        DropTable(BaseName, TableName);
        MessageBox.Show(TableName + " was removed successfully", "Information", MessageBox.MessageBoxButton.OK);
        
        // Reloads the table names so the dropped table no longer appears.
        FillDataComboBases(BaseName,ListBox_BELDAVIO_Tables);
        var tables = ListBox_BELDAVIO_Tables.ItemsSource;
        ListBox_BELDAVIO_Tables.ItemsSource = null;
        ListBox_BELDAVIO_Tables.ItemsSource = tables;
    }
    /// <summary>
    /// Wraps a name in double quotes and doubles any quote inside it, so my"tab becomes "my""tab"
    /// and is read as one identifier.
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
    /// <summary>
    /// Deletes the rows first, while the table's triggers still exist, then drops three triggers
    /// named from the table; for Parts these are Delete_From_Full_Because_Parts,
    /// Insert_to_Full_from_Parts and Update_Full_Because_Parts.
    /// </summary>
    private void DropTable(string BaseName,string TableName)
    {
        using (var connection = new SqliteConnection($@"Data Source=" + Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), BaseName + ".xml") + ";"))
        {
            connection.Open();
            using (var cmd = connection.CreateCommand())
            {
                try
                {
                    cmd.CommandText = "DELETE FROM " + QuoteIdentifier(TableName);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DROP TRIGGER " + QuoteIdentifier("Delete_From_Full_Because_" + TableName);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DROP TRIGGER " + QuoteIdentifier("Insert_to_Full_from_" + TableName);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "DROP TRIGGER " + QuoteIdentifier("Update_Full_Because_" + TableName);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs whether or not the earlier steps succeeded; an error here is not caught
                    // and leaves the method.
                    cmd.CommandText = "DROP TABLE " + QuoteIdentifier(TableName);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
            }
            connection.Close();
        }
    }
}
