using System.Linq;
using Avalonia.Media;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia;
using ElmeDor;

namespace ZenvaVan
{
    /// <summary>
    /// Draws one block: a frame, input stubs and labels on the left, and output stubs and labels on
    /// the right. All working state is static, so every instance shares the same lists and
    /// counters.
    /// </summary>
    public class CanvasDraw //Class for manual drawing in the Canvas
    {
        static int SUM_INs = 0; //Current number of inputs
        static int SUM_OUTs = 0; //Current number of outputs
        static List<string> LIST_INs = new List<string> { }; //List of all present Inputs
        static List<string> LIST_OUTs = new List<string> { }; //List of all present Outputs
        static List<string> LIST_INs_Descr = new List<string> { }; //List of all present Inputs Description
        static List<string> LIST_OUTs_Descr = new List<string> { }; //List of all present Outputs Description

        static int Between_Lines = 15; //Distance between lines of Inputs/Outputs
        static string Layer_INs; //Temporary variable for storing the number of control levels
        static string Layer_OUTs; //Temporary variable for storing the number of control levels
        static int Number; //Temporary variable for storing the value of the number before "_"
        static string Type; //Temporary variable for storing the type of entry
        static string Description; //Temporary variable for storing the description of the layer


        /// <summary>
        /// INs and OUTs hold entries separated by '\', each written as
        /// "layer:count_type(description". For example, "1:2_DMX(Port" gives two connectors of type
        /// "DMX" labelled "Port 1" and "Port 2". The value "No" means none.
        /// </summary>
        public CanvasDraw(string INs, string OUTs, Canvas BlockCanvas, string Sysname, string ShortName, string ShortModel, string Power)
        {

            // Clean all control elements on Canvas;
            BlockCanvas.Children.Clear();
            //Clean all lists
            PurgeList(LIST_INs);
            PurgeList(LIST_OUTs);
            PurgeList(LIST_INs_Descr);
            PurgeList(LIST_OUTs_Descr);
            //Clean values
            SUM_INs = 0;
            SUM_OUTs = 0;

            //Separation of inputs and outputs
            INs_Info_Divide(INs);
            OUTs_Info_Divide(OUTs);

            //Canvas Height, between components, 
            int CanvasHeight = 0,
                CanvasWidth = 130;
            // The frame height follows the larger side. For 3 inputs and 5 outputs it is 5*15+22 =
            // 97; with no connectors at all it is 2*15 = 30.
            if (SUM_INs == 0 && SUM_OUTs == 0)
                CanvasHeight = 2 * Between_Lines;
            else
                if (SUM_INs < SUM_OUTs)
                CanvasHeight = SUM_OUTs * Between_Lines + 22;
            else
                CanvasHeight = SUM_INs * Between_Lines + 22;

            // The extra 3*Between_Lines (45) leaves room for the name above the frame, which
            // starts at y=20, and for the power text at CanvasHeight+5.
            BlockCanvas.Height = CanvasHeight + 3 * Between_Lines;

            //Description of input and output location on block

            //The frame of the block.
            var rect = new Avalonia.Controls.Shapes.Rectangle()
            {
                Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White,
                StrokeThickness = 1,
                Fill = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.White : Brushes.Black,
                Width = CanvasWidth,
                Height = CanvasHeight
            };
            BlockCanvas.Children.Add(rect);
            Canvas.SetLeft(rect, 100);
            Canvas.SetTop(rect, 20);

            //Text block description
            Text(105, 5, Sysname, BlockCanvas, "Center"); //Name of hardware

            //Biproducts. Inputs to the left of the block
            for (int c = 0; c < SUM_INs; c++)
            {
                Line line = new Line();
                line.Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White;
                // Input stubs run from x=85 to the frame's left edge at x=100. The first sits at
                // y=41, and each further one is Between_Lines lower.
                line.StartPoint = new Point(85, 41 + c * Between_Lines);
                line.EndPoint = new Point(100, 41 + c * Between_Lines);
                line.StrokeThickness = 1;
                BlockCanvas.Children.Add(line);
            }

            //Biproducts. Outputs to the right of the block
            for (int c = 0; c < SUM_OUTs; c++)
            {
                Line line = new Line();
                // Output stubs start at the frame's right edge, 100+130 = 230.
                line.StartPoint = new Point(230, 41 + c * Between_Lines);
                line.EndPoint = new Point(245, 41 + c * Between_Lines);
                line.Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White;
                line.StrokeThickness = 1;
                BlockCanvas.Children.Add(line);
            }

            Text(105, 17, ShortName, BlockCanvas, "Center");
            Text(105, 25, ShortModel, BlockCanvas, "Center");
            Text(105, CanvasHeight + 5, Power + " W", BlockCanvas, "Center");

            //Text block input description
            for (int c = 0; c < SUM_INs; c++)
            {
                // Labels are 120 wide, so a right-aligned label placed at x=-25 ends at x=95, just
                // left of the stubs.
                Text(-25, 27 + c * Between_Lines, LIST_INs.ElementAt(c).ToString(), BlockCanvas, "Right");
            }
            // The lists are emptied here after drawing, and again at the start of the next
            // constructor run.
            LIST_INs.Clear();

            //Text block output description
            for (int c = 0; c < SUM_OUTs; c++)
            {
                Text(235, 27 + c * Between_Lines, LIST_OUTs.ElementAt(c).ToString(), BlockCanvas, "Left");
            }
            LIST_OUTs.Clear();

            //Text block description input kind
            for (int c = 0; c < SUM_INs; c++)
            {
                Text(105, 33 + c * Between_Lines, LIST_INs_Descr.ElementAt(c).ToString(), BlockCanvas, "Left");
            }
            LIST_INs_Descr.Clear();

            //Text block description output kind
            for (int c = 0; c < SUM_OUTs; c++)
            {
                Text(105, 33 + c * Between_Lines, LIST_OUTs_Descr.ElementAt(c).ToString(), BlockCanvas, "Right");
            }
            LIST_OUTs_Descr.Clear();
        }


        /// <summary>
        /// Each entry needs ':', '_' and '(' in that order, or indexing throws
        /// IndexOutOfRangeException; a non-numeric count throws FormatException. An empty string
        /// also throws, because it splits into one entry without ':'.
        /// </summary>
        private void INs_Info_Divide(string INs)
        {
            //Separation of control level units from each other
            string[] words = INs.Split('\\');
            //Layers
            int i = 0;
            // Reset here because Inputs adds each entry's count onto SUM_INs.
            SUM_INs = 0;
            while (i < words.Count())
            {
                var descript = words[i];
                //Separation of control level units on level number, type and description
                string[] temp_words = descript.Split(':');
                Layer_INs = temp_words[0];
                if (INs == "No") //If there is no input devices
                    return;
                Inputs(temp_words);
                i++;
            }
        }

        private void Inputs(string[] temp_words)
        { //Collecting information about the type, number and description of inputs
          //Breakdown of control level unit type information            
            string word = temp_words[1];
            temp_words = word.Split('_');
            Number = System.Convert.ToInt32(temp_words[0]); //Number
            SUM_INs = SUM_INs + Number;
            word = temp_words[1];
            temp_words = word.Split('(');
            Type = temp_words[0]; //Type

            //Inputs Layers
            //The inputs of the number of times the layer, fill the list
            for (int c = 0; c < Number; c++)
            {
                LIST_INs.Add(Type);
            }
            Description = temp_words[1]; //Description
            //Breakdown of control level unit description information                                    
            for (int c = 0; c < Number; c++)
            {
                //The inputs of the number of times the layer, fill the list of descriptions
                if (Number > 1)
                    LIST_INs_Descr.Add(Description + " " + (c + 1));
                else
                    LIST_INs_Descr.Add(Description);
            }

        }

        /// <summary>
        /// Uses the same format and the same failure cases as INs_Info_Divide, but fills the output
        /// lists.
        /// </summary>
        private void OUTs_Info_Divide(string OUTs)
        {
            //Separation of control level units from each other
            string[] words = OUTs.Split('\\');
            //Layers
            int i = 0;
            SUM_OUTs = 0;
            while (i < words.Count())
            {
                //Separation of control level units on level number, type and description
                var descript = words[i];
                string[] temp_words = descript.Split(':');
                Layer_OUTs = temp_words[0];
                if (OUTs == "No") //If there is no output devices
                    return;
                Outputs(temp_words);

                i++;
            }
        }

        private void Outputs(string[] temp_words)
        { //Collecting information about the type, number and description of inputs
          //Breakdown of control level unit type information
            string word = temp_words[1];
            temp_words = word.Split('_');
            Number = System.Convert.ToInt32(temp_words[0]); //Number
            SUM_OUTs = SUM_OUTs + Number;
            word = temp_words[1];
            temp_words = word.Split('(');
            Type = temp_words[0]; //Type

            //Out Layers
            //The Output of the number of times the layer, fill the list
            for (int c = 0; c < Number; c++)
            {
                LIST_OUTs.Add(Type);
            }
            Description = temp_words[1]; //Description

            //Breakdown of control level unit description information
            for (int c = 0; c < Number; c++)
            {
                //The inputs of the number of times the layer, fill the list of descriptions
                if (Number > 1)
                    LIST_OUTs_Descr.Add(Description + " " + (c + 1));
                else
                    LIST_OUTs_Descr.Add(Description);
            }

        }

        //Text functions --------------------------------------------
        private void Text(double x, double y, string text, Canvas BlockCanvas, string Alignment)
        {
            //description of the block
            var textB1 = new Avalonia.Controls.TextBlock();

            // A fixed width of 120 makes Left and Right alignment relative to a box that starts at
            // x. Any other Alignment value keeps the default alignment.
            textB1.Width = 120;
            textB1.FontSize = 10;
            textB1.Text = text;

            if (Alignment.Equals("Right"))
            {
                textB1.TextAlignment = TextAlignment.Right;
            }
            if (Alignment.Equals("Left"))
            {
                textB1.TextAlignment = TextAlignment.Left;
            }
            if (Alignment.Equals("Center"))
            {
                textB1.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
                textB1.TextAlignment = TextAlignment.Center;
            }
            // Any theme other than "Light" gets white text.
            textB1.Foreground = new SolidColorBrush(ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Colors.Black : Colors.White, 1);
            Canvas.SetLeft(textB1, x);
            Canvas.SetTop(textB1, y);
            BlockCanvas.Children.Add(textB1);
        }

        //Functions working with lists
        private void PurgeList(List<string> ConnectorList)
        {
            //Cleaning the List
            ConnectorList.Clear();
        }
    }
}
