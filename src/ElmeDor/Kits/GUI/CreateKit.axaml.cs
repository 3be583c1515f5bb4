using Avalonia.Controls;
using Avalonia.Interactivity;
using ElmeDor.Classes;
using ElmeDor.Kits.VM;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.Common;
using Avalonia.Media;
using Avalonia.Controls.Shapes;
using static ElmeDor.MessageBox;
using Avalonia.Controls.Primitives;
using System;

namespace ElmeDor.Kits.GUI
{
    public partial class CreateKit : Window
    {
        /// <summary>
        /// Stays empty unless a kit is inserted, so callers can tell a save from a cancel.
        /// </summary>
        string _kitTitle = "";
        string _kitVersion = "";
        public CreateKit()
        {
            InitializeComponent();
            
            //Check whether the theme is a dark or light one
            
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                //Kit title text box
                KitTitleTextBox.Background = new SolidColorBrush(Color.Parse("#000000"));//Set the background color, font color and so on
                KitTitleTextBox.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Kit version text box
                KitVersionTextBox.Background = new SolidColorBrush(Color.Parse("#000000"));//Set the background color, font color and so on
                KitVersionTextBox.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Stack panel
                SP_CreateKit.Background = new SolidColorBrush(Color.Parse("#282828"));

                //Label title
                Label_CreateKit_Title.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Label version
                Label_CreateKit_Version.Foreground = new SolidColorBrush(Color.Parse("White"));
            }
        }
        /// <summary>
        /// Opens pre-filled; if this pair is already stored, pressing the button unchanged shows
        /// the exists message.
        /// </summary>
        public CreateKit(Kit kit)
        {
            InitializeComponent();
            //Check the style state
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
            //Show the values of the kit
            KitTitleTextBox.Text = kit.KitTitle;
            KitVersionTextBox.Text = kit.KitVersion;

            //Check whether the theme is a dark or light one
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                //Kit title text box
                KitTitleTextBox.Background = new SolidColorBrush(Color.Parse("#000000"));//Set the background color, font color and so on
                KitTitleTextBox.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Kit version text box
                KitVersionTextBox.Background = new SolidColorBrush(Color.Parse("#000000"));//Set the background color, font color and so on
                KitVersionTextBox.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Stack panel
                SP_CreateKit.Background = new SolidColorBrush(Color.Parse("#282828"));

                //Label title
                Label_CreateKit_Title.Foreground = new SolidColorBrush(Color.Parse("White"));

                //Label version
                Label_CreateKit_Version.Foreground = new SolidColorBrush(Color.Parse("White"));
            }
        }
        //Method to create a new kit
        private async void CreateKitBTN_Click(object? sender, RoutedEventArgs e)
        {
            //Read the data
            string kitTitle = KitTitleTextBox.Text;
            // Text can be null as well as empty; the check below rejects both without saving or
            // showing a message.
            string kitVersion = KitVersionTextBox.Text;

            //Check whether the data is valid
            if ((!String.IsNullOrEmpty(kitTitle)) && (!String.IsNullOrEmpty(kitVersion)))
            {
                //Get all kits from database to check whether such kit already exists
                KitsVM kits = new KitsVM();
                bool exists = false;

                foreach (var item in kits.KitsItems)
                {
                    // Exact, case-sensitive match on both values, so the same title with another
                    // version is a new kit.
                    if (item.KitTitle == kitTitle && item.KitVersion == kitVersion)
                    {
                        exists = true;
                    }
                }

                // Quotes in either value are doubled in the insert below so text like it's stays
                // inside the SQL literal.
                if (exists == false)
                {
                    //Create a query to create a new kit in database
                    string directory = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

                    //Local
                    SoftDatabase.RunQuery($"Data Source={System.IO.Path.Combine(directory, "Parameters.sqlite3")}", string.Format("INSERT INTO Kits(kit_title,kit_version) VALUES('{0}','{1}');", kitTitle.Replace("'", "''"), kitVersion.Replace("'", "''")));
                    //Save the name of the kit
                    _kitTitle = kitTitle;
                    _kitVersion = kitVersion;

                    // Closing with true tells the caller a kit was inserted; the saved fields are
                    // set only on this path.
                    this.Close(true);
                }
                else
                {
                    // The dialog stays open so the user can change the values and try again.
                    await ElmeDor.MessageBox.Show("This kit already exists", "Information", MessageBoxButton.OK);
                }
            }
        }

        //Return a kit title
        public string ReturnKitTitle()
        {
            // Empty string when the dialog closed without inserting a kit.
            return _kitTitle;
        }

        //Return a kit version
        public string ReturnKitVersion()
        {
            return _kitVersion;
        }
    }
}
