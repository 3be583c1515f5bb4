using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using System.Collections.Generic;
using System.Linq;

namespace ElmeDor.Additional
{
    /// <summary>
    /// Draws device blocks. Each connector row is _betweenLines (15) units high, and the block box
    /// starts at x = leftPoint with width Width.
    /// </summary>
    public static class CanvasClass
    {
        static int _betweenLines = 15;
        static int Width = 180;
        static int leftPoint = 70;
        /// <summary>
        /// Draws one row for each connector, or for each number in its range, with a stub line and
        /// labels outside the box. "IN" draws on the left and "OUT" draws on the right.
        /// </summary>
        public static void DrawConnectionsLines(List<Connector> list, string configuration, Canvas canvas)
        {
            int num1 = 0;
            double x1 = 0.0;
            double x2 = 0.0;
            double x3 = 0.0;
            double x4 = 0.0;
            string Alignment1 = string.Empty;
            string Alignment2 = string.Empty;
            switch (configuration)
            {
                case "IN":
                    x1 = leftPoint - 15;
                    x2 = leftPoint;
                    x3 = leftPoint - 175;
                    x4 = leftPoint + 5;
                    Alignment1 = "Right";
                    Alignment2 = "Left";
                    break;
                case "OUT":
                    x1 = leftPoint + Width;
                    x2 = leftPoint + Width + 15;
                    x3 = leftPoint + 185;
                    x4 = leftPoint + 5;
                    Alignment1 = "Left";
                    Alignment2 = "Right";
                    break;
            }
            for (int index1 = 0; index1 < list.Count; ++index1)
            {
                if (list.ElementAt(index1).Visible)
                {
                    int startNumber;
                    int connectorsQuantity = BlockCalculations.GetConnectorsQuantity(list.ElementAt(index1).Quantity, out startNumber);
                    for (int index2 = startNumber; index2 < startNumber + connectorsQuantity; ++index2)
                    {
                        // Blank slots still advance num1, so the gap they leave keeps the rows on
                        // both sides lined up.
                        if (!list.ElementAt(index1).IsEmpty)
                        {
                            Line line = new Line();
                            line.Stroke = Brushes.DarkGray;
                            line.StartPoint = new Point(x1, 47 + num1 * _betweenLines);
                            line.EndPoint = new Point(x2, 47 + num1 * _betweenLines);
                            line.StrokeThickness = 1.0;
                            Line element = line;
                            canvas.Children.Add(element);
                            Text(x3, 33 + num1 * _betweenLines, list.ElementAt(index1).ConnectorInfo, canvas, Alignment1);
                            // Ranges add a two-digit number to the description, matching the
                            // numbers written by GetConnectorsStringFromList.
                            Text(x4, 39 + num1 * _betweenLines, connectorsQuantity > 1 ? list.ElementAt(index1).Description + " " + index2.ToString("D2") : list.ElementAt(index1).Description, canvas, Alignment2);
                        }
                        ++num1;
                    }
                }
            }
        }
        /// <summary>
        /// Draws label text only, with fixed x positions and no stub lines.
        /// </summary>
        public static void DrawConnectionsTexts(List<Connector> list, string configuration, Canvas canvas)
        {
            int num1 = 0;
            double x1 = 0.0;
            double x2 = 0.0;
            string Alignment1 = string.Empty;
            string Alignment2 = string.Empty;
            switch (configuration)
            {
                case "IN":
                    x1 = -25.0;
                    x2 = 105.0;
                    Alignment1 = "Right";
                    Alignment2 = "Left";
                    break;
                case "OUT":
                    x1 = 235.0;
                    x2 = 105.0;
                    Alignment1 = "Left";
                    Alignment2 = "Right";
                    break;
            }
            for (int index1 = 0; index1 < list.Count; ++index1)
            {
                if (list.ElementAt(index1).Visible)
                {
                    int startNumber;
                    int connectorsQuantity = BlockCalculations.GetConnectorsQuantity(list.ElementAt(index1).Quantity, out startNumber);
                    for (int index2 = startNumber; index2 < startNumber + connectorsQuantity; ++index2)
                    {
                        Text(x1, 30 + num1 * _betweenLines, list.ElementAt(index1).ConnectorInfo, canvas, Alignment1);
                        Text(x2, 36 + num1 * _betweenLines, connectorsQuantity > 1 ? list.ElementAt(index1).Description + " " + index2.ToString("D2") : list.ElementAt(index1).Description, canvas, Alignment2);
                        ++num1;
                    }
                }
            }
        }
        /// <summary>
        /// The canvas height is rows × 15 + 65. For example, 4 rows gives 125. The box is 15 units
        /// shorter than that, leaving room for the power label below it.
        /// </summary>
        public static void CanvasDraw(Device dv, List<Connector> listIns, List<Connector> listOuts, Canvas BlockCanvas, List<string> typesOfSignal)
        {
            BlockCanvas.Children.Clear();
            double num1 = BlockCalculations.BlockHeight(listIns, listOuts, true);
            // The height uses visible rows, so blank slots and hidden connectors must agree with
            // the drawing loops.
            BlockCanvas.Height = num1 * _betweenLines + 3.0 * _betweenLines + 20.0;
            Rectangle element = new Rectangle();
            element.Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White;
            element.StrokeThickness = 1.0;
            element.Fill = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.White : Brushes.Black;
            element.Width = Width;
            element.Height = num1 * _betweenLines + 2.0 * _betweenLines + 6.0;
            BlockCanvas.Children.Add(element);
            Canvas.SetLeft(element, leftPoint);
            Canvas.SetTop(element, 20.0);
            Text(leftPoint, 5.0, dv.Sysname, BlockCanvas, "Center");
            DrawConnectionsLines(listIns, "IN", BlockCanvas);
            DrawConnectionsLines(listOuts, "OUT", BlockCanvas);
            Text(leftPoint, 20.0, dv.Manufacturer, BlockCanvas, "Center");
            Text(leftPoint, 29.0, dv.Model, BlockCanvas, "Center");
            // A comma decimal separator is replaced with a dot, so the power shows the same way
            // under any culture.
            Text(leftPoint, num1 * _betweenLines + 2.0 * _betweenLines + 11.0, dv.Power.ToString().Replace(",", ".") + " W", BlockCanvas, "Center");
        }
        /// <summary>
        /// Text blocks are Width - 10 wide. For "Right" the text ends near x plus that width, and
        /// for "Center" it is centred within that width.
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
