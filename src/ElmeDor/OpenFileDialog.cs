/*
 * Shows the owner window's file picker, configured from Title, InitialDirectory and a
 * pipe-separated Filter, then exposes the chosen files as full paths and as bare file names. Each
 * ShowDialog call first clears the previous results, so the properties reflect only the latest
 * pick. SelectedPath and FileName mirror the first entries of SelectedPaths and FileNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace ElmeDor
{
    public class OpenFileDialog : IDisposable
    {
        private bool _disposed = false;

        public string FileName { get; set; } = string.Empty;

        public string SelectedPath { get; private set; } = string.Empty;

        public List<string> SelectedPaths { get; private set; } = new List<string>();

        public List<string> FileNames { get; private set; } = new List<string>();

        public string Title { get; set; } = string.Empty;

        public string Filter { get; set; } = string.Empty;

        public string InitialDirectory { get; set; } = string.Empty;

        public OpenFileDialog()
        {
        }

        public async Task<bool> ShowDialog(Window owner, bool allowMultiple = false)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(OpenFileDialog));

            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            // Results are reset before the picker opens, so a cancelled call leaves every result
            // property empty, including any FileName the caller set.
            SelectedPaths.Clear();
            FileNames.Clear();
            SelectedPath = string.Empty;
            FileName = string.Empty;

            var storageProvider = owner.StorageProvider;
            var options = new FilePickerOpenOptions
            {
                Title = Title,
                AllowMultiple = allowMultiple
            };

            if (!string.IsNullOrEmpty(InitialDirectory))
            {
                options.SuggestedStartLocation = await storageProvider.TryGetFolderFromPathAsync(InitialDirectory);
            }

            if (!string.IsNullOrEmpty(Filter))
            {
                options.FileTypeFilter = ParseFilter(Filter);
            }

            var files = await storageProvider.OpenFilePickerAsync(options);
            if (files?.Count > 0)
            {
                foreach (var file in files)
                {
                    // Files without a local path are skipped, which keeps SelectedPaths and
                    // FileNames index-aligned.
                    var path = file.TryGetLocalPath();
                    if (path != null && !string.IsNullOrEmpty(path))
                    {
                        SelectedPaths.Add(path);
                        FileNames.Add(System.IO.Path.GetFileName(path));
                    }
                }

                // Returns true only when at least one picked file had a local path.
                if (SelectedPaths.Count > 0)
                {
                    SelectedPath = SelectedPaths[0];
                    FileName = FileNames[0];
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            _disposed = true;
        }

        /// <summary>
        /// Reads the filter as alternating name and pattern-list entries. For
        /// "Text|*.txt;*.log|All|*.*" the split gives four entries. These produce a "Text" type
        /// with *.txt and *.log, and an "All" type whose "*.*" trims to empty and so becomes "*".
        /// </summary>
        private static FilePickerFileType[] ParseFilter(string filter)
        {
            var types = new System.Collections.Generic.List<FilePickerFileType>();
            var filters = filter.Split('|', StringSplitOptions.RemoveEmptyEntries);
            
            for (int i = 0; i < filters.Length; i += 2)
            {
                // A trailing name with no pattern list after it is dropped.
                if (i + 1 < filters.Length)
                {
                    var extensions = filters[i + 1].Split(';', StringSplitOptions.RemoveEmptyEntries)
                        .Select(ext => ext.Trim().TrimStart('*', '.').Trim())
                        .ToList();
                    
                    // Each extension is rebuilt as "*." plus the bare extension, so "txt", ".txt"
                    // and "*.txt" all give "*.txt".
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
