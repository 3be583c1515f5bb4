/*
 * Shows the devices and additional items of one kit in two data grids, both read from the
 * KitsDevices and KitsAdditional tables of Parameters.sqlite3 in the current database folder. Each
 * data constructor first makes sure that file and both tables exist, then fills the grids filtered
 * by kit id. The add, edit and delete handlers open dialogs or a confirmation box, change rows,
 * and reload the affected grid by re-querying with _kit.ID. Those handlers depend on _kit, which
 * only the Kit constructor sets; the KitQuantity constructor hides the add buttons and works from
 * _kitQ.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using ElmeDor.Classes;

using ElmeDor.Analogs.GUI;
using System.IO;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace ElmeDor.Kits.GUI;

public partial class KitItems : Avalonia.Controls.Window
{

    /// <summary>
    /// The kit being edited; only the Kit constructor assigns it, and every handler's reload query
    /// filters by its ID.
    /// </summary>
    Kit _kit;
    /// <summary>
    /// Set only by the KitQuantity constructor, whose Kit text is matched against title and version
    /// to find the kit id.
    /// </summary>
    KitQuantity _kitQ;
    /// <summary>
    /// Folder that holds Parameters.sqlite3; every connection string is built by combining it with
    /// that file name.
    /// </summary>
    string _addressOfBases = "";
    public KitItems()
    {
        // Builds the controls only, leaving every field at its default and both grids without
        // items.
        InitializeComponent();

    }



    public KitItems(Kit kit)
    {
        InitializeComponent();

        // Applies the theme stored in the application settings before any content is loaded.
        this.RequestedThemeVariant = (Avalonia.Styling.ThemeVariant)ApplicationSettingsManager.GetCurrentTheme();

        // The window title is "title-version", for example a kit titled Base with version 2 shows
        // "Base-2".
        this.Title = $"{kit.KitTitle}-{kit.KitVersion}";


        _kit = kit;

        #region DataBase Settings

        string databasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        _addressOfBases = databasePath;

        _addressOfBases = (databasePath);



        // An empty file is created when missing so that the following queries open an existing
        // database.
        if (File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")) == false)
        {
            // The using block disposes the stream at once, so the file handle is released before
            // SQLite opens the file.
            using (File.Create(Path.Combine(_addressOfBases, "Parameters.sqlite3"))) { };
        }


        // IF NOT EXISTS makes these statements harmless on every open, so existing rows are kept.
        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "CREATE TABLE IF NOT EXISTS KitsDevices ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250))");
        SoftDatabase.RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";", "CREATE TABLE IF NOT EXISTS KitsAdditional ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), description VARCHAR(250), quantity VARCHAR(250))");
        
        // Rows are selected by kit_id, which stores the kit's ID as text.
        List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsDevices WHERE kit_id='{kit.ID}'");
        List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsAdditional WHERE kit_id='{kit.ID}'");

        // Assigning a fresh list replaces the grid's contents; later reloads use the same
        // assignment instead of changing the old list.
        this.DevicesDataGrid.ItemsSource = kitsDevices;
        this.AdditionalDataGrid.ItemsSource = kitsAdditional;

        #endregion

        // Only the Light theme gets a fixed background color on MainGrid; other themes keep the
        // default.
        if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
        {
            var mainGrid = this.MainGrid;
            if (mainGrid != null)
            {
                mainGrid.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
            }
        }
    }


    public KitItems(KitQuantity kit)
    {
        InitializeComponent();


        this.RequestedThemeVariant = (Avalonia.Styling.ThemeVariant)ApplicationSettingsManager.GetCurrentTheme();

        this.Title = $"{kit.Kit}";


        _kitQ = kit;
        #region Context Menu
        // Both grids get the same new ContextMenu with no items, so whatever menu they carried
        // before is replaced.
        var contextMenu = new ContextMenu();
        this.DevicesDataGrid.ContextMenu = contextMenu;

        this.AdditionalDataGrid.ContextMenu = contextMenu;

        // The window is read-only here: with no kit, nothing can be added to it.
        this.AddKitDevice.IsVisible = false;
        this.AddKitAdditional.IsVisible = false;
        #endregion



        #region DataBase Settings

        string databasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        _addressOfBases = databasePath;

        _addressOfBases = (databasePath);


        if (File.Exists(Path.Combine(_addressOfBases, "Parameters.sqlite3")) == false)
        {
            using (File.Create(Path.Combine(_addressOfBases, "Parameters.sqlite3"))) { };
        }


        SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", "CREATE TABLE IF NOT EXISTS KitsDevices ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), manufacturer VARCHAR(250), model VARCHAR(250), quantity VARCHAR(250))");
        SoftDatabase.RunQuery("Data Source=" + Path.Combine(_addressOfBases, "Parameters.sqlite3") + ";", "CREATE TABLE IF NOT EXISTS KitsAdditional ( id INTEGER PRIMARY KEY AUTOINCREMENT, kit_id VARCHAR(250), description VARCHAR(250), quantity VARCHAR(250))");
        // Finds the kit id by matching title, a space and version against _kitQ.Kit, doubling
        // single quotes so the text stays one SQL literal; for example "Base 2" matches title Base
        // with version 2.
        string kitId = SoftDatabase.ReturnValue($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT id FROM Kits WHERE(kit_title || \" \" || kit_version)= '{Convert.ToString(_kitQ.Kit)?.Replace("'", "''")}'");
        // kitId, as returned by the lookup, is used as the filter for both grids.
        List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsDevices WHERE kit_id='{kitId}'");
        List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsAdditional WHERE kit_id='{kitId}'");

        this.DevicesDataGrid.ItemsSource = kitsDevices;
        this.AdditionalDataGrid.ItemsSource = kitsAdditional;

        #endregion



        if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
        {
            var mainGrid = this.MainGrid;
            if (mainGrid != null)
            {
                mainGrid.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
            }
        }
    }
    /// <summary>
    /// Repeats the add dialog while the user saves and asks to add another, reloading the grid
    /// after each saved row.
    /// </summary>
    private async void AddKitDevice_Click(object sender, RoutedEventArgs e)
    {

        CreateKitDevice ckd = new CreateKitDevice(_kit);

        bool? result;
        bool again;

        do
        {
            // Waits until the dialog closes; a true result means it was confirmed.
            result = await ckd.ShowDialog<bool?>(this);

            // Another round runs only when the dialog returned true and its own show-again flag is
            // set.
            again = result == true && ckd.GetShowAgain();
            if (again)
            {
                // Reloading here lets the user see each new row before the next dialog opens.
                List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsDevices WHERE kit_id='{_kit.ID}'");
                this.DevicesDataGrid.ItemsSource = kitsDevices;

                // создаём новый диалог для следующего добавления
                ckd = new CreateKitDevice(_kit);
            }

        } while (again);

        // если пользователь закрыл окно крестиком — обновляем таблицу
        if (result != true || ckd.GetShowAgain() == false)
        {
            // The loop ends only when result is not true or GetShowAgain returned false, so unless
            // that flag changes between calls this branch runs and the grid shows rows saved by
            // the last dialog.
            List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsDevices WHERE kit_id='{_kit.ID}'");
            this.DevicesDataGrid.ItemsSource = kitsDevices;
        }




    }

    /// <summary>
    /// Edits the selected device in a dialog built from that row and does nothing when no device is
    /// selected.
    /// </summary>
    private async void EditKitDeviceClick(object sender, RoutedEventArgs e)
    {
        if (this.DevicesDataGrid.SelectedItem is KitDevice selectedItem)
        {
            KitDevice SelectedKitDevice = this.DevicesDataGrid.SelectedItem as KitDevice;

            CreateKitDevice ckd = new CreateKitDevice(SelectedKitDevice);

            bool? result = await ckd.ShowDialog<bool?>(this);

            if (result == true)
            {
                // The grid is reloaded only when the dialog returns true; a cancelled or closed
                // dialog leaves it as shown.
                List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsDevices WHERE kit_id='{_kit.ID}'");
                this.DevicesDataGrid.ItemsSource = kitsDevices;
            }
        }




    }


    /// <summary>
    /// Deletes the selected device after a Yes/No confirmation; any other answer leaves the table
    /// unchanged.
    /// </summary>
    private async void DeleteKitDeviceClick(object sender, RoutedEventArgs e)
    {

        if (this.DevicesDataGrid.SelectedItem is KitDevice selectedItem)
        {
            var message = await MessageBox.Show("Do you want to delete this item?", "Information", MessageBox.MessageBoxButton.YesNo);


            if (message == MessageBox.MessageBoxResult.Yes)
            {
                // The row is removed by its own id, not by kit, so only that single entry goes.
                SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"DELETE from KitsDevices WHERE id = '{selectedItem.ID}'");

                // Reloading after the delete keeps the grid in line with the table.
                List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsDevices WHERE kit_id='{_kit.ID}'");
                this.DevicesDataGrid.ItemsSource = kitsDevices;

            }
        }
    }


    /// <summary>
    /// Same flow as device editing, applied to the additional-items grid and table.
    /// </summary>
    private async void EditKitAdditionalClick(object sender, RoutedEventArgs e)
    {
        if (this.AdditionalDataGrid.SelectedItem is KitAdditional selectedItem)
        {
            KitAdditional SelectedKitAdditionals = this.AdditionalDataGrid.SelectedItem as KitAdditional;


            CreateKitAdditional cka = new CreateKitAdditional(SelectedKitAdditionals);



            bool? result = await cka.ShowDialog<bool?>(this);

            if (result == true)
            {
                List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsAdditional WHERE kit_id='{_kit.ID}'");
                this.AdditionalDataGrid.ItemsSource = kitsAdditional;
            }



        }
    }

    /// <summary>
    /// Same confirm, delete and reload sequence as for devices, applied to KitsAdditional.
    /// </summary>
    private async void DeleteAdditionalClick(object sender, RoutedEventArgs e)
    {

        if (this.AdditionalDataGrid.SelectedItem is KitAdditional selectedItem)
        {
            var message = await MessageBox.Show("Do you want to delete this item?", "Information", MessageBox.MessageBoxButton.YesNo);


            if (message == MessageBox.MessageBoxResult.Yes)
            {
                SoftDatabase.RunQuery($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"DELETE from KitsAdditional WHERE id = '{selectedItem.ID}'");

                List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsAdditional WHERE kit_id='{_kit.ID}'");
                this.AdditionalDataGrid.ItemsSource = kitsAdditional;

            }
        }
    }

    /// <summary>
    /// Mirrors AddKitDevice_Click for additional items, with the same loop and final reload.
    /// </summary>
    private async void AddKitAdditional_Click(object sender, RoutedEventArgs e)
    {

        CreateKitAdditional cka = new CreateKitAdditional(_kit);

        bool? result;
        bool again;

        do
        {
            // A closed Avalonia window cannot be shown again, which is why each new round needs a
            // new dialog instance.
            result = await cka.ShowDialog<bool?>(this);

            again = result == true && cka.GetShowAgain();
            if (again)
            {
                List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsAdditional WHERE kit_id='{_kit.ID}'");
                this.AdditionalDataGrid.ItemsSource = kitsAdditional;

                // создаём новый диалог для следующего добавления
                cka = new CreateKitAdditional(_kit);
            }

        } while (again);

        // если пользователь закрыл окно крестиком — обновляем таблицу
        if (result != true || cka.GetShowAgain() == false)
        {
            List<KitAdditional> kitsAdditional = SoftDatabase.ReturnKitsAdditional($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")}", $"SELECT * FROM KitsAdditional WHERE kit_id='{_kit.ID}'");
            this.AdditionalDataGrid.ItemsSource = kitsAdditional;
        }




    }

    /// <summary>
    /// Opens the analog selection for the selected device; SelectedItem is passed as is, and the
    /// as-cast yields null when nothing or something other than a KitDevice is selected.
    /// </summary>
    private async void ChangeAnalogDeviceClick(object sender, RoutedEventArgs e)
    {
        KitDevice deviceKit = this.DevicesDataGrid.SelectedItem as KitDevice;
        SelectAnalog selectAnalog = new SelectAnalog(deviceKit);
        // This dialog returns no result, so the grid below is reloaded however it was closed.
        await selectAnalog.ShowDialog(this);


        List<KitDevice> kitsDevices = SoftDatabase.ReturnKitsDevices($"Data Source={Path.Combine(_addressOfBases, "Parameters.sqlite3")};", $"SELECT * FROM KitsDevices WHERE kit_id='{_kit.ID}'");
        this.DevicesDataGrid.ItemsSource = kitsDevices;
    }


}
