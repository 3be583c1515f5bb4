/*
 * Builds the main window's control tree in code: a four-column grid with a toolbar row, a thin
 * separator row, and a body row holding the manufacturer, table and device lists beside a tabbed
 * description panel. Controls that other code reaches by name go through Register, which names
 * them and adds them to the window's name scope; that scope is completed only after all of them
 * are added. CreateIconButton builds each image button and places it in a grid column.
 * BindEnabledToSelection uses the same scope to enable the edit, delete and duplicate buttons only
 * while their list has a selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace ZenvaVan
{
    public partial class MainWindow : Window
    {
        private MainWindow MW => this;
        private Button Button_Base_Import;
        private Button Sync_All_BTN;
        private Button ParametersImportBTN;
        private Button InitialDatabasesBTN;
        private Button PremiumDatabasesBTN;
        private Button ParametersBTN;
        private TextBox TextBox_Find_Manufacturer;
        /// <summary>
        /// Internal rather than private, so code elsewhere in the assembly can reach this list.
        /// </summary>
        internal ListBox Listbox_Base;
        private TextBox TextBox_Find_Table;
        private ListBox Listbox_Tables;
        private Button Button_Tables_Add;
        private TextBox TextBox_Find_Device;
        private CheckBox SearchEverywhereCheckBox;
        private ListBox Listbox_Devices;
        private Button Button_Devices_Add;
        private TabItem TabItem_MainInfo;
        private TextBox Textbox_Description;
        internal Canvas Block_Canvas;
        private GroupBox.Avalonia.Controls.GroupBox GB_HO;
        private RadioButton Rbtn_HO_yes;
        private RadioButton Rbtn_HO_no;
        private GroupBox.Avalonia.Controls.GroupBox GB_SO;
        private RadioButton Rbtn_SO_yes;
        private RadioButton Rbtn_SO_no;
        private TabItem TabItem_Parameters;
        private Canvas MainCanvas;
        private Button SaveParametersBTN;

        /// <summary>
        /// The fields above stay null until this runs, so no handler should depend on them before
        /// it.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);

            Name = "MW";
            nameScope.Register("MW", this);
            Title = "GALRIRIO Base Manager";
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            CanResize = true;
            MinWidth = 1280;
            MinHeight = 720;

            var rootGrid = new Grid
            {
                RowDefinitions = new RowDefinitions("7*,Auto,93*"),
                ColumnDefinitions = new ColumnDefinitions("25*,25*,25*,25*")
            };
            Content = rootGrid;

            // Toolbar
            var toolbarPanel = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Margin = new Avalonia.Thickness(0)
            };
            Grid.SetRow(toolbarPanel, 0);
            Grid.SetColumnSpan(toolbarPanel, 4);
            rootGrid.Children.Add(toolbarPanel);

            var toolbarGrid = new Grid
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto")
            };
            toolbarPanel.Children.Add(toolbarGrid);

            Button_Base_Import = Register(nameScope, CreateIconButton("/Icons/icons_sync selected.png", "Synchronize the selected database", Button_Base_Import_Click, 0), "Button_Base_Import");
            Button_Base_Import.IsVisible = true;
            toolbarGrid.Children.Add(Button_Base_Import);

            Sync_All_BTN = Register(nameScope, CreateIconButton("/Icons/icons_syns all dbs.png", "Synchronize", Sync_All_BTN_Click, 1), "Sync_All_BTN");
            toolbarGrid.Children.Add(Sync_All_BTN);

            ParametersImportBTN = Register(nameScope, CreateIconButton("/Icons/icons_sync parameters.png", "Synchronize parameters and kits", ParametersImportBTN_Click, 2, StretchDirection.Both), "ParametersImportBTN");
            toolbarGrid.Children.Add(ParametersImportBTN);

            InitialDatabasesBTN = Register(nameScope, CreateIconButton("/Icons/icons_initial dbs.png", "Initial Databases", InitialDatabases_Click, 3), "InitialDatabasesBTN");
            toolbarGrid.Children.Add(InitialDatabasesBTN);

            PremiumDatabasesBTN = Register(nameScope, CreateIconButton("/Icons/icons_premium dbs.png", "Premium Databases", PremiumDatabases_Click, 4), "PremiumDatabasesBTN");
            toolbarGrid.Children.Add(PremiumDatabasesBTN);

            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_manage.png", "Manage Shared Folder", BTN_ManageShared_Click, 6));
            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_import.png", "Import a database", Import_BTN_Click, 7));
            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_merge.png", "Merge Databases", Merge_BTN_Click, 8));
            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_change folder.png", "Change Databases Folder", Choose_Folder_Click, 9));
            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_logs folder.png", "View logs", LogsBTN_Click, 10));

            ParametersBTN = Register(nameScope, CreateIconButton("/Icons/icons_parameters list.png", "List of parameters", ParametersBTN_Click, 11), "ParametersBTN");
            toolbarGrid.Children.Add(ParametersBTN);

            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_load from excel.png", "Save parameters as Excel", ExportBTN_Click, 12));
            toolbarGrid.Children.Add(CreateIconButton("/Icons/icons_save as excel.png", "Load parameters from Excel", ImportBTN_Click, 13));

            var changeModeButton = CreateIconButton("/Icons/icons_change mode.png", "Change Mode", ChangeModeBTN_Click, 14);
            changeModeButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            toolbarGrid.Children.Add(changeModeButton);

            // Separator
            var separator = new Avalonia.Controls.Shapes.Line
            {
                StartPoint = new Avalonia.Point(0, 0),
                EndPoint = new Avalonia.Point(1, 0),
                Stroke = new SolidColorBrush(0xFF2C91BD),
                StrokeThickness = 0.5,
                Stretch = Avalonia.Media.Stretch.Fill,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 4);
            rootGrid.Children.Add(separator);

            // Manufacturers
            var manufacturersBox = new GroupBox.Avalonia.Controls.GroupBox
            {
                Margin = new Avalonia.Thickness(10, 10, 0, 10),
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalContentAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                Header = "Manufacturers"
            };
            Grid.SetRow(manufacturersBox, 2);
            Grid.SetColumn(manufacturersBox, 0);
            rootGrid.Children.Add(manufacturersBox);

            var manufacturersGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            manufacturersBox.Content = manufacturersGrid;

            TextBox_Find_Manufacturer = Register(nameScope, new TextBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Height = 25,
                Margin = new Avalonia.Thickness(0),
                TextWrapping = TextWrapping.Wrap
            }, "TextBox_Find_Manufacturer");
            TextBox_Find_Manufacturer.Classes.Add("GalririoTextBox");
            TextBox_Find_Manufacturer.TextChanged += TextBox_Find_Manufacturer_TextChanged;
            Grid.SetRow(TextBox_Find_Manufacturer, 0);
            manufacturersGrid.Children.Add(TextBox_Find_Manufacturer);

            Listbox_Base = Register(nameScope, new ListBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                Margin = new Avalonia.Thickness(0, 5, 0, 10),
                BorderThickness = new Avalonia.Thickness(1)
            }, "Listbox_Base");
            Grid.SetRow(Listbox_Base, 1);
            Listbox_Base.Classes.Add("GalririoListBox1");
            Listbox_Base.SelectionChanged += Listbox_Base_SelectionChanged;
            manufacturersGrid.Children.Add(Listbox_Base);

            var manufacturersButtons = new Grid
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("*,Auto,*")
            };
            Grid.SetRow(manufacturersButtons, 2);
            manufacturersGrid.Children.Add(manufacturersButtons);

            var addBaseButton = CreateIconButton("/Icons/icons_plus.png", "Add new database", Button_Bases_Add_Click, 0);
            addBaseButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            manufacturersButtons.Children.Add(addBaseButton);

            var removeBaseButton = CreateIconButton("/Icons/icons_minus.png", "Remove selected database", Button_Bases_Remove_Click, 2);
            removeBaseButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            manufacturersButtons.Children.Add(removeBaseButton);

            // Tables
            var tablesBox = new GroupBox.Avalonia.Controls.GroupBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Margin = new Avalonia.Thickness(10, 10, 0, 10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                Header = "Tables"
            };
            Grid.SetRow(tablesBox, 2);
            Grid.SetColumn(tablesBox, 1);
            rootGrid.Children.Add(tablesBox);

            var tablesGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            tablesBox.Content = tablesGrid;

            TextBox_Find_Table = Register(nameScope, new TextBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Height = 25,
                Margin = new Avalonia.Thickness(0),
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top
            }, "TextBox_Find_Table");
            TextBox_Find_Table.Classes.Add("GalririoTextBox");
            Grid.SetRow(TextBox_Find_Table, 0);
            TextBox_Find_Table.TextChanged += TextBox_Find_Table_TextChanged;
            tablesGrid.Children.Add(TextBox_Find_Table);

            Listbox_Tables = Register(nameScope, new ListBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Margin = new Avalonia.Thickness(0, 5, 0, 10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                BorderThickness = new Avalonia.Thickness(1)
            }, "Listbox_Tables");
            Grid.SetRow(Listbox_Tables, 1);
            Listbox_Tables.Classes.Add("GalririoListBox1");
            Listbox_Tables.SelectionChanged += Listbox_Tables_SelectionChanged;
            tablesGrid.Children.Add(Listbox_Tables);

            var tablesButtons = new Grid
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,*,Auto")
            };
            Grid.SetRow(tablesButtons, 2);
            tablesGrid.Children.Add(tablesButtons);

            Button_Tables_Add = Register(nameScope, CreateIconButton("/Icons/icons_plus.png", "Add new table", Button_Tables_Add_Click, 0), "Button_Tables_Add");
            Button_Tables_Add.Margin = new Avalonia.Thickness(0, 0, 10, 0);
            Button_Tables_Add.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            tablesButtons.Children.Add(Button_Tables_Add);

            var renameTableButton = CreateIconButton("/Icons/icons_edit.png", "Edit selected table", RenameTable_BTN_Click, 2);
            renameTableButton.Margin = new Avalonia.Thickness(10, 0, 10, 0);
            renameTableButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            BindEnabledToSelection(renameTableButton, "Listbox_Tables");
            tablesButtons.Children.Add(renameTableButton);

            var removeTableButton = CreateIconButton("/Icons/icons_minus.png", "Delete selected table", Button_Tables_Remove_Click, 4);
            removeTableButton.Margin = new Avalonia.Thickness(10, 0, 0, 0);
            removeTableButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            BindEnabledToSelection(removeTableButton, "Listbox_Tables");
            tablesButtons.Children.Add(removeTableButton);

            // Devices
            var devicesBox = new GroupBox.Avalonia.Controls.GroupBox
            {
                Margin = new Avalonia.Thickness(10, 10, 0, 10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Header = "Devices"
            };
            Grid.SetRow(devicesBox, 2);
            Grid.SetColumn(devicesBox, 2);
            rootGrid.Children.Add(devicesBox);

            var devicesGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            devicesBox.Content = devicesGrid;

            var deviceSearchGrid = new Grid
            {
                Margin = new Avalonia.Thickness(0),
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            Grid.SetRow(deviceSearchGrid, 0);
            devicesGrid.Children.Add(deviceSearchGrid);

            TextBox_Find_Device = Register(nameScope, new TextBox
            {
                Height = 25,
                TextWrapping = TextWrapping.Wrap,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }, "TextBox_Find_Device");
            TextBox_Find_Device.Classes.Add("GalririoTextBox");
            TextBox_Find_Device.TextChanged += TextBox_Find_Device_TextChanged;
            Grid.SetColumn(TextBox_Find_Device, 0);
            deviceSearchGrid.Children.Add(TextBox_Find_Device);

            SearchEverywhereCheckBox = Register(nameScope, new CheckBox
            {
                Margin = new Avalonia.Thickness(3, 0, 0, 0),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right
            }, "SearchEverywhereCheckBox");
            SearchEverywhereCheckBox.Classes.Add("GalririoCheckBox");
            SearchEverywhereCheckBox.Click += SearchEverywhereCheckBox_Click;
            Grid.SetColumn(SearchEverywhereCheckBox, 1);
            deviceSearchGrid.Children.Add(SearchEverywhereCheckBox);

            Listbox_Devices = Register(nameScope, new ListBox
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Margin = new Avalonia.Thickness(0, 5, 0, 10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                BorderThickness = new Avalonia.Thickness(1)
            }, "Listbox_Devices");
            Grid.SetRow(Listbox_Devices, 1);
            Listbox_Devices.Classes.Add("GalririoListBox1");
            Listbox_Devices.SelectionChanged += Listbox_Devices_SelectionChanged;
            Listbox_Devices.DoubleTapped += Listbox_Devices_MouseDoubleClick;

            var devicesMenu = new ContextMenu();
            devicesMenu.Classes.Add("GalririoContextMenuStyle");
            var createSimilarItem = new MenuItem { Header = "Create similar device" };
            createSimilarItem.Click += CreateSimilarDevice_Click;
            devicesMenu.Items.Add(createSimilarItem);
            var moveDeviceItem = new MenuItem { Header = "Move device to another table" };
            moveDeviceItem.Click += MoveDeviceToAnotherTable_Click;
            devicesMenu.Items.Add(moveDeviceItem);
            Listbox_Devices.ContextMenu = devicesMenu;
            devicesGrid.Children.Add(Listbox_Devices);

            var devicesButtons = new Grid
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,*,Auto,*,Auto")
            };
            Grid.SetRow(devicesButtons, 2);
            devicesGrid.Children.Add(devicesButtons);

            Button_Devices_Add = Register(nameScope, CreateIconButton("/Icons/icons_plus.png", "Add new device", Button_Devices_Add_Click, 0), "Button_Devices_Add");
            devicesButtons.Children.Add(Button_Devices_Add);

            var editDeviceButton = CreateIconButton("/Icons/icons_edit.png", "Edit selected device", EditDeviceBTN_Click, 2);
            editDeviceButton.Margin = new Avalonia.Thickness(10, 0, 0, 0);
            BindEnabledToSelection(editDeviceButton, "Listbox_Devices");
            devicesButtons.Children.Add(editDeviceButton);

            var removeDeviceButton = CreateIconButton("/Icons/icons_minus.png", "Delete selected device", Button_Devices_Remove_Click, 4);
            removeDeviceButton.Margin = new Avalonia.Thickness(10, 0, 0, 0);
            BindEnabledToSelection(removeDeviceButton, "Listbox_Devices");
            devicesButtons.Children.Add(removeDeviceButton);

            var duplicateDeviceButton = CreateIconButton("/Icons/icons_duplicate.png", "Duplicate selected device", CreateSimilarDevice_Click, 6);
            duplicateDeviceButton.Margin = new Avalonia.Thickness(10, 0, 0, 0);
            BindEnabledToSelection(duplicateDeviceButton, "Listbox_Devices");
            devicesButtons.Children.Add(duplicateDeviceButton);

            // Description of the device
            var descriptionBox = new GroupBox.Avalonia.Controls.GroupBox
            {
                Margin = new Avalonia.Thickness(10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Header = "Description of the device"
            };
            Grid.SetRow(descriptionBox, 2);
            Grid.SetColumn(descriptionBox, 3);
            rootGrid.Children.Add(descriptionBox);

            var descriptionGrid = new Grid { RowDefinitions = new RowDefinitions("*") };
            descriptionBox.Content = descriptionGrid;

            var tabControl = new TabControl
            {
                Margin = new Avalonia.Thickness(0),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch
            };
            Grid.SetRow(tabControl, 0);
            descriptionGrid.Children.Add(tabControl);

            TabItem_MainInfo = Register(nameScope, new TabItem { Header = "Main information" }, "TabItem_MainInfo");
            TabItem_MainInfo.PointerReleased += TabItem_ChangeTabItem;
            TabItem_MainInfo.Classes.Add("GalririoTabItem");
            tabControl.Items.Add(TabItem_MainInfo);

            var mainInfoGrid = new Grid { RowDefinitions = new RowDefinitions("10*,75*,15*") };
            TabItem_MainInfo.Content = mainInfoGrid;

            Textbox_Description = Register(nameScope, new TextBox
            {
                Margin = new Avalonia.Thickness(0, 5, 0, 0),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                TextWrapping = TextWrapping.WrapWithOverflow,
                IsReadOnly = true
            }, "Textbox_Description");
            Textbox_Description.Classes.Add("GalririoTextBox");
            Textbox_Description.TextChanged += Textbox_Description_TextChanged;
            Grid.SetRow(Textbox_Description, 0);
            mainInfoGrid.Children.Add(Textbox_Description);

            var blockScrollViewer = new ScrollViewer
            {
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(10, 10, 0, 10),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                BorderThickness = new Avalonia.Thickness(1),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                BorderBrush = new SolidColorBrush(0xFFADADAD)
            };
            Grid.SetRow(blockScrollViewer, 1);
            mainInfoGrid.Children.Add(blockScrollViewer);

            Block_Canvas = Register(nameScope, new Canvas
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Width = 310,
                Margin = new Avalonia.Thickness(0)
            }, "Block_Canvas");
            Block_Canvas.Classes.Add("GalririoCanvas");
            blockScrollViewer.Content = Block_Canvas;

            var optionsGrid = new Grid
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Bottom,
                ColumnDefinitions = new ColumnDefinitions("50*,50*")
            };
            Grid.SetRow(optionsGrid, 2);
            mainInfoGrid.Children.Add(optionsGrid);

            GB_HO = Register(nameScope, new GroupBox.Avalonia.Controls.GroupBox
            {
                Height = 80,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Header = "Hard options"
            }, "GB_HO");
            Grid.SetColumn(GB_HO, 0);
            optionsGrid.Children.Add(GB_HO);

            var hardOptionsPanel = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };
            GB_HO.Content = hardOptionsPanel;

            Rbtn_HO_yes = Register(nameScope, new RadioButton { Width = 60, Content = "Yes" }, "Rbtn_HO_yes");
            Rbtn_HO_yes.Classes.Add("GalririoAccentRadioButton");
            Rbtn_HO_yes.Click += Rbtn_HO_yes_Click;
            hardOptionsPanel.Children.Add(Rbtn_HO_yes);

            Rbtn_HO_no = Register(nameScope, new RadioButton
            {
                Margin = new Avalonia.Thickness(10, 0, 0, 0),
                Width = 60,
                Content = "No"
            }, "Rbtn_HO_no");
            Rbtn_HO_no.Classes.Add("GalririoAccentRadioButton");
            Rbtn_HO_no.Click += Rbtn_HO_no_Click;
            hardOptionsPanel.Children.Add(Rbtn_HO_no);

            GB_SO = Register(nameScope, new GroupBox.Avalonia.Controls.GroupBox
            {
                Height = 80,
                Margin = new Avalonia.Thickness(15, 0, 0, 0),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                BorderBrush = new SolidColorBrush(0xFF808080),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Header = "Soft Options"
            }, "GB_SO");
            Grid.SetColumn(GB_SO, 1);
            optionsGrid.Children.Add(GB_SO);

            var softOptionsPanel = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center
            };
            GB_SO.Content = softOptionsPanel;

            Rbtn_SO_yes = Register(nameScope, new RadioButton { Width = 60, Content = "Yes" }, "Rbtn_SO_yes");
            Rbtn_SO_yes.Classes.Add("GalririoAccentRadioButton");
            Rbtn_SO_yes.Click += Rbtn_SO_yes_Click;
            softOptionsPanel.Children.Add(Rbtn_SO_yes);

            Rbtn_SO_no = Register(nameScope, new RadioButton
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(10, 0, 0, 0),
                Width = 60,
                Content = "No"
            }, "Rbtn_SO_no");
            Rbtn_SO_no.Classes.Add("GalririoAccentRadioButton");
            Rbtn_SO_no.Click += Rbtn_SO_no_Click;
            softOptionsPanel.Children.Add(Rbtn_SO_no);

            TabItem_Parameters = Register(nameScope, new TabItem { Header = "Parameters" }, "TabItem_Parameters");
            TabItem_Parameters.PointerReleased += TabItem_ChangeTabItem;
            TabItem_Parameters.Classes.Add("GalririoTabItem");
            tabControl.Items.Add(TabItem_Parameters);

            var parametersGrid = new Grid { RowDefinitions = new RowDefinitions("90*,10*") };
            TabItem_Parameters.Content = parametersGrid;

            var parametersScrollViewer = new ScrollViewer
            {
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
                Margin = new Avalonia.Thickness(0, 10, 0, 0)
            };
            Grid.SetRow(parametersScrollViewer, 0);
            parametersGrid.Children.Add(parametersScrollViewer);

            MainCanvas = Register(nameScope, new Canvas
            {
                Width = 350,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top
            }, "MainCanvas");
            parametersScrollViewer.Content = MainCanvas;

            SaveParametersBTN = Register(nameScope, new Button
            {
                Content = "Save",
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                Margin = new Avalonia.Thickness(0, 10, 0, 0),
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top,
                Width = 140,
                Height = 35,
                FontWeight = Avalonia.Media.FontWeight.SemiBold
            }, "SaveParametersBTN");
            SaveParametersBTN.Classes.Add("GalririoButton1");
            SaveParametersBTN.Click += SaveParametersBTN_Click;
            Grid.SetRow(SaveParametersBTN, 1);
            parametersGrid.Children.Add(SaveParametersBTN);

            nameScope.Complete();
        }

        /// <summary>
        /// Returns the same element typed as T, so each call can be assigned straight to its field.
        /// </summary>
        private static T Register<T>(NameScope nameScope, T element, string name) where T : Avalonia.StyledElement
        {
            element.Name = name;
            nameScope.Register(name, element);
            return element;
        }

        /// <summary>
        /// Column is only the Grid column index inside whichever grid the button is added to. With
        /// the default DownOnly the 55×55 icon can shrink but not grow.
        /// </summary>
        private static Button CreateIconButton(string iconPath, string toolTip, EventHandler<RoutedEventArgs> click, int column, StretchDirection stretchDirection = StretchDirection.DownOnly)
        {
            var icon = new Image
            {
                Source = LoadIcon(iconPath),
                Margin = new Avalonia.Thickness(0),
                Stretch = Avalonia.Media.Stretch.Fill,
                Height = 55,
                Width = 55,
                StretchDirection = stretchDirection
            };
            // The tooltip sits on the image, not on the button.
            ToolTip.SetTip(icon, toolTip);

            var button = new Button
            {
                Margin = new Avalonia.Thickness(0),
                Cursor = new Cursor(StandardCursorType.Hand),
                Content = icon
            };
            button.Classes.Add("GalririoButtonHover");
            button.Click += click;
            Grid.SetColumn(button, column);
            return button;
        }

        private void BindEnabledToSelection(Button button, string listBoxName)
        {
            // The list box is found by name in the window's scope, so listBoxName must match a
            // Register call.
            var binding = new Avalonia.Data.Binding("SelectedItems.Count") { ElementName = listBoxName, NameScope = new WeakReference<INameScope>(NameScope.GetNameScope(this)) };
            Avalonia.AvaloniaObjectExtensions.Bind(button, InputElement.IsEnabledProperty, binding);
        }

        private static Avalonia.Media.Imaging.Bitmap LoadIcon(string path)
        {
            // Asset URIs resolve against the assembly name "ElmeDor", so every icon path must
            // start with "/" and exist as an embedded Avalonia resource, or opening the stream
            // throws during window construction.
            return new Avalonia.Media.Imaging.Bitmap(AssetLoader.Open(new Uri("avares://ElmeDor" + path)));
        }
    }
}
