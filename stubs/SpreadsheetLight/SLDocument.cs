// Stand-in for the SpreadsheetLight package (not served here): the members that ElmeDor calls,
// handing the real .xlsx reading and writing on to ClosedXML. Rows and columns are 1-based.
using System;
using System.Globalization;
using ClosedXML.Excel;

namespace SpreadsheetLight;

public class SLDocument : IDisposable
{
    public const string DefaultFirstSheetName = "Sheet1";

    private readonly XLWorkbook _workbook;
    private IXLWorksheet _sheet;

    public SLDocument()
    {
        _workbook = new XLWorkbook();
        _sheet = _workbook.AddWorksheet(DefaultFirstSheetName);
    }

    public SLDocument(string path)
    {
        _workbook = new XLWorkbook(path);
        _sheet = _workbook.Worksheet(1);
    }

    public bool RenameWorksheet(string oldName, string newName)
    {
        if (!_workbook.TryGetWorksheet(oldName, out var sheet)) return false;
        sheet.Name = newName;
        return true;
    }

    public bool AddWorksheet(string name)
    {
        if (_workbook.TryGetWorksheet(name, out _)) return false;
        _sheet = _workbook.AddWorksheet(name);
        return true;
    }

    public bool SelectWorksheet(string name)
    {
        if (!_workbook.TryGetWorksheet(name, out var sheet)) return false;
        _sheet = sheet;
        return true;
    }

    public SLWorksheetStatistics GetWorksheetStatistics() => new()
    {
        EndRowIndex = _sheet.LastRowUsed()?.RowNumber() ?? 0,
        EndColumnIndex = _sheet.LastColumnUsed()?.ColumnNumber() ?? 0,
    };

    public string GetCellValueAsString(int row, int column) =>
        Valid(row, column) ? _sheet.Cell(row, column).Value.ToString(CultureInfo.InvariantCulture) : string.Empty;

    public bool SetCellValue(int row, int column, string value)
    {
        if (!Valid(row, column)) return false;
        _sheet.Cell(row, column).Value = value;
        return true;
    }

    public bool SetCellValue(int row, int column, int value)
    {
        if (!Valid(row, column)) return false;
        _sheet.Cell(row, column).Value = value;
        return true;
    }

    public bool SetCellStyle(int row, int column, SLStyle style) => SetCellStyle(row, column, row, column, style);

    public bool SetCellStyle(int startRow, int startColumn, int endRow, int endColumn, SLStyle style)
    {
        if (!Valid(startRow, startColumn) || !Valid(endRow, endColumn)) return false;
        style.ApplyTo(_sheet.Range(startRow, startColumn, endRow, endColumn).Style);
        return true;
    }

    public bool Filter(int startRow, int startColumn, int endRow, int endColumn)
    {
        if (!Valid(startRow, startColumn) || !Valid(endRow, endColumn)) return false;
        _sheet.Range(startRow, startColumn, endRow, endColumn).SetAutoFilter();
        return true;
    }

    public void AutoFitColumn(int startColumn, int endColumn)
    {
        if (startColumn >= 1 && endColumn >= startColumn) _sheet.Columns(startColumn, endColumn).AdjustToContents();
    }

    public void SaveAs(string path) => _workbook.SaveAs(path);

    public void CloseWithoutSaving() => _workbook.Dispose();

    public SLStyle CreateStyle() => new();

    public void Dispose() => _workbook.Dispose();

    /// <summary>
    /// Only indices below 1 are rejected; SpreadsheetLight also returns false for rows past
    /// 1,048,576 or columns past 16,384.
    /// </summary>
    private static bool Valid(int row, int column) => row >= 1 && column >= 1;
}

public class SLWorksheetStatistics
{
    public int EndRowIndex { get; set; }
    public int EndColumnIndex { get; set; }
}
