using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;

namespace ElmeDor.Tests;

/// <summary>
/// Stands for the user in the system's file and folder pickers: each picker takes the next path
/// a test gave, or is cancelled when none is left. Avalonia's storage interfaces are not meant to
/// be implemented in code, so the provider is a proxy and the items are Avalonia's own file items.
/// </summary>
public class Picker : DispatchProxy, IStorageProviderFactory
{
    private static readonly Queue<string> Paths = new();

    /// <summary>
    /// When set, a picker answers a moment later, as the system's picker does, so that its answer
    /// reaches the waiting code through the dispatcher.
    /// </summary>
    public static bool Later;
    private static readonly Assembly Base = typeof(IStorageFile).Assembly;

    /// <summary>
    /// Registers the pickers where every window looks for its storage provider first.
    /// </summary>
    public static void Install()
    {
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
        var registry = (Dictionary<Type, Func<object>>)typeof(AvaloniaLocator).GetField("_registry", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(locator);
        var factory = new Picker();
        registry[typeof(IStorageProviderFactory)] = () => factory;
    }

    public static void Choose(params string[] paths)
    {
        foreach (var p in paths) Paths.Enqueue(p);
    }

    public IStorageProvider CreateProvider(TopLevel topLevel) => Create<IStorageProvider, Picker>();

    private static object File(string path) =>
        Activator.CreateInstance(Base.GetType("Avalonia.Platform.Storage.FileIO.BclStorageFile"), new FileInfo(path));

    private static object Folder(string path) =>
        Activator.CreateInstance(Base.GetType("Avalonia.Platform.Storage.FileIO.BclStorageFolder"), new DirectoryInfo(path));

    protected override object Invoke(MethodInfo method, object[] args)
    {
        string next = method.Name.EndsWith("PickerAsync") && Paths.Count > 0 ? Paths.Dequeue() : null;
        return method.Name switch
        {
            "get_CanOpen" or "get_CanSave" or "get_CanPickFolder" => true,
            "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(next == null ? Array.Empty<IStorageFile>() : new[] { (IStorageFile)File(next) }),
            "SaveFilePickerAsync" => Task.FromResult(next == null ? null : (IStorageFile)File(next)),
            "OpenFolderPickerAsync" => Answer<IReadOnlyList<IStorageFolder>>(next == null ? Array.Empty<IStorageFolder>() : new[] { (IStorageFolder)Folder(next) }),
            _ => Task.FromResult<IStorageFolder>(null),
        };
    }

    private static Task<T> Answer<T>(T result) => Later ? Task.Delay(20).ContinueWith(_ => result) : Task.FromResult(result);
}
