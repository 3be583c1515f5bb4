/*
 * Edits an equipment list of device rows and kit rows through two view models, each bound as the
 * DataContext of its own grid. Opening a workbook asks both view models to import from the same
 * path. Saving writes devices to an "Equipment List" sheet and kits to a "Kits" sheet, each under
 * a header row. Device edits go through ChangeModel or SelectAnalog and kit edits through
 * SelectKit; an edit removes the old row and inserts the new one at the same index.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using ElmeDor.Analogs.GUI;
using ElmeDor.Classes;
using ElmeDor.Kits.GUI;
using ElmeDor.Kits.VM;
using ElmeDor.VM;
using SpreadsheetLight;

namespace ElmeDor.GUI;

/// <summary>
/// An equipment list: device rows (manufacturer, model, quantity) and kit rows, read from and
/// saved to an Excel file with the sheets "Equipment List" and "Kits".
/// </summary>
public partial class WorkWithEquipmentLists : Window
{
    private readonly EquipmentListVM _equipment = new EquipmentListVM();
    private readonly NewKitsVM _kits = new NewKitsVM();

    public WorkWithEquipmentLists()
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        // Each grid gets its own view model, so device rows and kit rows stay separate.
        EquipmentDataGrid.DataContext = _equipment;
        KitsDataGrid.DataContext = _kits;
    }

    private async void OpenBTN_Click(object sender, RoutedEventArgs e)
    {
        using var dialog = new OpenFileDialog { Title = "Open equipment list", Filter = "Excel Files (*.xlsx)|*xlsx" };
        // A cancelled dialog returns false, and nothing is loaded.
        if (!await dialog.ShowDialog(this)) return;
        try
        {
            // Devices are imported before kits; if the device import throws, the kits are not read
            // and the message is shown instead.
            _equipment.ImportItemsFromExcel(dialog.SelectedPath);
            _kits.ImportItemsFromExcel(dialog.SelectedPath);
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    private async void SaveBTN_Click(object sender, RoutedEventArgs e)
    {
        using var dialog = new SaveFileDialog { Title = "Save equipment list", Filter = "Excel Files (*.xlsx)|*xlsx", FileName = "Equipment List.xlsx" };
        if (!await dialog.ShowDialog(this)) return;
        try
        {
            // The workbook is built fresh on every save. The default first sheet is renamed for
            // devices, and AddWorksheet makes the new sheet the current one, so the kit cells
            // below are written to Kits.
            using var sl = new SLDocument();
            sl.RenameWorksheet(SLDocument.DefaultFirstSheetName, "Equipment List");
            sl.SetCellValue(1, 1, "Manufacturer");
            sl.SetCellValue(1, 2, "Model");
            sl.SetCellValue(1, 3, "Quantity");
            // Row 1 holds headers, so data starts at row 2 and moves down one row per item; three
            // devices fill rows 2 to 4.
            int row = 2;
            foreach (ExcelItem item in _equipment.ExcelItems)
            {
                sl.SetCellValue(row, 1, item.Manufacturer);
                sl.SetCellValue(row, 2, item.Model);
                sl.SetCellValue(row, 3, item.Quantity);
                row++;
            }
            sl.AddWorksheet("Kits");
            sl.SetCellValue(1, 1, "Kit");
            sl.SetCellValue(1, 2, "Quantity");
            // The row counter restarts for the second sheet.
            row = 2;
            foreach (KitQuantity kit in _kits.Kits)
            {
                sl.SetCellValue(row, 1, kit.Kit);
                sl.SetCellValue(row, 2, kit.Quantity);
                row++;
            }
            sl.SaveAs(dialog.SelectedPath);
            await MessageBox.Show("File saved", "Information", MessageBox.MessageBoxButton.OK);
        }
        catch (Exception ex)
        {
            await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
        }
    }

    /// <summary>
    /// Asks for a device with ChangeModel, again while "submit and add another" is used, and hands
    /// each one to add.
    /// </summary>
    private async Task AskForDevices(Action<ExcelItem> add)
    {
        // Declared outside the loop so that the while condition can read the last dialog.
        ChangeModel dialog;
        do
        {
            dialog = new ChangeModel();
            // Closing or cancelling the dialog stops the loop; devices already handed to add stay
            // in the list.
            if (!await dialog.ShowDialog<bool>(this)) return;
            add(new ExcelItem { Manufacturer = dialog.GetManufacturer(), Model = dialog.GetModel(), Quantity = dialog.GetQuantity() });
        } while (dialog.GetShowAgain());
    }

    private async void AddDeviceBTN_Click(object sender, RoutedEventArgs e)
    {
        await AskForDevices(_equipment.AddEquipmentItem);
    }

    private async void InsertDeviceBTN_Click(object sender, RoutedEventArgs e)
    {
        // With no selection SelectedIndex is -1, so the insert position is clamped to the top.
        int index = Math.Max(EquipmentDataGrid.SelectedIndex, 0);
        // The post-increment moves the insert point after each device, so one session keeps its
        // entry order; starting at 2, three devices land at 2, 3 and 4.
        await AskForDevices(item => _equipment.InsertEquipmentItem(item, index++));
    }

    private async void EditDeviceBTN_Click(object sender, RoutedEventArgs e)
    {
        if (EquipmentDataGrid.SelectedItem is not ExcelItem item) return;
        var dialog = new ChangeModel(item.Manufacturer, item.Model, item.Quantity);
        if (!await dialog.ShowDialog<bool>(this)) return;
        ReplaceDevice(item, dialog.GetManufacturer(), dialog.GetModel(), dialog.GetQuantity());
    }

    private void DeleteDeviceBTN_Click(object sender, RoutedEventArgs e)
    {
        if (EquipmentDataGrid.SelectedItem is ExcelItem item) _equipment.DeleteEquipmentItem(item);
    }

    /// <summary>
    /// SelectAnalog writes the chosen replacement into the settings and closes.
    /// </summary>
    private async void AnalogBTN_Click(object sender, RoutedEventArgs e)
    {
        if (EquipmentDataGrid.SelectedItem is not ExcelItem item) return;
        // Both fields are cleared first, so an empty manufacturer after the window closes means no
        // analog was chosen.
        ApplicationSettingsManager.Current.AnalogDeviceManufacturer = string.Empty;
        ApplicationSettingsManager.Current.AnalogDeviceModel = string.Empty;
        await new SelectAnalog(item).ShowDialog(this);
        if (string.IsNullOrEmpty(ApplicationSettingsManager.Current.AnalogDeviceManufacturer)) return;
        ReplaceDevice(item, ApplicationSettingsManager.Current.AnalogDeviceManufacturer, ApplicationSettingsManager.Current.AnalogDeviceModel, item.Quantity);
    }

    // ExcelItem raises no change events, so the row is replaced in the collection.
    private void ReplaceDevice(ExcelItem item, string manufacturer, string model, string quantity)
    {
        // The position is taken before deletion so that the replacement goes back into the same
        // slot.
        int index = _equipment.ExcelItems.IndexOf(item);
        _equipment.DeleteEquipmentItem(index);
        _equipment.InsertEquipmentItem(new ExcelItem { Manufacturer = manufacturer, Model = model, Quantity = quantity }, index);
    }

    private async void AddKitBTN_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new SelectKit();
        // The kit is added only when the dialog closes with true.
        if (await dialog.ShowDialog<bool>(this))
            _kits.AddItem(new KitQuantity { Kit = dialog.ReturnKit(), Quantity = dialog.ReturnQuantity() });
    }

    private async void EditKitBTN_Click(object sender, RoutedEventArgs e)
    {
        if (KitsDataGrid.SelectedItem is not KitQuantity kit) return;
        var dialog = new SelectKit(kit);
        if (!await dialog.ShowDialog<bool>(this)) return;
        int index = _kits.Kits.IndexOf(kit);
        _kits.DeleteItem(index);
        _kits.InsertItem(new KitQuantity { Kit = dialog.ReturnKit(), Quantity = dialog.ReturnQuantity() }, index);
    }

    private void DeleteKitBTN_Click(object sender, RoutedEventArgs e)
    {
        if (KitsDataGrid.SelectedItem is KitQuantity kit) _kits.RemoveItem(kit);
    }

    private async void KitItemsBTN_Click(object sender, RoutedEventArgs e)
    {
        if (KitsDataGrid.SelectedItem is KitQuantity kit) await new KitItems(kit).ShowDialog(this);
    }

    private async void ChangeModeBTN_Click(object sender, RoutedEventArgs e)
    {
        // A confirmed mode change opens the user selection window before this one closes.
        if (await MessageBox.Show("Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo) == MessageBox.MessageBoxResult.Yes)
        {
            new SelectUser().Show();
            Close();
        }
    }
}
