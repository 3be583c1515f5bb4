/*
 * Loads kits from the Kits table of Parameters.sqlite3 in the current database folder and exposes
 * them as a bindable collection. The constructor and both KitsVMUpdate overloads rebuild the whole
 * list through one of the two GetKits queries and assign it to KitsItems. The KitsItems setter
 * raises PropertyChanged, so views rebind to the new collection instead of seeing item-by-item
 * changes.
 */
using ElmeDor.Classes;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace ElmeDor.Kits.VM;

internal class KitsVM : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string prop = "")
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));

    ObservableCollection<Kit> kitsItems = new ObservableCollection<Kit>();

    public ObservableCollection<Kit> KitsItems
    {
        get
        {
            return kitsItems;
        }
        set
        {
            kitsItems = value;
            OnPropertyChanged(nameof(KitsItems));
        }
    }

    public KitsVM()
    {
        KitsItems = GetKits();
    }

    public void KitsVMUpdate()
    {
        KitsItems = GetKits();
    }

    public void KitsVMUpdate(string pattern)
    {
        KitsItems = GetKits(pattern);
    }

    /// <summary>
    /// Copies each stored row's ID, title and version into a new Kit, in the order ReturnKits
    /// yields them.
    /// </summary>
    public static ObservableCollection<Kit> GetKits()
    {
        var kits = new ObservableCollection<Kit>();
        var databasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();

        var storedKits = SoftDatabase.ReturnKits($"Data Source={Path.Combine(databasePath, "Parameters.sqlite3")}", "SELECT * FROM Kits");

        foreach (var item in storedKits)
        {
            var kit = new Kit();
            kit.ID = item.ID;
            kit.KitTitle = item.KitTitle;
            kit.KitVersion = item.KitVersion;
            kits.Add(kit);
        }

        return kits;
    }

    public static ObservableCollection<Kit> GetKits(string pattern)
    {
        var kits = new ObservableCollection<Kit>();
        var databasePath = ApplicationSettingsManager.Current.GetCurrentDatabasePath();
        // Doubling single quotes keeps the pattern inside the quoted SQL literal. A null pattern
        // gives null here, which interpolates as empty, so both tests become LIKE '%%' and match
        // every row whose title or version is not null.
        var safePattern = pattern?.Replace("'", "''");

        var storedKits = SoftDatabase.ReturnKits($"Data Source={Path.Combine(databasePath, "Parameters.sqlite3")}",
            $"SELECT * FROM Kits WHERE kit_title LIKE '%{safePattern}%' OR kit_version LIKE '%{safePattern}%'");

        foreach (var item in storedKits)
        {
            var kit = new Kit();
            kit.ID = item.ID;
            kit.KitTitle = item.KitTitle;
            kit.KitVersion = item.KitVersion;
            kits.Add(kit);
        }

        return kits;
    }
}
