/*
 * Shows one layer as a text box and a toggle. Unchecking the toggle dims the row to half opacity,
 * and each text input rewrites the text by swapping certain characters for spaces or underscores.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace ElmeDor.Layers;

public partial class LayerRow : UserControl
{
    public LayerRow()
    {
        InitializeComponent();
        // Passing true makes the handler run even for TextInput events already marked handled.
        LayerRowTextBox.AddHandler(TextInputEvent, LayerRowTextBox_TextInput, RoutingStrategies.Bubble, true);
    }

    public LayerRow(string text)
    {
        InitializeComponent();
        LayerRowTextBox.AddHandler(TextInputEvent, LayerRowTextBox_TextInput, RoutingStrategies.Bubble, true);
        LayerRowTextBox.Text = text;
    }

    private void StateTextBox_Click(object? sender, RoutedEventArgs e)
    {
        // A null, indeterminate state is not equal to false, so it shows at full opacity.
        if(StateTextBox.IsChecked == false)
        {
            this.Opacity = 0.5;
        }
        else
        {
            this.Opacity = 1;
        }
    }

    private void StateTextBox_Checked(object? sender, RoutedEventArgs e)
    {
    }

    private void LayerRowTextBox_TextInput(object? sender, TextInputEventArgs e)
    {
        var i = LayerRowTextBox.CaretIndex;
        var text = LayerRowTextBox.Text;
        // Underscores become spaces before other characters become underscores, so underscores
        // made here survive. Each swap is one character for one, so the saved caret index still
        // fits.
        text = text.Replace("_", " ");
        text = text.Replace("(", " ");
        text = text.Replace(":", " ");
        text = text.Replace(@"\", " ");
        text = text.Replace("?", " ");
        text = text.Replace(@"""", "_");
        text = text.Replace("'", "_");
        text = text.Replace("/", "_");
        text = text.Replace("!", "_");
        text = text.Replace(")", "_");
        LayerRowTextBox.Text = text;
        LayerRowTextBox.CaretIndex = i;
    }
}
