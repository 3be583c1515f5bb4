/*
 * Avalonia window announcing a new version: it shows the given version number and closes when its
 * button is clicked.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ElmeDor.GUI
{
	public partial class UpdateForm : Window
	{
		/// <summary>
		/// Unlike the other constructor, this one leaves the theme and label text as the markup
		/// sets them.
		/// </summary>
		public UpdateForm()
		{
			InitializeComponent();
		}

		public UpdateForm(string versionNumber)
		{
			InitializeComponent();
			RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

			VersionLabel.Content = "New version " + versionNumber;
		}

		private void SubmitBtn_Click(object? sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
