// Stand-in for the WebDav.Client package (not served here). The Nextcloud server can't be
// reached, so the folder named by the environment variable ELMEDOR_CLOUD_DIR stands for the
// user's files: a request for "remote.php/dav/files/<user>/Paid" reads $ELMEDOR_CLOUD_DIR/Paid.
// Listings list the real files there and downloads read their real bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace WebDav;

public interface IWebDavClient : IDisposable
{
    Task<PropfindResponse> Propfind(string requestUri);
    Task<WebDavStreamResponse> GetRawFile(string requestUri);
}

public class WebDavResource
{
    public string Uri { get; init; } = "";
    public bool IsCollection { get; init; }
}

public class WebDavResponse
{
    public int StatusCode { get; init; }
    public bool IsSuccessful => StatusCode is >= 200 and < 300;
}

public class PropfindResponse : WebDavResponse
{
    public IReadOnlyCollection<WebDavResource> Resources { get; init; } = Array.Empty<WebDavResource>();
}

public class WebDavStreamResponse : WebDavResponse, IDisposable
{
    public Stream Stream { get; init; } = Stream.Null;
    public void Dispose() => Stream.Dispose();
}

public class WebDavClient : IWebDavClient
{
    private const string FilesRoot = "remote.php/dav/files/";

    /// <summary>
    /// The HttpClient is ignored here; the library's WebDavClient sends its requests through the
    /// HttpClient it is given.
    /// </summary>
    public WebDavClient(HttpClient httpClient) { }

    public Task<PropfindResponse> Propfind(string requestUri)
    {
        var (prefix, local) = Resolve(requestUri);
        if (!Directory.Exists(local)) return Task.FromResult(new PropfindResponse { StatusCode = 404 });
        string Href(string path) => "/" + prefix + string.Join("/", path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.EscapeDataString));
        var folder = requestUri[(requestUri.IndexOf(FilesRoot) + prefix.Length)..];
        var resources = new List<WebDavResource> { new() { Uri = Href(folder) + "/", IsCollection = true } };
        resources.AddRange(Directory.GetDirectories(local).Select(d => new WebDavResource { Uri = Href(folder + "/" + Path.GetFileName(d)) + "/", IsCollection = true }));
        resources.AddRange(Directory.GetFiles(local).Select(f => new WebDavResource { Uri = Href(folder + "/" + Path.GetFileName(f)) }));
        return Task.FromResult(new PropfindResponse { StatusCode = 207, Resources = resources });
    }

    public Task<WebDavStreamResponse> GetRawFile(string requestUri)
    {
        var (_, local) = Resolve(requestUri);
        return Task.FromResult(File.Exists(local)
            ? new WebDavStreamResponse { StatusCode = 200, Stream = File.OpenRead(local) }
            : new WebDavStreamResponse { StatusCode = 404 });
    }

    public void Dispose() { }

    // Splits "remote.php/dav/files/<user>/<path>" into "remote.php/dav/files/<user>/" and the
    // local file or folder that stands for <path>.
    private static (string Prefix, string Local) Resolve(string requestUri)
    {
        var start = requestUri.IndexOf(FilesRoot, StringComparison.Ordinal);
        // A URI without the files root throws ArgumentException in this stub, whereas the library
        // would send the request and report the server's status.
        if (start < 0) throw new ArgumentException("Not a files request: " + requestUri);
        var rest = requestUri[(start + FilesRoot.Length)..];
        var slash = rest.IndexOf('/');
        var user = slash < 0 ? rest : rest[..slash];
        var path = slash < 0 ? "" : System.Uri.UnescapeDataString(rest[(slash + 1)..]);
        var root = Environment.GetEnvironmentVariable("ELMEDOR_CLOUD_DIR") ?? "";
        return (FilesRoot + user + "/", Path.Combine(root, path.TrimStart('/')));
    }
}
