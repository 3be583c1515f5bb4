/*
 * Shows a window for editing a list of layer names kept one per line in a Layers.txt file under
 * the shared database's Settings folder. The constructor makes sure the folder and file exist,
 * then builds one LayerRow control per non-empty line and stacks the rows on MainCanvas in fixed
 * 40-unit slots. The buttons add blank rows, write the rows back to the file, export the file to a
 * chosen path, or merge lines from another file into it. After writing, the save and load handlers
 * clear the canvas and rebuild the rows from the file.
 */
using ElmeDor.GUI;
using ElmeDor.Layers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ElmeDor.LayersGUI
{
    public partial class LayersGUI : Window
    {
        /// <summary>
        /// Both paths are built once, when the window is created, from the shared database path
        /// returned at that moment.
        /// </summary>
        public string _layersPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings", "Layers.txt");
        public string _layersFolderPath = Path.Combine(ApplicationSettingsManager.Current.GetCurrentSharedDatabasePath(), "Settings");
        /// <summary>
        /// Vertical spacing for each row slot and the amount the canvas grows per row. It is static
        /// because the static AddUCtoCanvas also uses it.
        /// </summary>
        static int canvasVariable = 40;

        public LayersGUI()
        {
            InitializeComponent();

            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            //Check directory existence
            if (!Directory.Exists(_layersFolderPath))
                Directory.CreateDirectory(_layersFolderPath);

            //Check file existence
            if (!File.Exists(_layersPath))
            {
                // The stream is closed at once so that later reads and writes can open the empty
                // file.
                File.Create(_layersPath).Close();
            }

            //Load rows
            MainCanvas.Height = canvasVariable;
            string[] lines = File.ReadAllLines(_layersPath);
            // Distinct keeps the first copy of each repeated line in file order. For example, the
            // lines A, B, A give rows A and B.
            List<string> distinctLines = lines.Distinct().ToList();
            // j counts only the rows actually added, so skipped empty lines leave no gaps. For
            // example, the lines A, (empty), B put A at top 0 and B at top 40, and the canvas ends
            // at 120.
            int j = 0;

            for (int i = 0; i < distinctLines.Count(); i++)
            {
                if (!string.IsNullOrEmpty(distinctLines[i]))
                {
                    MainCanvas.Height = MainCanvas.Height + canvasVariable;
                    LayerRow newUC = new LayerRow(distinctLines[i]);
                    MainCanvas.Children.Add(newUC);
                    Canvas.SetLeft(newUC, 20);
                    Canvas.SetTop(newUC, j * canvasVariable);
                    j++;
                }
            }

            // Only the Light theme gets these explicit brushes. Other themes keep whatever the
            // theme variant supplies.
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Light")
            {
                //Set backgrounds
                MainGrid.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                MainScrollViewer.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFEFEFEF"));

                AddLayerBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                SaveLayersBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                LoadLayersBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                ChangeModeBtn.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));

                AddLayerBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                SaveLayersBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                LoadLayersBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
                ChangeModeBtn.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFD9E4ED"));
            }
        }

        private void Button_Click(object? sender, RoutedEventArgs e)
        {
            AddUCtoCanvas(MainCanvas);
        }

        /// <summary>
        /// The new row's top comes from the child count. This assumes every canvas child is a row
        /// placed in consecutive slots. For example, with 3 rows the new row is the 4th child, so
        /// it lands at top 120, and the height goes from 160 to 200.
        /// </summary>
        public static void AddUCtoCanvas(Canvas canvas)
        {
            canvas.Height += canvasVariable;
            // A blank row is only kept on save if text is typed into it.
            LayerRow ls = new LayerRow(string.Empty);
            canvas.Children.Add(ls);
            Canvas.SetLeft(ls, 20);
            Canvas.SetTop(ls, (canvas.Children.Count - 1) * canvasVariable);
        }

        private void OkBTN_Click(object? sender, RoutedEventArgs e)
        {
            List<string> newLayersList = new List<string>();

            //Get rows from LayersRow UCs
            foreach (var row in MainCanvas.Children)
            {
                if (row is LayerRow r)
                {
                    // A row at exactly 0.5 opacity is treated as deleted and left out of the saved
                    // list.
                    if (r.Opacity == 0.5)
                    {
                        //UC is deleted
                        continue;
                    }

                    // Rows with empty text are dropped, so the file written below contains no
                    // blank lines.
                    if (!string.IsNullOrEmpty(r.LayerRowTextBox.Text))
                    {
                        newLayersList.Add(r.LayerRowTextBox.Text);
                    }
                }
            }

            //Create new Layers.txt
            File.Delete(_layersPath);
            if (!File.Exists(_layersPath))
            {
                File.Create(_layersPath).Close();
                File.WriteAllLines(_layersPath, newLayersList);
            }

            //Load new Layers.txt
            string[] lines = File.ReadAllLines(_layersPath);
            MainCanvas.Children.Clear();
            MainCanvas.Height = canvasVariable;
            int i = lines.Count();
            for (int j = 0; j < i; j++)
            {
                if (!string.IsNullOrEmpty(lines[j]))
                {
                    MainCanvas.Height = MainCanvas.Height + canvasVariable;
                    LayerRow newUC = new LayerRow(lines[j]);
                    MainCanvas.Children.Add(newUC);
                    Canvas.SetLeft(newUC, 20);
                    // Positions use the line index j. This matches consecutive slots because the
                    // file just written has no empty lines.
                    Canvas.SetTop(newUC, j * canvasVariable);
                }
            }

            MessageBox.Show("Saved", "Information", MessageBox.MessageBoxButton.OK);
        }

        private async void ChangeModeBTN_Click(object? sender, RoutedEventArgs e)
        {
            var questionResult = MessageBox.Show("Do you want to change mode of the GALRIRIO Database Manager?", "Information", MessageBox.MessageBoxButton.YesNo);
            if (await questionResult == MessageBox.MessageBoxResult.Yes)
            {
                // On Yes, the user-selection window replaces this one.
                SelectUser newWin = new SelectUser();
                newWin.Show();
                Close();
            }
        }

        /// <summary>
        /// Copies the settings file as it currently is on disk. Rows edited but not yet saved with
        /// the OK button are not part of the copy.
        /// </summary>
        private async void SaveBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog betterFolderBrowser = new SaveFileDialog();
                betterFolderBrowser.FileName = "Layers.txt";
                betterFolderBrowser.Filter = "TXT Files (*.txt)|*.txt";
                // A null or false result, meaning the dialog was cancelled, skips the export.
                bool? result = await betterFolderBrowser.ShowDialog(this);    // for it to be dialog

                if (result.GetValueOrDefault())
                {
                    if (!Directory.Exists(_layersFolderPath))
                        Directory.CreateDirectory(_layersFolderPath);

                    //Check file existence
                    if (!File.Exists(_layersPath))
                    {
                        File.Create(_layersPath).Close();
                    }
                    //Create copy
                    File.Copy(_layersPath, betterFolderBrowser.SelectedPath, true);

                    await MessageBox.Show("Saved", "Information", MessageBox.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the dialog or the file steps, is reported in a message
                // box instead of being thrown.
                await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }

        private async void LoadBTN_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog betterFolderBrowser = new OpenFileDialog();
                betterFolderBrowser.FileName = "Layers.txt";
                betterFolderBrowser.Filter = "TXT Files (*.txt)|*.txt";
                bool? result = await betterFolderBrowser.ShowDialog(this, false);    // for it to be dialog

                if (result.GetValueOrDefault())
                {
                    if (!Directory.Exists(_layersFolderPath))
                        Directory.CreateDirectory(_layersFolderPath);

                    //Check file existence
                    if (!File.Exists(_layersPath))
                    {
                        File.Create(_layersPath).Close();
                    }

                    //Lines from the selected file
                    List<string> chosenLines = File.ReadAllLines(betterFolderBrowser.SelectedPath).ToList();

                    //Lines from the current file
                    List<string> currentLines = File.ReadAllLines(_layersPath).ToList();

                    //Lines missing from the current file
                    List<string> missingLines = chosenLines.Except(currentLines).ToList();

                    //Connect 2 collections
                    currentLines.AddRange(missingLines);
                    // The current file's existing lines keep their order and any duplicates. New
                    // lines are appended at the end.
                    File.WriteAllLines(_layersPath, currentLines);

                    //Load new Layers.txt
                    string[] rows = File.ReadAllLines(_layersPath);
                    MainCanvas.Children.Clear();
                    MainCanvas.Height = canvasVariable;
                    int counter = rows.Count();
                    // This loop does not skip empty lines, so a blank line in the merged file
                    // becomes an empty row. It still takes a slot and adds 40 to the canvas
                    // height.
                    for (int i = 0; i < counter; i++)
                    {
                        MainCanvas.Height = MainCanvas.Height + canvasVariable;
                        LayerRow newUC = new LayerRow(rows[i]);
                        MainCanvas.Children.Add(newUC);
                        Canvas.SetLeft(newUC, 20);
                        Canvas.SetTop(newUC, i * canvasVariable);
                    }

                    await MessageBox.Show("Loaded", "Information", MessageBox.MessageBoxButton.OK);
                }
            }
            catch (Exception ex)
            {
                await MessageBox.Show(ex.Message, "Information", MessageBox.MessageBoxButton.OK);
            }
        }
    }
}
