// Stand-in for the Dropbox.Api package (not served here). The Dropbox servers can't be reached,
// so the folder named by the environment variable ELMEDOR_CLOUD_DIR stands for the remote
// storage: the remote path "/Paid" is $ELMEDOR_CLOUD_DIR/Paid. Listings and downloads read the
// real files there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        public Files.FilesUserRoutes Files { get; } = new();
        public Users.UsersUserRoutes Users { get; } = new();

        /// <summary>
        /// Both constructors ignore their arguments here; the real client sends the token with
        /// every request.
        /// </summary>
        public DropboxClient(string oauth2AccessToken) { }

        public DropboxClient(string oauth2RefreshToken, string appKey, string appSecret) { }

        public void Dispose() { }

        internal static string LocalPath(string remotePath) =>
            Path.Combine(Environment.GetEnvironmentVariable("ELMEDOR_CLOUD_DIR") ?? "", remotePath.TrimStart('/'));
    }
}

namespace Dropbox.Api.Files
{
    public class Metadata
    {
        public string Name { get; init; } = "";
        public string PathDisplay { get; init; } = "";
        public virtual bool IsFile => false;
        public virtual bool IsFolder => false;
    }

    public class FileMetadata : Metadata
    {
        public override bool IsFile => true;
    }

    public class FolderMetadata : Metadata
    {
        public override bool IsFolder => true;
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; init; } = new List<Metadata>();
        public string Cursor { get; init; } = "";
        public bool HasMore { get; init; }
    }

    public class DownloadResponse<T> : IDisposable
    {
        private readonly string _file;

        public T Response { get; }

        internal DownloadResponse(string file, T response) { _file = file; Response = response; }

        public Task<byte[]> GetContentAsByteArrayAsync() => File.ReadAllBytesAsync(_file);

        public Task<string> GetContentAsStringAsync() => File.ReadAllTextAsync(_file, Encoding.UTF8);

        public Task<Stream> GetContentAsStreamAsync() => Task.FromResult<Stream>(File.OpenRead(_file));

        public void Dispose() { }
    }

    public class FilesUserRoutes
    {
        private const uint PageSize = 100;

        /// <summary>
        /// The recursive flag and every other option except limit are ignored, so only direct
        /// children are listed; the real call lists whole subtrees when recursive is true.
        /// </summary>
        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive = false, bool includeMediaInfo = false,
            bool includeDeleted = false, bool includeHasExplicitSharedMembers = false, bool includeMountedFolders = true,
            uint? limit = null, object? sharedLink = null, object? includePropertyGroups = null, bool includeNonDownloadableFiles = true) =>
            Task.FromResult(Page(path, 0, limit ?? PageSize));

        public Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            var parts = cursor.Split('\n');
            return Task.FromResult(Page(parts[0], int.Parse(parts[1]), uint.Parse(parts[2])));
        }

        public Task<DownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            var file = DropboxClient.LocalPath(path);
            // A missing file throws FileNotFoundException here, where the real client throws
            // ApiException<DownloadError>.
            if (!File.Exists(file)) throw new FileNotFoundException("path/not_found/", path);
            return Task.FromResult(new DownloadResponse<FileMetadata>(file, new FileMetadata { Name = Path.GetFileName(file), PathDisplay = path }));
        }

        private static ListFolderResult Page(string path, int offset, uint limit)
        {
            var folder = DropboxClient.LocalPath(path);
            if (!Directory.Exists(folder)) throw new DirectoryNotFoundException("path/not_found/");
            var all = Directory.GetDirectories(folder).Select(d => (Metadata)new FolderMetadata { Name = Path.GetFileName(d), PathDisplay = path.TrimEnd('/') + "/" + Path.GetFileName(d) })
                .Concat(Directory.GetFiles(folder).Select(f => new FileMetadata { Name = Path.GetFileName(f), PathDisplay = path.TrimEnd('/') + "/" + Path.GetFileName(f) }))
                .ToList();
            int next = offset + (int)limit;
            return new ListFolderResult
            {
                Entries = all.Skip(offset).Take((int)limit).ToList(),
                HasMore = next < all.Count,
                Cursor = path + "\n" + next + "\n" + limit,
            };
        }
    }
}

namespace Dropbox.Api.Users
{
    public class FullAccount
    {
        public string Email { get; init; } = "";
    }

    public class UsersUserRoutes
    {
        /// <summary>
        /// Returns the local user name as Email, not the account's email address as the real call
        /// does.
        /// </summary>
        public Task<FullAccount> GetCurrentAccountAsync() => Task.FromResult(new FullAccount { Email = Environment.UserName });
    }
}
