/*
 * Shows a parameter name beside its value, both set from the constructor, and draws the underline
 * black under the Light theme and white under any other.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace ElmeDor.UserControls
{
    public partial class ParameterValueSmall : UserControl
    {
        public ParameterValueSmall(string parameter , string value) 
        {
            InitializeComponent();
            ParameterTextBlock.Text = parameter;
            ValueTextBox.Text = value;

            LowLine.Stroke = ApplicationSettingsManager.Current.ApplicationTheme == "Light" ? Brushes.Black : Brushes.White;
        }
    }
}
