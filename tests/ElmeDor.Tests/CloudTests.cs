/*
 * Checks the cloud download windows against a local folder tree instead of a server. Cloud builds
 * Initial and Paid databases under the test home and points ELMEDOR_CLOUD_DIR at that folder,
 * which the WebDav and Yandex stub clients read. Done waits until a log window enables its close
 * button. The theory runs the same list, download and merge steps for the Yandex, Dropbox and
 * Nextcloud windows.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using ElmeDor.API;
using ElmeDor.Classes;
using ElmeDor.GUI;
using Xunit;

namespace ElmeDor.Tests;

public class CloudTests : UiTest
{
    private static string Cloud()
    {
        Dm.Reset();
        string cloud = Path.Combine(TestApp.Home, "cloud");
        // Removed first so databases left by an earlier test don't show up in the listings.
        if (Directory.Exists(cloud)) Directory.Delete(cloud, true);
        Dm.MakeElsewhere(Path.Combine(cloud, "Initial"), "Acme", "Switchers", "SW 8");
        Dm.MakeElsewhere(Path.Combine(cloud, "Paid"), "Acme", "Switchers", "SW 8", "SW 16");
        Dm.MakeElsewhere(Path.Combine(cloud, "Paid"), "Zeta", "Cams", "Z1");
        Environment.SetEnvironmentVariable("ELMEDOR_CLOUD_DIR", cloud);
        return cloud;
    }

    private static void Done(LogWindow log)
    {
        var close = log.GetLogicalDescendants().OfType<Button>().First();
        // Polls up to 200 rounds of Ui.Settle; the Assert then fails the test if the button stays
        // disabled.
        for (int i = 0; i < 200 && !close.IsEnabled; i++) Ui.Settle();
        Assert.True(close.IsEnabled);
        Ui.Click(close);
        Ui.Settle();
    }

    [AvaloniaFact]
    public void InitialDatabasesFillTheDatabasesFolderAndPremiumIsRefused()
    {
        Cloud();
        var mw = Dm.OpenDeviceEdit();
        mw.Press("Initial Databases");
        Done(Ui.WaitFor<NextcloudLog>());
        Assert.Equal(new[] { "Acme" }, mw.Items("Listbox_Base"));
        mw.Press("Premium Databases");
        // The TurboActivate stub never reports a genuine or activated product, so the premium path
        // is refused.
        Ui.Answer("You are not allowed to run the app");
    }

    [AvaloniaTheory]
    [InlineData("YANDEX")]
    [InlineData("DROPBOX")]
    [InlineData("NEXTCLOUD")]
    public void PaidDatabasesAreListedDownloadedAndMerged(string server)
    {
        Cloud();
        // A local lowercase acme holding SW 8 makes the merge match the cloud's Acme to it and
        // skip SW 8.
        Dm.MakeElsewhere(Dm.Folder, "acme", "Switchers", "SW 8");
        var owner = new Window();
        owner.Show();
        Window picker = server switch
        {
            "YANDEX" => new SelectDatabaseToDownload(),
            "DROPBOX" => new SelectDatabaseToDownloadDropbox(),
            _ => new SelectDatabaseToDownloadNextcloud(),
        };
        picker.ShowDialog(owner);
        Ui.Settle();
        var names = picker.Get<DataGrid>("DatabasesListBox").ItemsSource.Cast<Database>().Select(d => d.DatabaseName).ToList();
        Assert.Equal(new[] { "Acme.xml", "Zeta.xml" }, names);
        picker.Get<DataGrid>("DatabasesListBox").ItemsSource.Cast<Database>().ToList().ForEach(d => d.Selected = true);
        // Called by reflection because picker is typed as Window and the three picker classes are
        // chosen at run time.
        var chosen = (List<string>)picker.GetType().GetMethod("ReturnSelectedDatabases").Invoke(picker, null);
        picker.Close();

        string temp = Directory.CreateTempSubdirectory("paid").FullName;
        LogWindow download = server switch
        {
            "YANDEX" => new YandexLogPaid(temp, "/Paid", chosen),
            "DROPBOX" => new DropboxLogPaid(temp, "/Paid", chosen),
            _ => new NextcloudLogPaid(temp, "/Paid", chosen),
        };
        download.ShowDialog(owner);
        Done(download);
        Assert.Equal(new[] { "Acme.xml", "Zeta.xml" }, Directory.GetFiles(temp).Select(Path.GetFileName).OrderBy(x => x));

        var merge = new MergeDatabaseLog(Directory.GetFiles(temp).ToList(), temp, Directory.GetFiles(Dm.Folder, "*.xml"), Dm.Folder);
        // The dialog task is kept and only read after Done has closed the window; the question is
        // answered while the dialog runs.
        var result = merge.ShowDialog<bool>(owner);
        Ui.Answer("just imported");
        Done(merge);
        Assert.True(result.Result);
        var copied = merge.ReturnCopiedDevices();
        // SW 16 is copied under the local name acme, while SW 8, already present, is not; Zeta has
        // no local database and arrives as a new file.
        Assert.Contains(copied, d => d.Manufacturer == "acme" && d.Model == "SW 16");
        Assert.DoesNotContain(copied, d => d.Model == "SW 8");
        Assert.Equal("2", Dm.Scalar(Dm.Db("acme"), "SELECT count(*) FROM Switchers"));
        Assert.True(File.Exists(Dm.Db("Zeta")));
        var list = new CopiedDevices(copied);
        list.Show();
        Assert.Equal(copied.Count, list.Get<DataGrid>("CopiedDevicesDataGrid").ItemsSource.Cast<CopiedDevice>().Count());
    }
}
