using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ElmeDor.GUI;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Avalonia.Controls;
using System.Diagnostics;
using System;
using Avalonia.Controls.Primitives;

namespace ElmeDor;

public partial class App : Application
{


    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // The shared control styles come after the Fluent theme, so that they win.
        CompiledAvaloniaXaml.SharedStyles.Populate(Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), Styles);


    }



    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Load settings first
            ApplicationSettingsManager.Load();
            // The mode windows ask for a folder while the databases folder is missing, so the
            // first run starts with it in place.
            System.IO.Directory.CreateDirectory(ApplicationSettingsManager.Current.GetCurrentDatabasePath());

            desktop.MainWindow = new SelectUser();
        }

        base.OnFrameworkInitializationCompleted();
    }

    private void AboutMenuItem_Click(object sender, EventArgs e)
    {
        // Open the page in the default web browser
        var url = "https://www.vendor-site.example/dm";
        // UseShellExecute must be true so the operating system opens the URL in a browser instead
        // of trying to run it as an executable.
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

}
