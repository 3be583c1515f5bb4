/*
 * Builds the CreateDevice window's whole control tree in code, with no markup file.
 * InitializeComponent fills a three-by-three main grid with device name and dimension fields,
 * input and output row lists, power and unit choice, a tabbed block preview and parameter area,
 * action buttons and a comment box. Each control kept in a field is also registered by name and
 * subscribed to its event handlers as it is created. Static factory helpers give repeated
 * captions, value boxes and icon buttons a common style, loading icons from embedded assets.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using DocumentFormat.OpenXml.Drawing.Diagrams;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

using IOPath = System.IO.Path;
using Point = Avalonia.Point;
using Path = System.IO.Path;
using AvaloniaGroupBox = GroupBox.Avalonia.Controls.GroupBox;


namespace ZenvaVan
{
    public partial class CreateDevice : Window
    {
        /// <summary>
        /// The control fields are null until InitializeComponent assigns them, so it must run
        /// before any code reads them.
        /// </summary>
        internal Grid MainGrid;
        internal TextBox TextBox_ShortName;
        internal TextBox TextBox_ShortModel;
        internal TextBox TextBox_Sysname;
        internal TextBox TextBox_Width;
        internal TextBox TextBox_Height;
        internal TextBox TextBox_Depth;
        internal ComboBox Width_ComboBox;
        internal ComboBox Height_ComboBox;
        internal Label LayerInLabel;
        internal Label QuantityInLabel;
        internal Label ConnectorInLabel;
        internal Label DescriptionInLabel;
        internal ScrollViewer ScrollViewerIns;
        internal Canvas Canvas_IN;
        internal TextBox TextBox_Power;
        internal RadioButton Metric_RBTN;
        internal RadioButton Inches_RBTN;
        internal TabItem TabItem_Device;
        internal ScrollViewer ScrollViewerBlock;
        internal Canvas Block_Canvas_Create;
        internal TabItem TabItem_Parameters;
        internal Canvas MainCanvas;
        internal Button SaveParametersBTN;
        internal Button BTN_Test_Block;
        internal Button BTN_Add_To_Base;
        internal Button AddHard_BTN;
        internal Button AddSoft_BTN;
        internal Button Button_Base_Import;
        internal TextBox Comment_TextBox;
        internal Label LayerOutLabel;
        internal Label QuantityOutLabel;
        internal Label ConnectorOutLabel;
        internal Label DescriptionOutLabel;
        internal ScrollViewer ScrollViewerOuts;
        internal Canvas Canvas_OUT;
        /// <summary>
        /// These two panels start with zero width and get no Grid row or column, so they sit in
        /// MainGrid's top-left cell.
        /// </summary>
        internal StackPanel SP_Dim_Units_Add;
        internal StackPanel SP_Dim_Units_Edit;

        /// <summary>
        /// The Width, Height, Depth and Power boxes take TextInput with tunnel routing, so their
        /// handlers see typed text before the TextBox inserts it. The other boxes subscribe
        /// normally and are notified only after the box has handled the input. Named registers
        /// every element in one NameScope, which is attached to the window and completed only at
        /// the end, after the last registration.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            T Named<T>(T element, string name) where T : StyledElement
            {
                element.Name = name;
                nameScope.Register(name, element);
                return element;
            }

            Named(this, "CreateDeviceMain");
            Title = "Create Device";
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            MinWidth = 1280;
            MinHeight = 720;

            MainGrid = Named(new Grid
            {
                Margin = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                RowDefinitions = new RowDefinitions("15*,5*,80*"),
                ColumnDefinitions = new ColumnDefinitions("38*,24*,38*")
            }, "MainGrid");
            Content = MainGrid;

            // Device identification and dimensions
            var deviceGrid = new Grid
            {
                Margin = new Thickness(2),
                ColumnDefinitions = new ColumnDefinitions("20*,40*,10*,15*,15*"),
                RowDefinitions = new RowDefinitions("33*,34*,33*")
            };
            AddToGrid(MainGrid, deviceGrid, 0, 0);

            AddToGrid(deviceGrid, CreateFieldCaption("Manufacturer:"), 0, 0);
            AddToGrid(deviceGrid, CreateFieldCaption("Model:"), 0, 1);
            AddToGrid(deviceGrid, CreateFieldCaption("Sysname:"), 0, 2);

            TextBox_ShortName = Named(CreateValueBox(), "TextBox_ShortName");
            TextBox_ShortName.Margin = new Thickness(0);
            TextBox_ShortName.TextInput += TextBox_ShortName_TextInput;
            TextBox_ShortName.TextChanged += TextBox_ShortName_TextChanged;
            TextBox_ShortName.IsReadOnly = true;
            AddToGrid(deviceGrid, TextBox_ShortName, 1, 0);

            TextBox_ShortModel = Named(CreateValueBox(), "TextBox_ShortModel");
            TextBox_ShortModel.TextChanged += TextBox_ShortModel_TextChanged;
            TextBox_ShortModel.TextInput += TextBox_ShortModel_TextInput;
            TextBox_ShortModel.KeyDown += TextBox_ShortModel_KeyDown;
            TextBox_ShortModel.BorderThickness = new Thickness(1);
            AddToGrid(deviceGrid, TextBox_ShortModel, 1, 1);

            TextBox_Sysname = Named(CreateValueBox(), "TextBox_Sysname");
            TextBox_Sysname.TextChanged += TextBox_Sysname_TextChanged;
            TextBox_Sysname.TextInput += TextBox_Sysname_TextInput;
            TextBox_Sysname.KeyDown += TextBox_Sysname_KeyDown;
            TextBox_Sysname.BorderThickness = new Thickness(1);
            AddToGrid(deviceGrid, TextBox_Sysname, 1, 2);

            AddToGrid(deviceGrid, CreateDimensionCaption("Width:", new Thickness(0)), 2, 0);
            AddToGrid(deviceGrid, CreateDimensionCaption("Height:", new Thickness(0, 10, 0, 0)), 2, 1);
            AddToGrid(deviceGrid, CreateDimensionCaption("Depth:", new Thickness(0, 10, 0, 0)), 2, 2);

            TextBox_Width = Named(CreateValueBox(), "TextBox_Width");
            TextBox_Width.Margin = new Thickness(0);
            TextBox_Width.TextChanged += TextBox_Width_TextChanged;
            TextBox_Width.AddHandler(TextInputEvent, TextBox_Width_TextInput, RoutingStrategies.Tunnel);
            TextBox_Width.KeyDown += TextBox_Width_KeyDown;
            AddToGrid(deviceGrid, TextBox_Width, 3, 0);

            TextBox_Height = Named(CreateValueBox(), "TextBox_Height");
            TextBox_Height.TextChanged += TextBox_Height_TextChanged;
            TextBox_Height.AddHandler(TextInputEvent, TextBox_Height_TextInput, RoutingStrategies.Tunnel);
            TextBox_Height.KeyDown += TextBox_Height_KeyDown;
            TextBox_Height.BorderThickness = new Thickness(1);
            AddToGrid(deviceGrid, TextBox_Height, 3, 1);

            TextBox_Depth = Named(CreateValueBox(), "TextBox_Depth");
            TextBox_Depth.TextChanged += TextBox_Depth_TextChanged;
            TextBox_Depth.AddHandler(TextInputEvent, TextBox_Depth_TextInput, RoutingStrategies.Tunnel);
            TextBox_Depth.KeyDown += TextBox_Depth_KeyDown;
            TextBox_Depth.BorderThickness = new Thickness(1);
            AddToGrid(deviceGrid, TextBox_Depth, 3, 2);

            Width_ComboBox = Named(new ComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24,
                Margin = new Thickness(2)
            }, "Width_ComboBox");
            Width_ComboBox.SelectionChanged += Width_ComboBox_SelectionChanged;
            AddToGrid(deviceGrid, Width_ComboBox, 4, 0);

            Height_ComboBox = Named(new ComboBox
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24,
                Margin = new Thickness(2),
                MaxDropDownHeight = 1000
            }, "Height_ComboBox");
            Height_ComboBox.SelectionChanged += Height_ComboBox_SelectionChanged;
            AddToGrid(deviceGrid, Height_ComboBox, 4, 1);

            // Input rows header
            var inHeaderGrid = new Grid
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(2),
                ColumnDefinitions = new ColumnDefinitions("20*,15*,15*,30*,20*")
            };
            AddToGrid(MainGrid, inHeaderGrid, 0, 1);

            LayerInLabel = Named(CreateColumnHeader("Layer"), "LayerInLabel");
            AddToGrid(inHeaderGrid, LayerInLabel, 0, 0);
            QuantityInLabel = Named(CreateColumnHeader("Quantity"), "QuantityInLabel");
            AddToGrid(inHeaderGrid, QuantityInLabel, 1, 0);
            ConnectorInLabel = Named(CreateColumnHeader("Connector"), "ConnectorInLabel");
            AddToGrid(inHeaderGrid, ConnectorInLabel, 2, 0);
            DescriptionInLabel = Named(CreateColumnHeader("Description"), "DescriptionInLabel");
            AddToGrid(inHeaderGrid, DescriptionInLabel, 3, 0);

            var addInButton = CreateAddRowButton();
            addInButton.Click += AddInBTN_Click;
            AddToGrid(inHeaderGrid, addInButton, 4, 0);

            // Input rows
            var inGrid = new Grid { Margin = new Thickness(2) };
            AddToGrid(MainGrid, inGrid, 0, 2);

            ScrollViewerIns = Named(new ScrollViewer
            {
                Classes = { "AvcadScrollView1" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch
            }, "ScrollViewerIns");
            Canvas_IN = Named(new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 200,
                VerticalAlignment = VerticalAlignment.Top
            }, "Canvas_IN");
            ScrollViewerIns.Content = Canvas_IN;
            inGrid.Children.Add(ScrollViewerIns);

            // Power and unit system
            var powerGrid = new Grid
            {
                Margin = new Thickness(2),
                RowDefinitions = new RowDefinitions("30*,70*"),
                ColumnDefinitions = new ColumnDefinitions("33*,34*,33*")
            };
            AddToGrid(MainGrid, powerGrid, 1, 0);

            AddToGrid(powerGrid, new Label
            {
                Classes = { "AvcadLabel" },
                Content = "Power:",
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24
            }, 0, 0);

            TextBox_Power = Named(CreateValueBox(), "TextBox_Power");
            TextBox_Power.Margin = new Thickness(3);
            TextBox_Power.TextChanged += TextBox_Power_TextChanged;
            TextBox_Power.AddHandler(TextInputEvent, TextBox_Power_TextInput, RoutingStrategies.Tunnel);
            TextBox_Power.KeyDown += TextBox_Power_KeyDown;
            TextBox_Power.BorderThickness = new Thickness(1);
            AddToGrid(powerGrid, TextBox_Power, 1, 0);

            AddToGrid(powerGrid, new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                TextWrapping = TextWrapping.Wrap,
                Text = "Watts",
                VerticalAlignment = VerticalAlignment.Center,
                Height = 16,
                Margin = new Thickness(5)
            }, 2, 0);

            var standardGroup = new AvaloniaGroupBox
            {
                Margin = new Thickness(0),
                Header = "Standard",
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumnSpan(standardGroup, 3);
            AddToGrid(powerGrid, standardGroup, 0, 1);

            var standardPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            standardGroup.Content = standardPanel;

            Metric_RBTN = Named(new RadioButton
            {
                Classes = { "AvcadAccentRadioButton" },
                Content = "mm",
                Height = 30,
                Margin = new Thickness(2)
            }, "Metric_RBTN");
            Metric_RBTN.Checked += Metric_RBTN_Checked;
            Metric_RBTN.Click += Metric_RBTN_Click;
            standardPanel.Children.Add(Metric_RBTN);

            Inches_RBTN = Named(new RadioButton
            {
                Classes = { "AvcadAccentRadioButton" },
                Content = "Inches",
                Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Center,
                Height = 30,
                VerticalAlignment = VerticalAlignment.Center
            }, "Inches_RBTN");
            Inches_RBTN.Checked += Inches_RBTN_Checked;
            Inches_RBTN.Click += Inches_RBTN_Click;
            standardPanel.Children.Add(Inches_RBTN);

            // Block preview, parameters and actions
            var centerGrid = new Grid { RowDefinitions = new RowDefinitions("80*,20*") };
            AddToGrid(MainGrid, centerGrid, 1, 2);

            var tabControl = new TabControl
            {
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Stretch
            };
            AddToGrid(centerGrid, tabControl, 0, 0);

            TabItem_Device = Named(new TabItem { Header = "Device" }, "TabItem_Device");
            tabControl.Items.Add(TabItem_Device);

            var deviceTabGrid = new Grid();
            TabItem_Device.Content = deviceTabGrid;

            ScrollViewerBlock = Named(new ScrollViewer
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                MinHeight = 410,
                BorderBrush = new ImmutableSolidColorBrush(0xFF000000),
                BorderThickness = new Thickness(1)
            }, "ScrollViewerBlock");
            deviceTabGrid.Children.Add(ScrollViewerBlock);

            Block_Canvas_Create = Named(new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                MinWidth = 350
            }, "Block_Canvas_Create");
            ScrollViewerBlock.Content = Block_Canvas_Create;

            TabItem_Parameters = Named(new TabItem { Header = "Parameters" }, "TabItem_Parameters");
            tabControl.Items.Add(TabItem_Parameters);

            var parametersGrid = new Grid { RowDefinitions = new RowDefinitions("90*,10*") };
            TabItem_Parameters.Content = parametersGrid;

            var parametersScroll = new ScrollViewer
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                MinHeight = 410,
                Margin = new Thickness(10, 10, 0, 0)
            };
            AddToGrid(parametersGrid, parametersScroll, 0, 0);

            MainCanvas = Named(new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                MinWidth = 350
            }, "MainCanvas");
            Grid.SetIsSharedSizeScope(MainCanvas, true);
            parametersScroll.Content = MainCanvas;

            var parametersDock = new DockPanel { HorizontalAlignment = HorizontalAlignment.Center };
            AddToGrid(parametersGrid, parametersDock, 0, 1);

            SaveParametersBTN = Named(new Button
            {
                Classes = { "AvcadButton1" },
                Margin = new Thickness(0),
                Content = "Save Parameters",
                Width = 137,
                Height = 30,
                FontWeight = FontWeight.SemiBold
            }, "SaveParametersBTN");
            SaveParametersBTN.Click += SaveParametersBTN_Click;
            parametersDock.Children.Add(SaveParametersBTN);

            var actionsGroup = new AvaloniaGroupBox
            {
                Height = 96,
                Header = "Actions"
            };
            AddToGrid(centerGrid, actionsGroup, 0, 1);

            var actionsBorder = new Border
            {
                BorderBrush = new ImmutableSolidColorBrush(0xFF808080),
                BorderThickness = new Thickness(1)
            };
            actionsGroup.Content = actionsBorder;

            var actionsGrid = new Grid
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                ColumnDefinitions = new ColumnDefinitions("20*,20*,20*,20*,20*")
            };
            actionsBorder.Child = actionsGrid;

            BTN_Test_Block = Named(CreateActionButton("/Icons/icons_show block.png", "Display block", true), "BTN_Test_Block");
            BTN_Test_Block.Click += BTN_Test_Block_Click;
            AddToGrid(actionsGrid, BTN_Test_Block, 0, 0);

            BTN_Add_To_Base = Named(CreateActionButton("/Icons/icons_add to database.png", "Add to database", true), "BTN_Add_To_Base");
            BTN_Add_To_Base.Click += BTN_Add_To_Base_Click;
            AddToGrid(actionsGrid, BTN_Add_To_Base, 1, 0);

            AddHard_BTN = Named(CreateActionButton("/Icons/icons_hard options.png", "Hard options", true), "AddHard_BTN");
            AddHard_BTN.Click += AddHard_BTN_Click;
            AddToGrid(actionsGrid, AddHard_BTN, 2, 0);

            AddSoft_BTN = Named(CreateActionButton("/Icons/icons_soft options.png", "Soft options", true), "AddSoft_BTN");
            AddSoft_BTN.Click += AddSoft_BTN_Click;
            AddToGrid(actionsGrid, AddSoft_BTN, 3, 0);

            Button_Base_Import = Named(CreateActionButton("/Icons/icons_sync selected.png", "Synchronize the selected database", false), "Button_Base_Import");
            Button_Base_Import.Click += Button_Base_Import_Click;
            AddToGrid(actionsGrid, Button_Base_Import, 4, 0);

            // Comment
            var commentGrid = new Grid
            {
                Margin = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            AddToGrid(MainGrid, commentGrid, 2, 0);

            var commentBorder = new Border
            {
                Margin = new Thickness(2),
                BorderThickness = new Thickness(2),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            commentGrid.Children.Add(commentBorder);

            Comment_TextBox = Named(new TextBox
            {
                Classes = { "AvcadTextBox" },
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(3),
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch
            }, "Comment_TextBox");
            Comment_TextBox.TextChanged += Comment_TextBox_TextChanged;
            Comment_TextBox.TextInput += Comment_TextBox_TextInput;
            commentBorder.Child = Comment_TextBox;

            // Output rows header
            var outHeaderGrid = new Grid
            {
                Margin = new Thickness(2),
                ColumnDefinitions = new ColumnDefinitions("20*,15*,15*,30*,20*")
            };
            AddToGrid(MainGrid, outHeaderGrid, 2, 1);

            LayerOutLabel = Named(CreateColumnHeader("Layer"), "LayerOutLabel");
            AddToGrid(outHeaderGrid, LayerOutLabel, 0, 0);
            QuantityOutLabel = Named(CreateColumnHeader("Quantity"), "QuantityOutLabel");
            AddToGrid(outHeaderGrid, QuantityOutLabel, 1, 0);
            ConnectorOutLabel = Named(CreateColumnHeader("Connector"), "ConnectorOutLabel");
            AddToGrid(outHeaderGrid, ConnectorOutLabel, 2, 0);
            DescriptionOutLabel = Named(CreateColumnHeader("Description"), "DescriptionOutLabel");
            AddToGrid(outHeaderGrid, DescriptionOutLabel, 3, 0);

            var addOutButton = CreateAddRowButton();
            addOutButton.Click += AddOutBTN_Click;
            AddToGrid(outHeaderGrid, addOutButton, 4, 0);

            // Output rows
            var outGrid = new Grid { Margin = new Thickness(2) };
            AddToGrid(MainGrid, outGrid, 2, 2);

            ScrollViewerOuts = Named(new ScrollViewer
            {
                Classes = { "AvcadScrollView1" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(0)
            }, "ScrollViewerOuts");
            Canvas_OUT = Named(new Canvas
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 200,
                VerticalAlignment = VerticalAlignment.Top
            }, "Canvas_OUT");
            ScrollViewerOuts.Content = Canvas_OUT;
            outGrid.Children.Add(ScrollViewerOuts);

            SP_Dim_Units_Add = Named(new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 78,
                Margin = new Thickness(0, 29, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Width = 0
            }, "SP_Dim_Units_Add");
            MainGrid.Children.Add(SP_Dim_Units_Add);

            SP_Dim_Units_Edit = Named(new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Height = 78,
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top,
                Width = 0
            }, "SP_Dim_Units_Edit");
            MainGrid.Children.Add(SP_Dim_Units_Edit);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        /// <summary>
        /// Column comes before row. For example, AddToGrid(MainGrid, powerGrid, 1, 0) puts the
        /// power grid in column 1 of row 0.
        /// </summary>
        private static void AddToGrid(Grid grid, Control control, int column, int row)
        {
            Grid.SetColumn(control, column);
            Grid.SetRow(control, row);
            grid.Children.Add(control);
        }

        private static Label CreateFieldCaption(string text)
        {
            return new Label
            {
                Classes = { "AvcadLabel" },
                Content = text,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        private static Label CreateDimensionCaption(string text, Thickness margin)
        {
            return new Label
            {
                Classes = { "AvcadLabel" },
                Content = text,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = margin,
                VerticalAlignment = VerticalAlignment.Center,
                Height = 24
            };
        }

        private static Label CreateColumnHeader(string text)
        {
            return new Label
            {
                Classes = { "AvcadLabel" },
                Content = text,
                Height = 26,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        private static TextBox CreateValueBox()
        {
            var textBox = new TextBox
            {
                Classes = { "AvcadTextBox" },
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Height = 24,
                TextWrapping = TextWrapping.Wrap,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            // The value boxes wrap text inside a fixed 24-pixel height, so the vertical scrollbar
            // is turned off to keep it from appearing.
            ScrollViewer.SetVerticalScrollBarVisibility(textBox, ScrollBarVisibility.Disabled);
            return textBox;
        }

        /// <summary>
        /// The icon is stretched to a square of the given size. The StretchDirection argument
        /// decides whether it may also grow past its natural size or may only shrink.
        /// </summary>
        private static Image CreateIcon(string iconPath, double size, StretchDirection stretchDirection, string tip, bool zeroMargin)
        {
            var icon = new Image
            {
                Source = LoadIcon(iconPath),
                Stretch = Stretch.Fill,
                Width = size,
                Height = size,
                StretchDirection = stretchDirection
            };
            // When zeroMargin is false, the Image keeps whatever margin its style gives it.
            if (zeroMargin)
            {
                icon.Margin = new Thickness(0);
            }
            ToolTip.SetTip(icon, tip);
            return icon;
        }

        /// <summary>
        /// The plus icon is 25 pixels and may only shrink, so it stays within the 26-pixel button
        /// height.
        /// </summary>
        private static Button CreateAddRowButton()
        {
            return new Button
            {
                Classes = { "AvcadButtonHover" },
                Cursor = new Cursor(StandardCursorType.Hand),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                MaxHeight = 26,
                Content = CreateIcon("/Icons/icons_plus.png", 25, StretchDirection.DownOnly, "Add row", true)
            };
        }

        /// <summary>
        /// Action icons are 40 pixels and may scale either way.
        /// </summary>
        private static Button CreateActionButton(string iconPath, string tip, bool zeroMargin)
        {
            return new Button
            {
                Classes = { "AvcadButtonHover" },
                Cursor = new Cursor(StandardCursorType.Hand),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Content = CreateIcon(iconPath, 40, StretchDirection.Both, tip, zeroMargin)
            };
        }

        private static Bitmap LoadIcon(string iconPath)
        {
            return new Bitmap(AssetLoader.Open(new Uri("avares://ElmeDor" + iconPath)));
        }
    }
}
