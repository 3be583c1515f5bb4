/*
 * Collects a new option name and description, refuses a name already in the caller's list, and
 * closes with true once both are stored. The results sit in static fields, so the caller reads
 * them through the Return methods after the window closes, and every instance sees whatever the
 * last dialog stored.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;

namespace ElmeDor
{
    public partial class AddSoftOption : Window
    {
        /// <summary>
        /// Only the list constructor resets this to false; the parameterless one leaves whatever an
        /// earlier dialog set.
        /// </summary>
        private static bool _result = false;
        private static string _optName;
        private static string _optDescr;
        private static List<string> _currentOptions = new List<string>();

        public AddSoftOption()
        {
            InitializeComponent();
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                OptName_TextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                OptDescr_TextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            }
        }
        public AddSoftOption(List<string> currentList)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();
            RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

            _result = false;
            // The caller's list is kept by reference for the duplicate check.
            _currentOptions = currentList;
            if (ApplicationSettingsManager.Current.ApplicationTheme == "Dark")
            {
                OptName_TextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
                OptDescr_TextBox.Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#000000"));
            }
        }

        private async void AddOptionBTN_Click(object sender, RoutedEventArgs e)
        {
            // Matching is exact and case-sensitive, so "Foo" passes when the list holds "foo".
            if (_currentOptions.Contains(OptName_TextBox.Text))
            {
                await MessageBox.Show("Option already exists", "Information", MessageBox.MessageBoxButton.OK);
                return;
            }
            _optName = OptName_TextBox.Text;
            _optDescr = OptDescr_TextBox.Text;

            _result = true;
            // The true passed here becomes the dialog's result for an awaited ShowDialog.
            this.Close(true);
        }


        public string ReturnOptName()
        {
            return _optName;
        }
        public string ReturnOptDescr()
        {
            return _optDescr;
        }

        public bool ReturnResult()
        {
            return _result;
        }
    }
}
