/*
 * Holds an editable list of kit and quantity pairs that starts empty and can be changed in place
 * or replaced from an Excel workbook. InsertItem, DeleteItem, AddItem and RemoveItem edit the
 * existing collection, whose own notifications update bound views. ImportItemsFromExcel instead
 * swaps in a new collection through the Kits setter, which raises PropertyChanged.
 */
using ElmeDor.Classes;
using SpreadsheetLight;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ElmeDor.Kits.VM;

internal class NewKitsVM : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string prop = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

    ObservableCollection<KitQuantity> kits = new ObservableCollection<KitQuantity>();

    public ObservableCollection<KitQuantity> Kits
    {
        get
        {
            return kits;
        }
        set
        {
            kits = value;
            OnPropertyChanged(nameof(Kits));
        }
    }

    public NewKitsVM()
    {
        Kits = GetKits();
    }

    /// <summary>
    /// The index must lie from 0 to Count inclusive, or ObservableCollection throws.
    /// </summary>
    public void InsertItem(KitQuantity item, int index)
    {
        Kits.Insert(index, item);
    }

    public void DeleteItem(int index)
    {
        Kits.RemoveAt(index);
    }

    public void AddItem(KitQuantity kq)
    {
        Kits.Add(kq);
    }

    public void RemoveItem(KitQuantity kq)
    {
        Kits.Remove(kq);   
    }

    public void ImportItemsFromExcel(string file)
    {
        Kits = GetExcelItems(file);
    }

    public static ObservableCollection<KitQuantity> GetKits()
    {
        var kits = new ObservableCollection<KitQuantity>();

        return kits;
    }

    public static ObservableCollection<KitQuantity> GetExcelItems(string filePath)
    {
        var kits = new ObservableCollection<KitQuantity>();

        using SLDocument sl = new SLDocument(filePath);

        bool success = sl.SelectWorksheet("Kits");
        // A workbook with no Kits sheet holds no kits.
        if (!success)
            return kits;

        SLWorksheetStatistics stats = sl.GetWorksheetStatistics();

        // Reading starts at row 2, so row 1 is never imported; column 1 becomes Kit and column 2
        // becomes Quantity, both as strings. If the last used row is 1 or less, the loop never
        // runs and the result is empty.
        for (int i = 2; i <= stats.EndRowIndex; i++)
        {
            // A row whose read throws is dropped and reading continues with the next row.
            try
            {
                var item = new KitQuantity();
                item.Kit = sl.GetCellValueAsString(i, 1);
                item.Quantity = sl.GetCellValueAsString(i, 2);
                kits.Add(item);
            }
            catch (Exception) { }
        }

        return kits;
    }
}
