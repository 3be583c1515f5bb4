/*
 * Wraps the owner window's folder picker in a disposable object that reports an OK/Cancel result
 * and a SelectedPath. It also supplies WaitOnDispatcher, so code that cannot await can block on
 * such a dialog while the UI dispatcher keeps running. After Dispose, ShowDialog throws.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

namespace ElmeDor
{
    public class FolderBrowserDialog : IDisposable
    {
        private bool _disposed = false;

        public string SelectedPath { get; set; } = string.Empty;

        public FolderBrowserDialog()
        {
        }

        public async Task<DialogResult> ShowDialog(Window owner)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(FolderBrowserDialog));

            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            // A non-empty SelectedPath returns OK without opening the picker, whether the caller
            // preset it or an earlier successful call left it.
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                return DialogResult.OK;
            }

            var storageProvider = owner.StorageProvider;
            var folder = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                AllowMultiple = false
            });

            if (folder?.Count > 0)
            {
                // Only a folder with a local file-system path counts; a picked location without
                // one falls through to Cancel.
                var path = folder[0].TryGetLocalPath();
                if (path != null && !string.IsNullOrEmpty(path))
                {
                    SelectedPath = path;
                    return DialogResult.OK;
                }
            }

            return DialogResult.Cancel;
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}

namespace ElmeDor
{
    public enum DialogResult { OK, Cancel }

    public static class DialogTaskExtensions
    {
        /// <summary>
        /// Waits for a dialog from code that cannot await, such as a constructor, on the UI thread.
        /// The dispatcher goes on running meanwhile, since the dialog's answer comes through it.
        /// </summary>
        public static T WaitOnDispatcher<T>(this Task<T> task)
        {
            if (!task.IsCompleted)
            {
                var frame = new DispatcherFrame();
                // The continuation runs on the thread pool and posts back to the UI thread, ending
                // the nested loop that PushFrame keeps running until Continue is false.
                task.ContinueWith(_ => Dispatcher.UIThread.Post(() => frame.Continue = false), TaskScheduler.Default);
                Dispatcher.UIThread.PushFrame(frame);
            }
            return task.Result;
        }
    }
}
