/*
 * Builds and reads a vertical stack of UC rows on an Avalonia Canvas, each row 40 units apart and
 * 20 units from the left. CanvasRedrawUC and AddUCtoCanvas create the rows. CanvasAddConnector
 * copies Connector values into rows that already exist, CanvasClean blanks them, and
 * GetConnectorsFromCanvas turns them back into Connector objects. The order of canvas.Children is
 * the shared key: on-screen position, child index and Connector.Index all refer to it. Rows must
 * therefore exist before connectors are written into them.
 */
using ElmeDor.Additional;
using ElmeDor.Layers;
using ElmeDor.UserControls;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElmeDor.WPF
{
    public static class CanvasMethods
    {
        /// <summary>
        /// Replaces every child with quantity new rows, each offered the layer names from
        /// Layers.Layers.GetLayers(). The canvas height is set to fit them: for quantity 3 it is
        /// 120, with rows at Top 0, 40 and 80. A quantity of 0 leaves an empty canvas of height 0.
        /// </summary>
        public static void CanvasRedrawUC(int quantity, Canvas canvas)
        {
            canvas.Children.Clear();
            canvas.Height = quantity * 40;

            for (int i = 0; i < quantity; i++)
            {
                var uc = new UC(Layers.Layers.GetLayers().Keys.ToList());
                canvas.Children.Add(uc);
                Canvas.SetLeft(uc, 20);
                Canvas.SetTop(uc, i * 40);
            }

            // Адаптивность (ШИРИНА)
            canvas.SizeChanged += (s, e) =>
            {
                // On each size change every UC child gets the canvas width minus 40, leaving 20 on
                // each side given Left 20. A 500-wide canvas gives 460-wide rows.
                foreach (var child in canvas.Children.OfType<UC>())
                {
                    child.Width = canvas.Bounds.Width - 40;
                }
            };
        }

        /// <summary>
        /// Appends one row below the existing ones: the height grows by 40, and Top is computed
        /// after the add as (count - 1) * 40. With 4 rows already present the new one lands at 160.
        /// Its width is set once from the current Bounds.
        /// </summary>
        public static void AddUCtoCanvas(this Canvas canvas)
        {
            canvas.Height += 40;

            var newUC = new UC(Layers.Layers.GetLayers().Keys.ToList())
            {
                Width = canvas.Bounds.Width - 40,
            };
            canvas.Children.Add(newUC);

            Canvas.SetLeft(newUC, 20);
            Canvas.SetTop(newUC, (canvas.Children.Count - 1) * 40);
        }

        /// <summary>
        /// Fills rows by list position: the nth connector goes into the nth child, so the canvas
        /// needs at least as many UC rows as the list has items. Layer names become combo-box
        /// indexes through Layers.GetLayerNumber.
        /// </summary>
        public static void CanvasAddConnector(List<Connector> list, Canvas canvas)
        {
            int index = 0;
            foreach (Connector conn in list)
            {
                var layer = conn.Layer;
                var item = (UC)canvas.Children[index];
                var indexlayer = Layers.Layers.GetLayerNumber(layer);

                // An empty connector still has all its values copied into the row. Its layer,
                // quantity, connector and description fields are then hidden and the Empty box is
                // checked; the else branch shows those fields and unchecks it.
                if (conn.IsEmpty == true)
                {
                    item.LayerComboBox.SelectedIndex = indexlayer;
                    item.QuantityTextBox.Text = conn.Quantity;
                    item.ConnTextBox.Text = conn.ConnectorInfo;
                    item.DescrTextBox.Text = conn.Description;
                    item.StateTextBox.IsChecked = conn.Visible;

                    item.LayerComboBox.IsVisible = false;
                    item.QuantityTextBox.IsVisible = false;
                    item.ConnTextBox.IsVisible = false;
                    item.DescrTextBox.IsVisible = false;
                    item.EmptyTextBox.IsChecked = true;
                }
                else
                {
                    item.LayerComboBox.SelectedIndex = indexlayer;
                    item.QuantityTextBox.Text = conn.Quantity;
                    item.ConnTextBox.Text = conn.ConnectorInfo;
                    item.DescrTextBox.Text = conn.Description;
                    item.StateTextBox.IsChecked = conn.Visible;

                    item.LayerComboBox.IsVisible = true;
                    item.QuantityTextBox.IsVisible = true;
                    item.ConnTextBox.IsVisible = true;
                    item.DescrTextBox.IsVisible = true;
                    item.EmptyTextBox.IsChecked = false;
                }
                index++;
            }
        }

        /// <summary>
        /// Unlike the other overload, each connector goes to the child named by conn.Index, not to
        /// its list position. The Visible and Empty boxes are set before the fields. An exception
        /// for one connector, such as an Index past the last child, is caught; that connector is
        /// left out while the rest are still applied.
        /// </summary>
        public static void CanvasAddConnector(List<Connector> list, Canvas canvas, bool IsDragNDrop)
        {
            int index = 0;
            foreach (Connector conn in list)
            {
                try
                {
                    var layer = conn.Layer;
                    var item = (UC)canvas.Children[conn.Index];
                    item.StateTextBox.IsChecked = conn.Visible;
                    item.EmptyTextBox.IsChecked = conn.IsEmpty;

                    // A hidden connector gets its move control disabled and opacity 0.5. Visible
                    // ones keep whatever they had; CanvasClean restores enabled and opacity 1.
                    if (conn.Visible == false)
                    {
                        item.MoveUC.IsEnabled = false;
                        item.Opacity = 0.5;
                    }

                    var indexlayer = Layers.Layers.GetLayerNumber(layer);

                    // The Empty box, just set from conn.IsEmpty, decides whether the data fields
                    // are hidden, as in the list-position overload.
                    if (item.EmptyTextBox.IsChecked == true)
                    {
                        item.LayerComboBox.SelectedIndex = indexlayer;
                        item.QuantityTextBox.Text = conn.Quantity;
                        item.ConnTextBox.Text = conn.ConnectorInfo;
                        item.DescrTextBox.Text = conn.Description;

                        item.LayerComboBox.IsVisible = false;
                        item.QuantityTextBox.IsVisible = false;
                        item.ConnTextBox.IsVisible = false;
                        item.DescrTextBox.IsVisible = false;
                    }
                    else
                    {
                        item.LayerComboBox.SelectedIndex = indexlayer;
                        item.QuantityTextBox.Text = conn.Quantity;
                        item.ConnTextBox.Text = conn.ConnectorInfo;
                        item.DescrTextBox.Text = conn.Description;

                        item.LayerComboBox.IsVisible = true;
                        item.QuantityTextBox.IsVisible = true;
                        item.ConnTextBox.IsVisible = true;
                        item.DescrTextBox.IsVisible = true;
                    }
                }
                catch (Exception)
                {
                }
                index++;
            }
        }

        /// <summary>
        /// Blanks every row without removing it: text emptied, state checked, no layer selected
        /// (index -1), move enabled and full opacity. Every child must be a UC for the cast to
        /// succeed.
        /// </summary>
        public static void CanvasClean(this Canvas canvas)
        {
            foreach (var child in canvas.Children)
            {
                var item = (UC)child;
                item.QuantityTextBox.Text = "";
                item.ConnTextBox.Text = "";
                item.DescrTextBox.Text = "";
                item.StateTextBox.IsChecked = true;
                item.LayerComboBox.SelectedIndex = -1;
                item.MoveUC.IsEnabled = true;
                item.Opacity = 1;
            }
        }

        private static string quantityRegex = @"(\d+)(-)?(\d+)?";
        /// <summary>
        /// Vertical spacing used by the bool overload of GetConnectorsFromCanvas.
        /// </summary>
        private static double connectorDistance = 40;

        /// <summary>
        /// Reads back only rows that have a layer and a non-empty quantity. ConnectorY counts kept
        /// rows only, 30 apart from 0, while Index keeps the child position. With rows 0 and 2
        /// filled and row 1 blank, the results have Y 0 and 30 and Index 0 and 2. Blank connector
        /// or description text becomes a single space.
        /// </summary>
        public static List<Connector> GetConnectorsFromCanvas(this Canvas canvas)
        {
            List<Connector> list = new List<Connector>();
            double yToSet = -30;
            int index = -1;

            foreach (UC item in canvas.Children)
            {
                // Incremented before the try, so it counts every child, including skipped ones.
                index++;

                try
                {
                    Connector conn = new Connector();

                    // IsChecked is nullable; .Value throws when it is null, and the catch then
                    // drops that row.
                    conn.Visible = item.StateTextBox.IsChecked.Value;
                    if (item.LayerComboBox.SelectedItem == null || item.QuantityTextBox.Text == "")
                    {
                        continue;
                    }

                    conn.Layer = item.LayerComboBox.SelectedItem.ToString();
                    conn.Quantity = item.QuantityTextBox.Text;
                    conn.ConnectorY = yToSet + 30;
                    conn.Index = index;
                    yToSet += 30;

                    if (item.ConnTextBox.Text == "")
                    {
                        conn.ConnectorInfo = " ";
                    }
                    else
                    {
                        conn.ConnectorInfo = item.ConnTextBox.Text;
                    }

                    if (item.DescrTextBox.Text == "")
                    {
                        conn.Description = " ";
                    }
                    else
                    {
                        conn.Description = item.DescrTextBox.Text;
                    }

                    // A row is an empty placeholder only when its layer is "Analog Audio", its
                    // quantity "1" and both texts exactly "SPACE".
                    if (conn.Layer == "Analog Audio" && conn.Quantity == "1" && conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                    {
                        conn.IsEmpty = true;
                    }
                    else
                    {
                        conn.IsEmpty = false;
                    }
                    list.Add(conn);
                }
                catch (Exception)
                {
                }
            }
            return list;
        }
        /// <summary>
        /// Returns one connector per UC child, so list positions match child positions. Y advances
        /// by 40 for each row read without an exception, so with none the nth row (from 0) gets
        /// ConnectorY 40·n. Blank connector or description text is left unset rather than replaced
        /// by a space.
        /// </summary>
        public static List<Connector> GetConnectorsFromCanvas(this Canvas canvas, bool something)
        {
            List<Connector> list = new List<Connector>();
            double yToSet = -connectorDistance;
            int index = -1;

            foreach (UC item in canvas.Children)
            {
                index++;

                try
                {
                    Connector conn = new Connector();

                    conn.Visible = item.StateTextBox.IsChecked.Value;

                    if (item.LayerComboBox.SelectedItem == null)
                    {
                        // A row with no layer still yields a connector, carrying only Index, Y and
                        // Visible; the next branch adds the layer when quantity is empty.
                        list.Add(new Connector() { Index = index, ConnectorY = yToSet + connectorDistance, Visible = item.StateTextBox.IsChecked.Value });
                        yToSet += connectorDistance;
                        continue;
                    }

                    if (item.QuantityTextBox.Text == "")
                    {
                        list.Add(new Connector() { Index = index, ConnectorY = yToSet + connectorDistance, Visible = item.StateTextBox.IsChecked.Value, Layer = item.LayerComboBox.SelectedItem.ToString() });
                        yToSet += connectorDistance;
                        continue;
                    }

                    conn.Layer = item.LayerComboBox.SelectedItem.ToString();
                    conn.Quantity = item.QuantityTextBox.Text;
                    conn.ConnectorY = yToSet + connectorDistance;
                    conn.Index = index;
                    yToSet += connectorDistance;

                    if (item.ConnTextBox.Text != "")
                    {
                        conn.ConnectorInfo = item.ConnTextBox.Text;
                    }

                    if (item.DescrTextBox.Text != "")
                    {
                        conn.Description = item.DescrTextBox.Text;
                    }

                    if (conn.Layer == "Analog Audio" && conn.Quantity == "1" && conn.Description == "SPACE" && conn.ConnectorInfo == "SPACE")
                    {
                        conn.IsEmpty = true;
                    }
                    else
                    {
                        conn.IsEmpty = false;
                    }

                    list.Add(conn);
                }
                catch (Exception)
                {
                    // A row that throws still adds a connector holding only its Index, so the list
                    // length equals the child count. yToSet is not advanced for it.
                    list.Add(new Connector() { Index = index });
                }
            }
            return list;
        }
    }
}
