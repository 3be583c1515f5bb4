// Stand-in for the SpreadsheetLight package (not served here): a cell style that the stand-in
// SLDocument applies through ClosedXML.
using System.Collections.Generic;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = System.Drawing.Color;

namespace SpreadsheetLight;

public enum SLThemeColorIndexValues
{
    Accent1Color,
}

public class SLStyle
{
    private readonly Dictionary<string, (BorderStyleValues Style, XLColor Color)> _borders = new();

    public SLFont Font { get; } = new();
    public SLFill Fill { get; } = new();
    public SLBorder Border { get; }

    public SLStyle() => Border = new SLBorder(this);

    public void SetLeftBorder(BorderStyleValues style, Color color) => SetBorder("left", style, XLColor.FromColor(color));
    public void SetRightBorder(BorderStyleValues style, Color color) => SetBorder("right", style, XLColor.FromColor(color));
    public void SetTopBorder(BorderStyleValues style, Color color) => SetBorder("top", style, XLColor.FromColor(color));
    public void SetBottomBorder(BorderStyleValues style, Color color) => SetBorder("bottom", style, XLColor.FromColor(color));

    internal void SetBorder(string side, BorderStyleValues style, XLColor color) => _borders[side] = (style, color);

    internal void ApplyTo(IXLStyle target)
    {
        if (Font.Bold) target.Font.Bold = true;
        if (Fill.Solid) target.Fill.SetPatternType(XLFillPatternValues.Solid).Fill.SetBackgroundColor(Fill.Foreground);
        foreach (var (side, (style, color)) in _borders)
        {
            // Every border style other than Thick and Medium, such as Dashed or Double, is drawn
            // Thin here; SpreadsheetLight keeps the given style.
            var line = style == BorderStyleValues.Thick ? XLBorderStyleValues.Thick
                : style == BorderStyleValues.Medium ? XLBorderStyleValues.Medium : XLBorderStyleValues.Thin;
            switch (side)
            {
                case "left": target.Border.SetLeftBorder(line).Border.SetLeftBorderColor(color); break;
                case "right": target.Border.SetRightBorder(line).Border.SetRightBorderColor(color); break;
                case "top": target.Border.SetTopBorder(line).Border.SetTopBorderColor(color); break;
                default: target.Border.SetBottomBorder(line).Border.SetBottomBorderColor(color); break;
            }
        }
    }
}

public class SLFont
{
    public bool Bold { get; set; }
}

public class SLFill
{
    internal bool Solid { get; private set; }
    internal XLColor Foreground { get; private set; } = XLColor.NoColor;

    /// <summary>
    /// Any pattern other than Solid leaves the cell unfilled, where SpreadsheetLight applies that
    /// pattern.
    /// </summary>
    public void SetPatternType(PatternValues pattern) => Solid = pattern == PatternValues.Solid;

    public void SetPatternForegroundColor(Color color) => Foreground = XLColor.FromColor(color);
}

public class SLBorder
{
    private readonly SLStyle _style;

    internal SLBorder(SLStyle style) => _style = style;

    /// <summary>
    /// These ignore the color argument and always use Accent1; SpreadsheetLight uses the theme
    /// color given.
    /// </summary>
    public void SetTopBorder(BorderStyleValues style, SLThemeColorIndexValues color) => _style.SetBorder("top", style, XLColor.FromTheme(XLThemeColor.Accent1));
    public void SetBottomBorder(BorderStyleValues style, SLThemeColorIndexValues color) => _style.SetBorder("bottom", style, XLColor.FromTheme(XLThemeColor.Accent1));
    public void SetLeftBorder(BorderStyleValues style, SLThemeColorIndexValues color) => _style.SetBorder("left", style, XLColor.FromTheme(XLThemeColor.Accent1));
    public void SetRightBorder(BorderStyleValues style, SLThemeColorIndexValues color) => _style.SetBorder("right", style, XLColor.FromTheme(XLThemeColor.Accent1));
}
