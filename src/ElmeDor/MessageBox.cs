/*
 * Shows a small dialog with a message and a chosen set of buttons, and reports which button closed
 * it. Show builds the window on the UI thread through Post and returns a task at once. A button
 * sets that task's result and closes the window, while closing it any other way yields None.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;
using System.Threading.Tasks;

namespace ElmeDor
{
    public static class MessageBox
    {
        public enum MessageBoxButton
        {
            OK,
            OkCancel,
            YesNo,
            YesNoCancel
        }

        /// <summary>
        /// None is produced only when the window closes without a button being pressed, for example
        /// from its title bar.
        /// </summary>
        public enum MessageBoxResult
        {
            None,
            Yes,
            No,
            OK,
            Cancel
        }

        /// <summary>
        /// Can be called from a worker thread, as Merge does, because all window work is posted to
        /// the UI thread. The window is shown non-modally, so callers that do not await the task
        /// carry on at once.
        /// </summary>
        public static Task<MessageBoxResult> Show(
            string message,
            string caption = "Information",
            MessageBoxButton buttons = MessageBoxButton.OK)
        {
            // Completes on the first of a button click or the window closing. If the window is
            // never closed, the task never completes.
            var tcs = new TaskCompletionSource<MessageBoxResult>();

            Dispatcher.UIThread.Post(() =>
            {
                var window = new Window
                {
                    Title = caption,
                    CanResize = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Topmost = true,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MinWidth = 300,
                    MaxWidth = 600
                };
                // Takes its theme variant from ApplicationSettingsManager.
                window.RequestedThemeVariant = ApplicationSettingsManager.GetCurrentTheme();

                var panel = new StackPanel
                {
                    Orientation = Orientation.Vertical,
                    Margin = new Avalonia.Thickness(10),
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                var text = new TextBlock
                {
                    Text = message,
                    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                    Margin = new Avalonia.Thickness(0, 0, 0, 20),
                    MaxWidth = 500
                };

                panel.Children.Add(text);

                var buttonPanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Spacing = 10
                };

                // Each button records its own result before closing the window. By the time the
                // Closed handler runs, the task is already done and keeps that result.
                void AddButton(string label, MessageBoxResult result)
                {
                    var btn = new Button { Content = label, MinWidth = 80 };
                    btn.Click += (_, _) =>
                    {
                        tcs.TrySetResult(result);
                        window.Close();
                    };
                    buttonPanel.Children.Add(btn);
                }

                // Buttons are laid out left to right in the order added, so YesNoCancel gives Yes,
                // No, Cancel.
                switch (buttons)
                {
                    case MessageBoxButton.OK:
                        AddButton("OK", MessageBoxResult.OK);
                        break;
                    case MessageBoxButton.OkCancel:
                        AddButton("OK", MessageBoxResult.OK);
                        AddButton("Cancel", MessageBoxResult.Cancel);
                        break;
                    case MessageBoxButton.YesNo:
                        AddButton("Yes", MessageBoxResult.Yes);
                        AddButton("No", MessageBoxResult.No);
                        break;
                    case MessageBoxButton.YesNoCancel:
                        AddButton("Yes", MessageBoxResult.Yes);
                        AddButton("No", MessageBoxResult.No);
                        AddButton("Cancel", MessageBoxResult.Cancel);
                        break;
                }

                panel.Children.Add(buttonPanel);
                window.Content = panel;

                window.Closed += (_, _) =>
                {
                    if (!tcs.Task.IsCompleted)
                        tcs.TrySetResult(MessageBoxResult.None);
                };

                if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)
                {
                    window.Show();
                }
                else
                {
                    window.Show();
                }
            });

            // Returned before the posted work runs, so the window may not exist yet when the
            // caller receives the task.
            return tcs.Task;
        }
    }
}
