/*
 * Avalonia dialog that lists table names for the user to pick one, closing with true on submit or
 * false on cancel; the caller reads the choice through GetSelectedTable afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;

namespace ElmeDor.GUI;

public partial class AllTables : Window
{
    string _selectedTable;

    public AllTables() => InitializeComponent();
    public AllTables(List<string> tables)
    {
        InitializeComponent();

        this.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();
        TablesListBox.ItemsSource = tables;
    }

    private void SubmitBTN_Click(object sender, RoutedEventArgs e)
    {
        // Stored before closing so the value is still readable once the dialog has returned.
        _selectedTable = TablesListBox.SelectedItem.ToString();
        this.Close(true);
    }
    /// <summary>
    /// Stays null unless submit was clicked.
    /// </summary>
    public string GetSelectedTable()
    {
        return _selectedTable;
    }
    private void CancelBTN_Click(object sender, RoutedEventArgs e) => this.Close(false);
}
