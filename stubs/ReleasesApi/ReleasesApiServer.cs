// Stand-in for the GitHub releases API (api.github.com), which can't be reached here. It answers
// GET .../repos/{owner}/{repo}/releases/latest on 127.0.0.1 with the release its caller set for
// that repository, in the API's JSON shape, and 404 "Not Found" when none was set, as the real API
// does for a repository without releases. Octokit, given this address, asks under /api/v3/.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace ReleasesApi;

public sealed class ReleaseData
{
    public string TagName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public List<string> AssetUrls { get; set; } = new();
}

public sealed class ReleasesApiServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly ConcurrentDictionary<string, ReleaseData> _releases = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The address to give the client, e.g. http://127.0.0.1:5123/.</summary>
    public string BaseAddress { get; }

    public ReleasesApiServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        BaseAddress = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseAddress);
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    /// <summary>Sets (or with null removes) the latest release of owner/repo.</summary>
    public void SetLatestRelease(string owner, string repo, ReleaseData? release)
    {
        var key = $"/repos/{owner}/{repo}/releases/latest";
        if (release == null)
            _releases.TryRemove(key, out _);
        else
            _releases[key] = release;
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }

            try
            {
                Answer(context);
            }
            catch (Exception)
            {
                context.Response.Abort();
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var path = context.Request.Url?.AbsolutePath ?? string.Empty;
        var release = _releases.FirstOrDefault(x => path.EndsWith(x.Key, StringComparison.OrdinalIgnoreCase)).Value;

        object body;
        if (context.Request.HttpMethod == "GET" && release != null)
        {
            context.Response.StatusCode = 200;
            body = new Dictionary<string, object>
            {
                ["id"] = 1,
                ["tag_name"] = release.TagName,
                ["name"] = release.Name,
                ["body"] = release.Body,
                ["draft"] = false,
                ["prerelease"] = false,
                ["assets"] = release.AssetUrls.Select((url, i) => new Dictionary<string, object>
                {
                    ["id"] = i + 1,
                    ["name"] = Path.GetFileName(new Uri(url).AbsolutePath),
                    ["browser_download_url"] = url
                }).ToList()
            };
        }
        else
        {
            context.Response.StatusCode = 404;
            body = new Dictionary<string, object> { ["message"] = "Not Found" };
        }

        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public void Dispose()
    {
        _listener.Stop();
        _listener.Close();
    }
}
