using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Avalonia.Threading;
using ElmeDor.Tests;

[assembly: AvaloniaTestApplication(typeof(TestApp))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ElmeDor.Tests;

/// <summary>
/// Starts the program's App headless, with the settings and the databases in a folder of its own.
/// </summary>
public static class TestApp
{
    public static readonly string Home = Directory.CreateTempSubdirectory("elmedor-tests").FullName;

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
        Picker.Install();
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}

/// <summary>
/// Keeps the windows the program opens, so that a test can answer them as a user would.
/// </summary>
public static class Ui
{
    private static readonly List<Window> Opened = new();

    static Ui()
    {
        Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => Opened.Add((Window)s));
        Window.WindowClosedEvent.AddClassHandler(typeof(Window), (s, _) => Opened.Remove((Window)s));
    }



    /// <summary>
    /// Runs the dispatcher until a window of type T is open, and returns it.
    /// </summary>
    public static T WaitFor<T>(Func<T, bool> match = null) where T : Window
    {
        for (int i = 0; i < 2000; i++)
        {
            Dispatcher.UIThread.RunJobs();
            var w = Opened.OfType<T>().LastOrDefault(x => match == null || match(x));
            if (w != null) return w;
            Thread.Sleep(5);
        }
        throw new TimeoutException("No window " + typeof(T).Name + " opened; open: " + string.Join(", ", Opened.Select(w => w.Title)));
    }

    /// <summary>
    /// The message box with this text in it (a plain Window titled as the caption).
    /// </summary>
    public static Window Message(string part) =>
        WaitFor<Window>(w => w.GetType() == typeof(Window) && Texts(w).Any(t => t.Contains(part)));

    /// <summary>
    /// Answers the message box that holds the text by pressing its button.
    /// </summary>
    public static void Answer(string part, string button = "OK")
    {
        var box = Message(part);
        Click(box.GetLogicalDescendants().OfType<Button>().First(b => b.Content?.ToString() == button));
    }

    public static IEnumerable<string> Texts(Window w) =>
        w.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text ?? "");

    /// <summary>
    /// Clicks as the user does: the handler runs from the dispatcher, so an async handler still
    /// waiting on a dialog when the test ends is not awaited by the test.
    /// </summary>
    public static void Click(Control control, RoutedEvent click = null)
    {
        Dispatcher.UIThread.Post(() => control.RaiseEvent(new RoutedEventArgs(click ?? Button.ClickEvent)));
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Presses and releases the left mouse button over the middle of the control, in the window or
    /// drop-down that shows it.
    /// </summary>
    public static void MouseClick(Control control)
    {
        var top = TopLevel.GetTopLevel(control);
        var p = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), top).Value;
        top.MouseDown(p, MouseButton.Left);
        top.MouseUp(p, MouseButton.Left);
        Settle();
    }

    /// <summary>
    /// Focuses the box, so that its list drops down, and picks the item from the list with the mouse.
    /// The headless list is drawn inside the window, where reopening it before its close has ended
    /// goes unnoticed; in a real drop-down window it ends the program, so the pick fails on it.
    /// </summary>
    public static void MousePick(AutoCompleteBox box, string item)
    {
        box.Focus();
        Settle();
        var popup = box.GetVisualDescendants().OfType<Popup>().Single();
        bool closed = false, reopenedWhileClosing = false;
        popup.PropertyChanged += (_, e) => closed |= e.Property == Popup.IsOpenProperty && Equals(e.NewValue, false);
        box.PropertyChanged += (_, e) => reopenedWhileClosing |= e.Property == AutoCompleteBox.IsDropDownOpenProperty && Equals(e.NewValue, true) && !closed;
        MouseClick(popup.Child.GetVisualDescendants().OfType<ListBoxItem>().First(i => i.Content?.ToString() == item));
        Xunit.Assert.False(reopenedWhileClosing, "the list was reopened while the pick was closing it");
    }

    /// <summary>
    /// Types over the box's text one character at a time, as the keyboard does.
    /// </summary>
    public static void Type(TextBox box, string text)
    {
        box.Focus();
        box.SelectAll();
        foreach (char c in text) TopLevel.GetTopLevel(box).KeyTextInput(c.ToString());
        Settle();
    }

    public static void Settle()
    {
        for (int i = 0; i < 20; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(2); }
    }

    public static IReadOnlyList<Window> Windows => Opened;
}

/// <summary>
/// Closes the windows a test left open, dialogs included, so that the next test starts clean.
/// </summary>
public abstract class UiTest : IDisposable
{
    public void Dispose()
    {
        foreach (var w in Ui.Windows.Reverse().ToList()) w.Close();
        Ui.Settle();
    }
}
