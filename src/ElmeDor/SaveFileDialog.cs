/*
 * Shows the owner window's save picker, seeded with Title, InitialDirectory, FileName as the
 * suggested name and a pipe-separated Filter. It records the chosen location in SelectedPath and
 * FileName. A non-empty SelectedPath makes ShowDialog return true without any picker, and after
 * Dispose the method throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace ElmeDor
{
    public class SaveFileDialog : IDisposable
    {
        private bool _disposed = false;

        public string FileName { get; set; } = string.Empty;

        public string SelectedPath { get; set; } = string.Empty;

        public string Title { get; set; } = string.Empty;

        public string Filter { get; set; } = string.Empty;

        public string InitialDirectory { get; set; } = string.Empty;

        public SaveFileDialog()
        {
        }

        public async Task<bool> ShowDialog(Window owner)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(SaveFileDialog));

            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            // Success stores the path here, so a second call on the same instance returns true
            // straight away; clear SelectedPath to ask again.
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                return true;
            }

            var storageProvider = owner.StorageProvider;
            var options = new FilePickerSaveOptions
            {
                Title = Title,
                SuggestedFileName = FileName,
                DefaultExtension = string.Empty
            };

            if (!string.IsNullOrEmpty(InitialDirectory))
            {
                options.SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(InitialDirectory);
            }

            if (!string.IsNullOrEmpty(Filter))
            {
                options.FileTypeChoices = ParseFilter(Filter);
            }

            var file = await storageProvider.SaveFilePickerAsync(options);
            // A cancelled picker yields null, and so does a location without a local path; both
            // lead to false and leave the properties unchanged.
            var path = file?.TryGetLocalPath();
            if (path != null && !string.IsNullOrEmpty(path))
            {
                SelectedPath = path;
                FileName = System.IO.Path.GetFileName(path);
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Parses the filter the same way as the open dialog: name and pattern entries come in
        /// pairs, "*.*" or "*" becomes "*", and other patterns are normalised to "*." plus the
        /// extension. An unpaired trailing name is skipped.
        /// </summary>
        private static FilePickerFileType[] ParseFilter(string filter)
        {
            var types = new System.Collections.Generic.List<FilePickerFileType>();
            var filters = filter.Split('|', StringSplitOptions.RemoveEmptyEntries);
            
            for (int i = 0; i < filters.Length; i += 2)
            {
                if (i + 1 < filters.Length)
                {
                    var extensions = filters[i + 1].Split(';', StringSplitOptions.RemoveEmptyEntries)
                        .Select(ext => ext.Trim().TrimStart('*', '.').Trim())
                        .ToList();
                    
                    var type = new FilePickerFileType(filters[i])
                    {
                        Patterns = extensions.Select(ext => ext == "" ? "*" : "*." + ext).ToList()
                    };
                    
                    types.Add(type);
                }
            }
            
            return types.ToArray();
        }
    }
}
