/*
 * Builds a brush that draws an italic, 80%-opacity hint line as a background, creating new
 * controls on each call.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Microsoft.Data.Sqlite;
using Avalonia.Controls.Selection;


namespace ZenvaVan
{
	public partial class MainWindow : Window
	{
		// Background brush for the search box, showing a hint while it is empty.
		internal static VisualBrush CreateSearchHintBrush()
		{
			var hintText = new TextBlock
			{
				FontStyle = FontStyle.Italic,
				Opacity = 0.8,
				Text = "... type for searching ..."
			};

			var hintGrid = new Grid();
			hintGrid.Children.Add(hintText);

			// With Stretch and TileMode both None, the hint is drawn once at natural size, shifted
			// five units right, rather than scaled or repeated.
			return new VisualBrush
			{
				TileMode = TileMode.None,
				Stretch = Stretch.None,
				Transform = new TranslateTransform(5d, 0d),
				Visual = hintGrid
			};
		}
	}
}
