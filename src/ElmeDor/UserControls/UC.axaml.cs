/*
 * A single connector row that lives in a Canvas, whose parents are a ScrollViewer, a Grid and a
 * Grid, and then a CreateDevice or HardOptions host. Text edits are rewritten in place and then
 * ask the host to RefreshBlock. Vertical drags reorder rows: the press stores an offset, the move
 * applies a translate, and the release rewrites ConnectorY and Index and rebuilds the canvas.
 * MoveUC sends this row's connector to the opposite canvas. StaticProperties.GlobalCanvasChange is
 * raised around these rebuilds, and the change handlers skip UpdateBlock while it is set.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using ZenvaVan;
using ElmeDor.Additional;
using ElmeDor.WPF;

namespace ElmeDor.UserControls
{
    public partial class UC : UserControl
    {
        /// <summary>
        /// Set on pointer press; cleared on release, or by a move that finds the left button
        /// already up.
        /// </summary>
        protected bool isDragging;
        /// <summary>
        /// Pointer position relative to this control at press; drag distance is measured from it.
        /// </summary>
        private Point clickPosition;
        private Point clickPositionStart;
        /// <summary>
        /// Only Y is used: it holds the last vertical translate applied while dragging, and the
        /// release adds it to deltaY and then resets it to 0.
        /// </summary>
        private Point clickPositionEnd;
        /// <summary>
        /// Canvas top of this row at press time minus 10, taken from the host. The move handler has
        /// a local of the same name, so only press and release touch this field.
        /// </summary>
        private double deltaY;
        /// <summary>
        /// Matches a number with an optional hyphen and second number, e.g. "12" or "3-5".
        /// </summary>
        private string quantityRegex = @"(\d+)(-)?(\d+)?";
        public UC()
        {
            InitializeComponent();
            // Tunnel routing lets QuantityTextBox_TextInput see typed text and mark it handled
            // before the TextBox inserts it.
            QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
        }
        public UC(List<string> Layers)
        {
            InitializeComponent();
            QuantityTextBox.AddHandler(TextInputEvent, QuantityTextBox_TextInput, RoutingStrategies.Tunnel);
            // The layer names become the combo box items.
            LayerComboBox.ItemsSource = Layers;
            // The Light colours are applied only when the theme string is exactly "Light"; any
            // other theme keeps the XAML brushes.
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
            {
                MainGrid.Background = new SolidColorBrush(Color.Parse("#FFD9E4ED"));
                LayerComboBox.Background = new SolidColorBrush(Color.Parse("#FFEFEFEF"));
            }

        }

        private void QuantityTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The caret is saved first, because assigning Text below would otherwise move it.
            int caret = QuantityTextBox.CaretIndex;
            // Получаем текущий текст из TextBox
            string text = QuantityTextBox.Text ?? string.Empty;

            // Функция замены каждого недопустимого символа на "_"
            text = text.Replace(" ", "_");
            // Each replacement swaps one character for one, so the length is unchanged and the
            // saved caret index stays in range; e.g. "2 4/6" becomes "2_4_6".
            text = text.Replace("/", "_");
            text = text.Replace("\\", "_");
            text = text.Replace("<", "_");
            text = text.Replace(">", "_");
            text = text.Replace("*", "_");
            text = text.Replace("?", "_");
            text = text.Replace("|", "_");
            text = text.Replace(":", "_");
            text = text.Replace(";", "_");
            text = text.Replace("%", "_");
            text = text.Replace("#", "_");
            text = text.Replace("$", "_");
            text = text.Replace("&", "_");
            text = text.Replace(".", "_");
            text = text.Replace("\"", "_");
            text = text.Replace("'", "_");
            // Обновляем текст в TextBox
            QuantityTextBox.Text = text;
            // Перемещаем каретку в исходную позицию
            QuantityTextBox.CaretIndex = caret;
            // Runs after the caret restore, so any change it makes to the text is not followed by
            // another caret fix here.
            CreateDevice.NormalizeQuantityText(QuantityTextBox);
            // Skipped while a canvas rebuild holds GlobalCanvasChange, so a rebuild that sets row
            // text does not trigger a refresh for every row.
            if (!StaticProperties.GlobalCanvasChange) UpdateBlock(this);
        }
        private void ConnTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int caret = ConnTextBox.CaretIndex;
            string text = ConnTextBox.Text ?? string.Empty;
            // Text longer than 8 characters, e.g. 9, only turns the background yellow; the text is
            // not shortened.
            if (text.Length > 8)
            {
                ConnTextBox.Background = Brushes.Yellow;
            }
            // Underscore, parenthesis, colon, backslash and question mark become spaces, and
            // quotes become underscores. All swaps are one for one, so the caret stays valid; e.g.
            // "IN_1(L" becomes "IN 1 L".
            text = text.Replace("_", " ");
            text = text.Replace("(", " ");
            text = text.Replace(":", " ");
            text = text.Replace("\\", " ");
            text = text.Replace("?", " ");
            text = text.Replace("\"", "_");
            text = text.Replace("'", "_");
            ConnTextBox.Text = text;
            ConnTextBox.CaretIndex = caret;
            if (!StaticProperties.GlobalCanvasChange) UpdateBlock(this);
        }
        /// <summary>
        /// Climbs four parents to reach the host, then calls RefreshBlock on a CreateDevice, or
        /// else casts the host to HardOptions. Any failed cast or null parent, for example before
        /// the row is placed on a canvas, is swallowed, so no refresh happens.
        /// </summary>
        private void UpdateBlock(UC uc)
        {

            try
            {
                var canvas = (Canvas)uc.Parent;
                var sv = (ScrollViewer)canvas.Parent;
                var g = (Grid)sv.Parent;
                var parentGrid = (Grid)g.Parent;

                if (parentGrid.Parent is CreateDevice)
                {
                    CreateDevice createDevice = (CreateDevice)parentGrid.Parent;
                    createDevice.RefreshBlock();
                }
                else
                {
                    HardOptions ho = (HardOptions)parentGrid.Parent;
                    ho.RefreshBlock();
                }

            }

            catch
            {

            }


        }
        private void QuantityTextBox_TextInput(object sender, TextInputEventArgs e)
        {
            var textBox = sender as TextBox;
            // Input is rejected whole if it holds any character other than a digit or hyphen, so
            // "12" passes and "1a" is dropped entirely.
            e.Handled = Regex.IsMatch(e.Text, "[^0-9-]+"); // Запрещаем все символы кроме цифр и дефиса
        }

        private void MarkHandled(object sender, RoutedEventArgs e)
        {
            // Stops further routing of whichever event this handler is attached to.
            e.Handled = true;
        }

        private void DescrTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int caret = DescrTextBox.CaretIndex;
            string text = DescrTextBox.Text ?? string.Empty;
            text = text.Replace("_", " ");
            text = text.Replace("(", " ");
            text = text.Replace(":", " ");
            text = text.Replace("\\", " ");
            text = text.Replace("?", " ");
            text = text.Replace("\"", "_");
            text = text.Replace("'", "_");
            DescrTextBox.Text = text;
            DescrTextBox.CaretIndex = caret;
            if (!StaticProperties.GlobalCanvasChange) UpdateBlock(this);
        }
        private void RemoveBTN_Checked(object sender, RoutedEventArgs e)
        {

        }
        
        private void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RemoveBTN_Checked_1(object sender, RoutedEventArgs e)
        {
            
            
        }

        /// <summary>
        /// Unchecked dims the row to half opacity and disables MoveUC. A null IsChecked falls into
        /// the else branch and restores full opacity. The canvas is then rebuilt and the host
        /// refreshed.
        /// </summary>
        private void StateTextBox_Click(object sender, RoutedEventArgs e)
        {
            if (StateTextBox.IsChecked == false)
            {
                this.Opacity = 0.5;
                MoveUC.IsEnabled = false;
            }
            else
            {
                this.Opacity = 1;
                MoveUC.IsEnabled = true;
            }
            var canvas = (Canvas)this.Parent;
            // The connector list is read before CanvasClean, and that list is what
            // CanvasAddConnector rebuilds from.
            List<Connector> connectors = canvas.GetConnectorsFromCanvas(true);
            this.Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                canvas.CanvasClean();
                CanvasMethods.CanvasAddConnector(connectors, canvas, true);
            }
            catch (Exception) { }
            finally
            {
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
            var sv = (ScrollViewer)canvas.Parent;
            var g = (Grid)sv.Parent;
            var parentGrid = (Grid)g.Parent;

            // The host is first tried as CreateDevice; on InvalidCastException it is cast to
            // HardOptions, and if that cast also fails the exception is not caught.
            try
            {
                CreateDevice createDevice = (CreateDevice)parentGrid.Parent;
                createDevice.RefreshBlock();
            }
            catch (InvalidCastException e1)
            {
                HardOptions ho = (HardOptions)parentGrid.Parent;
                ho.RefreshBlock();
            }
        }

        private void StateTextBox_Checked(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Records the press point and finds this row's index among the canvas children. The host's
        /// top for that index minus 10 becomes deltaY, the base for the new ConnectorY on release.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            if (e is not PointerPressedEventArgs p) return;
            var element = sender as Control;
            isDragging = true;
            clickPosition = p.GetPosition(this);
            // Keeps its previous X and takes only the press Y.
            clickPositionStart = new Point(clickPositionStart.X, clickPosition.Y);
            var can = (Canvas)this.Parent;
            var controls = ((Canvas)this.Parent).Children;
            int index = ((Canvas)this.Parent).Children.IndexOf(this);
            var sv = (ScrollViewer)can.Parent;
            var g = (Grid)sv.Parent;
            var parentGrid = (Grid)g.Parent;
            try
            {
                CreateDevice createDevice = (CreateDevice)parentGrid.Parent;
                deltaY = createDevice.GetTopOnIndex(index, can) - 10;
            }
            catch (InvalidCastException e1) 
            { 
                HardOptions ho = (HardOptions)parentGrid.Parent;
                deltaY = ho.GetTopOnIndexHO(index, can) - 10;
            }
            
        }

        /// <summary>
        /// Nothing moves until the pointer is more than 20 px from the press on either axis. A 15
        /// px drag leaves the row in place, while a 25 px downward drag shifts it by the full 25
        /// px, not by 5.
        /// </summary>
        private void Canvas_MouseMove(object sender, RoutedEventArgs e)
        {
            if (e is not PointerEventArgs p) return;
            var element = sender as Control;
            if (isDragging && element != null)
            {
                if (p.Properties.IsLeftButtonPressed)
                {
                    var pP = p.GetPosition(this);

                    double deltaX = Math.Abs(pP.X - clickPosition.X);
                    double deltaY = Math.Abs(pP.Y - clickPosition.Y);

                    if (deltaX > 20 || deltaY > 20)
                    {
                        // Only the existing X is carried over; Y is always taken fresh from the
                        // pointer offset, so the row moves only vertically.
                        var translateTransform = element.RenderTransform as TranslateTransform ?? new TranslateTransform();
                        translateTransform = new TranslateTransform(translateTransform.X, pP.Y - clickPosition.Y);
                        element.RenderTransform = translateTransform;
                        clickPositionEnd = new Point(clickPositionEnd.X, translateTransform.Y);
                    }
                }
                else { isDragging = false; }
            }
        }

        /// <summary>
        /// On release the transform is reset and the connectors are read and cleared. The dragged
        /// row's ConnectorY becomes deltaY plus the drag offset, the list is sorted by Y, and the
        /// same set of Index values is dealt out in sorted order.
        /// </summary>
        private void Canvas_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (e is not PointerReleasedEventArgs p) return;
            this.Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                if (isDragging)
                {
                    // Raised before the rebuild so the text handlers fired by it skip UpdateBlock;
                    // the inner finally lowers it again.
                    StaticProperties.GlobalCanvasChange = true;
                    isDragging = false;
                    var element = sender as Control;
                    element.RenderTransform = new TranslateTransform(0, 0);
                    if (!(this.Parent is Canvas canvas)) return;
                    var connectors = canvas.GetConnectorsFromCanvas(true);
                    canvas.CanvasClean();
                    var index = canvas.Children.IndexOf(this);
                    try
                    {
                        connectors[index].ConnectorY = deltaY + clickPositionEnd.Y;
                        connectors = connectors.OrderBy(obj => obj.ConnectorY).ToList();
                        // Example: rows with Index 0,1,2 at Y 10,40,70. Row 0 is dropped at Y 55,
                        // giving the order row1, row0, row2, which then take Index 0, 1 and 2.
                        var ints = connectors.Select(x => x.Index).OrderBy(x => x).ToList();
                        for (int i = 0; i < ints.Count; i++)
                            connectors.ElementAt(i).Index = ints.ElementAt(i);
                        // Cleared so the next drag starts from a zero offset.
                        clickPositionEnd = new Point(clickPositionEnd.X, 0);
                        CanvasMethods.CanvasAddConnector(connectors, canvas, true);
                    }
                    catch { }
                    // Soft casts here, so a missing or unknown host just skips the refresh instead
                    // of throwing.
                    var sv = canvas.Parent as ScrollViewer;
                    var g = sv?.Parent as Grid;
                    var parentGrid = g?.Parent as Grid;
                    try
                    {
                        CreateDevice createDevice = parentGrid?.Parent as CreateDevice;
                        if (createDevice != null) createDevice.RefreshBlock();
                        else
                        {
                            HardOptions ho = parentGrid?.Parent as HardOptions;
                            ho?.RefreshBlock();
                        }
                    }
                    finally 
                    {
                        // Runs even if RefreshBlock throws, so later edits are not left
                        // suppressed.
                        StaticProperties.GlobalCanvasChange = false;
                    }
                }

            }
            finally
            {
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
        }

        /// <summary>
        /// Takes this row's connector out of its canvas and renumbers the rest from 0, then appends
        /// the connector to the other canvas and renumbers that one. Both canvases are rebuilt and
        /// the host refreshed. Example: removing index 1 from 3 leaves indices 0,1, and the
        /// target's 2 connectors grow to 3, with the moved one at index 2.
        /// </summary>
        private void MoveUC_Click(object sender, RoutedEventArgs e)
        {
            // Every exception is swallowed, and the finally blocks reset both the flag and the
            // cursor.
            this.Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                StaticProperties.GlobalCanvasChange = true;
                try
                {
                    Canvas parentCanvas = (Canvas)this.Parent;
                    ScrollViewer scrollViewer = (ScrollViewer)parentCanvas.Parent;
                    Grid parentGrid = (Grid)scrollViewer.Parent;
                    Grid grid = (Grid)parentGrid.Parent;
                    List<Connector> connectorsFrom = parentCanvas.GetConnectorsFromCanvas(true);
                    int selfindex = ((Canvas)this.Parent).Children.IndexOf(this);
                    Connector connector = connectorsFrom[selfindex];
                    connectorsFrom.RemoveAt(selfindex);
                    for (int i = 0; i < connectorsFrom.Count; i++)
                    {
                        connectorsFrom.ElementAt(i).Index = i;
                    }
                    parentCanvas.CanvasClean();
                    CanvasMethods.CanvasAddConnector(connectorsFrom, parentCanvas, true);

                    if (grid.Parent is CreateDevice)
                    {
                        CreateDevice createDevice = (CreateDevice)grid.Parent;
                        Canvas anotherCanvas;
                        // Only the name "Canvas_IN" selects Canvas_OUT; a canvas with any other
                        // name sends the connector to Canvas_IN.
                        if (parentCanvas.Name == "Canvas_IN") anotherCanvas = createDevice.Canvas_OUT;
                        else anotherCanvas = createDevice.Canvas_IN;
                        List<Connector> connectorsTo = anotherCanvas.GetConnectorsFromCanvas();
                        connectorsTo.Add(connector);
                        for (int i = 0; i < connectorsTo.Count; i++)
                        {
                            connectorsTo.ElementAt(i).Index = i;
                        }
                        anotherCanvas.CanvasClean();
                        // If the target now holds more connectors than children, e.g. 5 connectors
                        // and 4 rows, AddUCtoCanvas is called once before the rebuild.
                        if (anotherCanvas.Children.Count < connectorsTo.Count) anotherCanvas.AddUCtoCanvas();
                        CanvasMethods.CanvasAddConnector(connectorsTo, anotherCanvas, true);
                        createDevice.RefreshBlock();
                        StaticProperties.GlobalCanvasChange = false;
                    }
                    else
                    {
                        HardOptions ho = (HardOptions)grid.Parent;
                        Canvas anotherCanvas;
                        if (parentCanvas.Name == "Canvas_IN") anotherCanvas = ho.Canvas_OUT;
                        else anotherCanvas = ho.Canvas_IN;
                        List<Connector> connectorsTo = anotherCanvas.GetConnectorsFromCanvas();
                        connectorsTo.Add(connector);
                        for (int i = 0; i < connectorsTo.Count; i++)
                        {
                            connectorsTo.ElementAt(i).Index = i;
                        }
                        anotherCanvas.CanvasClean();
                        if (anotherCanvas.Children.Count < connectorsTo.Count) anotherCanvas.AddUCtoCanvas();
                        CanvasMethods.CanvasAddConnector(connectorsTo, anotherCanvas, true);
                        ho.RefreshBlock();
                        StaticProperties.GlobalCanvasChange = false;
                    }
                }
                catch { }
                finally
                {
                    StaticProperties.GlobalCanvasChange = false;
                }
            }
            catch (Exception) { }
            finally 
            {
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
        }

        /// <summary>
        /// Checked fills the row with the placeholder values "Analog Audio", "1", "SPACE" and
        /// "SPACE"; unchecked clears all four. Setting these texts raises the change handlers,
        /// which may refresh the host before the canvas rebuild below.
        /// </summary>
        private void EmptyTextBox_Click_1(object sender, RoutedEventArgs e)
        {
            if (EmptyTextBox.IsChecked == true)
            {
                LayerComboBox.SelectedItem = "Analog Audio";
                QuantityTextBox.Text = "1";
                ConnTextBox.Text = "SPACE";
                DescrTextBox.Text = "SPACE";
            }
            else
            {
                LayerComboBox.SelectedIndex = -1;
                ConnTextBox.Text = "";
                DescrTextBox.Text = "";
                QuantityTextBox.Text = "";
            }
            var canvas = (Canvas)this.Parent;
            List<Connector> connectors = canvas.GetConnectorsFromCanvas(true);
            this.Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                canvas.CanvasClean();
                CanvasMethods.CanvasAddConnector(connectors, canvas, true);
            }
            catch (Exception) { }
            finally
            {
                this.Cursor = new Cursor(StandardCursorType.Arrow);
            }
            var sv = (ScrollViewer)canvas.Parent;
            var g = (Grid)sv.Parent;
            var parentGrid = (Grid)g.Parent;

            // The same CreateDevice-then-HardOptions fallback as in StateTextBox_Click; a host of
            // neither type throws from the catch.
            try
            {
                CreateDevice createDevice = (CreateDevice)parentGrid.Parent;
                createDevice.RefreshBlock();
            }
            catch (InvalidCastException e1)
            {
                HardOptions ho = (HardOptions)parentGrid.Parent;
                ho.RefreshBlock();
            }
        }

        private void LayerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the layer refreshes the host unless a canvas rebuild is in progress.
            if (!StaticProperties.GlobalCanvasChange) UpdateBlock(this);
        }
    }
}
