/*
 * Dialog window that lists copied devices in a data grid, themed from the application settings;
 * its submit button only closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Collections.Generic;

namespace ElmeDor.GUI;

public partial class CopiedDevices : Window
{
    public CopiedDevices()
    {
        InitializeComponent();
    }
    
    public CopiedDevices(List<Classes.CopiedDevice> copiedDevices)
    {
        InitializeComponent();
        RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

        // The grid binds to the caller's list as passed in.
        CopiedDevicesDataGrid.ItemsSource = copiedDevices;
    }

    private void SubmitBTN_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
