/*
 * Displays a parameter name beside a text box prefilled with its value.
 */
using Avalonia.Controls;

namespace ElmeDor.UserControls
{
    public partial class Value : UserControl
    {
        public Value()
        { 
        }
        public Value(string parameter, string value)
        {
            // Loads the markup first, so the named controls exist before their text is set.
            InitializeComponent();
            ParameterTextBlock.Text = parameter;
            ValueTextBox.Text = value;
        }
    }
}
