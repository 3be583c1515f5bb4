// Stand-in for the YandexDisk.Client package (not served here). Yandex Disk can't be reached,
// so the folder named by the environment variable ELMEDOR_CLOUD_DIR stands for the disk: the
// remote path "/Paid" is $ELMEDOR_CLOUD_DIR/Paid. Listings and downloads read the real files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using YandexDisk.Client.Protocol;

namespace YandexDisk.Client.Http
{
    public class DiskHttpApi : IDisposable
    {
        public MetaInfoClient MetaInfo { get; } = new();
        public FilesClient Files { get; } = new();

        /// <summary>
        /// The OAuth key is ignored here; the library sends it as the authorization of each
        /// request.
        /// </summary>
        public DiskHttpApi(string oauthKey) { }

        public void Dispose() { }

        internal static string LocalPath(string remotePath) =>
            Path.Combine(Environment.GetEnvironmentVariable("ELMEDOR_CLOUD_DIR") ?? "", remotePath.TrimStart('/'));
    }

    public class MetaInfoClient
    {
        public Task<Resource> GetInfoAsync(ResourceRequest request, CancellationToken cancellationToken = default)
        {
            var local = DiskHttpApi.LocalPath(request.Path);
            if (File.Exists(local)) return Task.FromResult(new Resource { Name = Path.GetFileName(local), Type = ResourceType.File });
            // A missing path throws DirectoryNotFoundException in this stub, where the library
            // throws its own API exception for a missing resource.
            if (!Directory.Exists(local)) throw new DirectoryNotFoundException("DiskNotFoundError: " + request.Path);
            var items = Directory.GetDirectories(local).Select(d => new Resource { Name = Path.GetFileName(d), Type = ResourceType.Dir })
                .Concat(Directory.GetFiles(local).Select(f => new Resource { Name = Path.GetFileName(f), Type = ResourceType.File }))
                .ToList();
            return Task.FromResult(new Resource
            {
                Name = Path.GetFileName(local.TrimEnd('/')),
                Type = ResourceType.Dir,
                Embedded = new ResourceList
                {
                    Total = items.Count,
                    Limit = request.Limit ?? 20,
                    Offset = request.Offset ?? 0,
                    Items = items.Skip(request.Offset ?? 0).Take(request.Limit ?? 20).ToList(),
                },
            });
        }
    }

    public class FilesClient
    {
        public async Task DownloadFileAsync(string path, string localFile, CancellationToken cancellationToken = default)
        {
            await using var source = File.OpenRead(DiskHttpApi.LocalPath(path));
            await using var target = File.Create(localFile);
            await source.CopyToAsync(target, cancellationToken);
        }
    }
}

namespace YandexDisk.Client.Protocol
{
    public enum ResourceType { Dir, File }

    public class ResourceRequest
    {
        public string Path { get; set; } = "/";
        public int? Limit { get; set; }
        public int? Offset { get; set; }
    }

    public class Resource
    {
        public string Name { get; set; } = "";
        public ResourceType Type { get; set; }
        public ResourceList Embedded { get; set; } = new();
    }

    public class ResourceList
    {
        public int Total { get; set; }
        public int Limit { get; set; }
        public int Offset { get; set; }
        public List<Resource> Items { get; set; } = new();
    }
}
