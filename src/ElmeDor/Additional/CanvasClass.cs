/*
 * Draws one device as a block on an Avalonia Canvas. The block is a framed rectangle 180 wide at x
 * 70, with the system name above it, manufacturer and model at its top, power at its bottom,
 * inputs as short stubs with labels on the left and outputs on the right. CanvasDraw clears the
 * canvas, sizes it from the row count returned by BlockCalculations.BlockHeight, then calls
 * DrawConnectionsLines once per side. Rows are 15 units apart, and each slot of a ranged or
 * multiple Quantity takes its own row. All text goes through Text, which picks black or white from
 * the application theme.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace ElmeDor.Additional
{
    public static class CanvasClass
    {
        /// <summary>
        /// Vertical distance between connector rows; each connector y position below is a fixed
        /// offset plus row times this.
        /// </summary>
        static int _betweenLines = 15;
        static int Width = 180;
        static int leftPoint = 70;
        public static void DrawConnectionsLines(List<Connector> list, string configuration, Canvas canvas)
        {
            int row = 0;
            double lineStartX = 0.0;
            double lineEndX = 0.0;
            double infoX = 0.0;
            double descriptionX = 0.0;
            string infoAlignment = string.Empty;
            string descriptionAlignment = string.Empty;
            // IN puts the stub at x 55 to 70, just left of the block, with the type label
            // right-aligned ending near x 65 and the description left-aligned inside the block
            // from x 75. OUT mirrors this: the stub runs from 250 to 265, the type label starts at
            // 255, and the description is right-aligned ending near 245. Any other value leaves
            // every position at 0 and sets no alignment.
            switch (configuration)
            {
                case "IN":
                    lineStartX = leftPoint - 15;
                    lineEndX = leftPoint;
                    infoX = leftPoint - 175;
                    descriptionX = leftPoint + 5;
                    infoAlignment = "Right";
                    descriptionAlignment = "Left";
                    break;
                case "OUT":
                    lineStartX = leftPoint + Width;
                    lineEndX = leftPoint + Width + 15;
                    infoX = leftPoint + 185;
                    descriptionX = leftPoint + 5;
                    infoAlignment = "Left";
                    descriptionAlignment = "Right";
                    break;
            }
            for (int connectorIndex = 0; connectorIndex < list.Count; ++connectorIndex)
            {
                if (list.ElementAt(connectorIndex).Visible)
                {
                    int startNumber;
                    int connectorsQuantity = BlockCalculations.GetConnectorsQuantity(list.ElementAt(connectorIndex).Quantity, out startNumber);
                    // Quantity "3" runs number from 1 to 3 and "5-7" runs it from 5 to 7; one row
                    // is used per number.
                    for (int number = startNumber; number < startNumber + connectorsQuantity; ++number)
                    {
                        // Blank slots still advance row, so the gap they leave keeps the rows on
                        // both sides lined up.
                        if (!list.ElementAt(connectorIndex).IsEmpty)
                        {
                            Line line = new Line();
                            line.Stroke = Brushes.DarkGray;
                            // The stub sits at 47 plus row times 15, the type label 14 above it
                            // and the description 8 above it. For row 0 that is y 47, 33 and 39.
                            line.StartPoint = new Point(lineStartX, 47 + row * _betweenLines);
                            line.EndPoint = new Point(lineEndX, 47 + row * _betweenLines);
                            line.StrokeThickness = 1.0;
                            canvas.Children.Add(line);
                            Text(infoX, 33 + row * _betweenLines, list.ElementAt(connectorIndex).ConnectorInfo, canvas, infoAlignment);
                            // Multi-slot items get a two-digit suffix, so "Mic" over "5-7" reads
                            // "Mic 05" to "Mic 07"; a single slot shows the description alone.
                            Text(descriptionX, 39 + row * _betweenLines, connectorsQuantity > 1 ? list.ElementAt(connectorIndex).Description + " " + number.ToString("D2") : list.ElementAt(connectorIndex).Description, canvas, descriptionAlignment);
                        }
                        ++row;
                    }
                }
            }
        }
        /// <summary>
        /// Lays out the same rows as DrawConnectionsLines with text only, at fixed x positions. It
        /// also labels blank slots, since IsEmpty is not checked.
        /// </summary>
        public static void DrawConnectionsTexts(List<Connector> list, string configuration, Canvas canvas)
        {
            int row = 0;
            double infoX = 0.0;
            double descriptionX = 0.0;
            string infoAlignment = string.Empty;
            string descriptionAlignment = string.Empty;
            switch (configuration)
            {
                case "IN":
                    infoX = -25.0;
                    descriptionX = 105.0;
                    infoAlignment = "Right";
                    descriptionAlignment = "Left";
                    break;
                case "OUT":
                    infoX = 235.0;
                    descriptionX = 105.0;
                    infoAlignment = "Left";
                    descriptionAlignment = "Right";
                    break;
            }
            for (int connectorIndex = 0; connectorIndex < list.Count; ++connectorIndex)
            {
                if (list.ElementAt(connectorIndex).Visible)
                {
                    int startNumber;
                    int connectorsQuantity = BlockCalculations.GetConnectorsQuantity(list.ElementAt(connectorIndex).Quantity, out startNumber);
                    for (int number = startNumber; number < startNumber + connectorsQuantity; ++number)
                    {
                        Text(infoX, 30 + row * _betweenLines, list.ElementAt(connectorIndex).ConnectorInfo, canvas, infoAlignment);
                        Text(descriptionX, 36 + row * _betweenLines, connectorsQuantity > 1 ? list.ElementAt(connectorIndex).Description + " " + number.ToString("D2") : list.ElementAt(connectorIndex).Description, canvas, descriptionAlignment);
                        ++row;
                    }
                }
            }
        }
        public static void CanvasDraw(Device dv, List<Connector> listIns, List<Connector> listOuts, Canvas BlockCanvas, List<string> typesOfSignal)
        {
            // Clearing first makes each call a full redraw.
            BlockCanvas.Children.Clear();
            double rows = BlockCalculations.BlockHeight(listIns, listOuts, true);
            // For 6 rows the canvas is 6*15+45+20 = 155 high, and the rectangle below is 6*15+30+6
            // = 126 high, starting at y 20.
            BlockCanvas.Height = rows * _betweenLines + 3.0 * _betweenLines + 20.0;
            Rectangle element = new Rectangle();
            // The frame contrasts with the theme: a black stroke on white for "Light", white on
            // black otherwise.
            element.Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White;
            element.StrokeThickness = 1.0;
            element.Fill = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.White : Brushes.Black;
            element.Width = Width;
            element.Height = rows * _betweenLines + 2.0 * _betweenLines + 6.0;
            BlockCanvas.Children.Add(element);
            Canvas.SetLeft(element, leftPoint);
            Canvas.SetTop(element, 20.0);
            Text(leftPoint, 5.0, dv.Sysname, BlockCanvas, "Center");
            DrawConnectionsLines(listIns, "IN", BlockCanvas);
            DrawConnectionsLines(listOuts, "OUT", BlockCanvas);
            Text(leftPoint, 20.0, dv.Manufacturer, BlockCanvas, "Center");
            Text(leftPoint, 29.0, dv.Model, BlockCanvas, "Center");
            // Power is formatted with the current culture and any comma is then turned into a dot,
            // so 12,5 becomes "12.5 W". It sits at rows*15+41, which is y 131 for 6 rows.
            Text(leftPoint, rows * _betweenLines + 2.0 * _betweenLines + 11.0, dv.Power.ToString().Replace(",", ".") + " W", BlockCanvas, "Center");
        }
        /// <summary>
        /// Adds a 160-wide text block in size 10 at x, y. "Right" and "Left" set the text alignment
        /// only, "Center" also centers the block horizontally, and any other string keeps the
        /// defaults. The theme "Light" gives black text and any other theme gives white.
        /// </summary>
        private static void Text(double x, double y, string text, Canvas canvas, string alignment)
        {
            TextBlock element = new TextBlock();
            element.Width = Width - 10;
            element.FontSize = 10.0;
            element.Text = text;
            if (alignment.Equals("Right"))
                element.TextAlignment = TextAlignment.Right;
            if (alignment.Equals("Left"))
                element.TextAlignment = TextAlignment.Left;
            if (alignment.Equals("Center"))
            {
                element.HorizontalAlignment = HorizontalAlignment.Center;
                element.TextAlignment = TextAlignment.Center;
            }
            element.Foreground = new SolidColorBrush(ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Colors.Black : Colors.White);
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
            canvas.Children.Add(element);
        }
    }
}
