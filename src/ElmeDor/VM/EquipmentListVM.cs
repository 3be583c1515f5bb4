/*
 * Keeps an observable list of equipment items for binding, and fills it from the Equipment List
 * sheet of a workbook, where each row gives manufacturer, model and quantity. Importing swaps in a
 * whole new collection, while the add, insert and delete methods change the current one in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SpreadsheetLight;

namespace ElmeDor.VM
{
    public class EquipmentListVM : INotifyPropertyChanged
    {
        #region Notify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        public ObservableCollection<ExcelItem> ExcelItems
        {
            get => excelItems;
            // Raising PropertyChanged lets bound views pick up a replaced collection, while
            // in-place edits rely on the collection's own change events.
            set
            {
                excelItems = value;
                OnPropertyChanged();
            }
        }

        #region Private Fields
        private ObservableCollection<ExcelItem> excelItems = new ObservableCollection<ExcelItem>();
        #endregion

        #region Constructors
        public EquipmentListVM()
        {
            ExcelItems = new ObservableCollection<ExcelItem>();
        }
        #endregion

        #region Public Methods
        public void ImportItemsFromExcel(string file)
        {
            ExcelItems = GetExcelItems(file);
        }

        public void AddEquipmentItem(ExcelItem item)
        {
            ExcelItems.Add(item);
        }

        public void InsertEquipmentItem(ExcelItem item , int index)
        {
            // index may equal Count to append, and beyond that Insert throws.
            ExcelItems.Insert(index , item);
        }
        public void DeleteEquipmentItem(int index)
        {
            ExcelItems.RemoveAt(index);
        }

        public void DeleteEquipmentItem(ExcelItem item)
        {
            // Only the first matching item is removed, and nothing happens if none matches.
            ExcelItems.Remove(item);
        }

        public static ObservableCollection<ExcelItem> GetExcelItems(string filePath)
        {
            ObservableCollection<ExcelItem> ExcelItems = new ObservableCollection<ExcelItem>();
            using SLDocument sl = new SLDocument(filePath);
            // A workbook with no Equipment List sheet holds no equipment.
            if (!sl.SelectWorksheet("Equipment List"))
                return ExcelItems;
            SLWorksheetStatistics stats = sl.GetWorksheetStatistics();
            // Reading starts at row 2, so row 1 is never read, and columns 1 to 3 map to
            // manufacturer, model and quantity.
            for (int row = 2; row <= stats.EndRowIndex; row++)
            {
                // A row that throws while being read is dropped, and reading moves on to the next
                // row.
                try
                {
                    ExcelItem item = new ExcelItem();
                    item.Manufacturer = sl.GetCellValueAsString(row, 1);
                    item.Model = sl.GetCellValueAsString(row, 2);
                    item.Quantity = sl.GetCellValueAsString(row, 3);
                    // An empty quantity ends the list: with rows 2 to 5 filled and a blank
                    // quantity in row 4, only rows 2 and 3 are returned.
                    if (item.Quantity == "")
                        break;
                    ExcelItems.Add(item);
                }
                catch (Exception) { }
            }
            return ExcelItems;
        }
        #endregion
    }
}
