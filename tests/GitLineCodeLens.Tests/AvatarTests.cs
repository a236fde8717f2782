/*
 * Tests two avatar lookups. The first class gives GithubAvatarProvider an HttpClient whose handler
 * answers from in-memory tables of JSON and image URLs and records every request URL and
 * Authorization header. Those tests check which URLs the provider asks for: a direct avatar URL
 * for noreply addresses, the commit API on a GitHub remote, and a user search by email. The second
 * class runs the extension's own provider against a per-test cache folder and a custom source.
 * That source is either served by an HttpListener on a loopback port or answered by nothing at
 * all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CalreTia.Git.Core;
using GitLineCodeLens.Avatars;
using Xunit;

namespace GitLineCodeLens.Tests;

/// <summary>
/// GitHub's answers come from a handler the test supplies.
/// </summary>
public class GithubAvatarProviderTests
{
    /// <summary>
    /// Fixed bytes that every served image carries, so a test can tell an image response from null
    /// by equality.
    /// </summary>
    private static readonly byte[] Avatar = { 1, 2, 3 };

    private sealed class GitHubHandler : HttpMessageHandler
    {
        /// <summary>
        /// Json maps a full URL to a body served with 200, Images lists URLs that get the Avatar
        /// bytes, and any other URL gets 404.
        /// </summary>
        public readonly Dictionary<string, string> Json = new Dictionary<string, string>();
        public readonly HashSet<string> Images = new HashSet<string>();
        public readonly List<(string Url, string Authorization)> Requests = new List<(string, string)>();

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var url = request.RequestUri!.ToString();
            // Requests keep their order; a request without the header records null, and several
            // header values are joined with commas into one comparable string.
            Requests.Add((url, request.Headers.TryGetValues("Authorization", out var values) ? string.Join(",", values) : null));
            var response = new HttpResponseMessage(HttpStatusCode.NotFound);
            if (Json.TryGetValue(url, out var json))
                response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) };
            else if (Images.Contains(url))
                response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Avatar) };
            return Task.FromResult(response);
        }
    }

    /// <summary>
    /// Each call builds a new provider and HttpClient over the same handler, so requests recorded
    /// on one handler add up across calls.
    /// </summary>
    private static Task<byte[]> GetAsync(GitHubHandler handler, string email, string sha = null, string remote = null) =>
        new GithubAvatarProvider(new HttpClient(handler)).GetAvatarDataAsync(email, sha, new AvatarOptions { RemoteUrl = remote }, CancellationToken.None);

    [Theory]
    [InlineData("12345+octo@users.noreply.github.com", "https://avatars.githubusercontent.com/u/12345?v=4&size=64")]
    [InlineData("octo@users.noreply.github.com", "https://avatars.githubusercontent.com/octo?v=4&size=64")]
    public async Task NoReplyAddress_FetchesTheAvatarDirectly(string email, string url)
    {
        // No JSON is served, and the single request shows the address alone yields the URL: a
        // numeric prefix before + becomes /u/12345, otherwise the name before @ is used.
        var handler = new GitHubHandler { Images = { url } };

        Assert.Equal(Avatar, await GetAsync(handler, email));
        Assert.Equal(url, Assert.Single(handler.Requests).Url);
    }

    [Fact]
    public async Task CommitOnAGitHubRemote_LeadsThroughTheAuthorId()
    {
        var handler = new GitHubHandler
        {
            Json = { ["https://api.github.com/repos/team/project/commits/abc123"] = "{\"author\":{\"id\":42}}" },
            Images = { "https://avatars.githubusercontent.com/u/42?v=4&size=64" },
        };

        // The remote's owner and repository, with the .git suffix dropped, form the commits API
        // URL; the author id 42 in its JSON then selects /u/42.
        Assert.Equal(Avatar, await GetAsync(handler, "dev@example.com", "abc123", "https://github.com/team/project.git"));
    }

    [Theory]
    [InlineData("[{\"id\":7}]", true)]
    [InlineData("[]", false)]
    [InlineData("[{\"id\":7},{\"id\":8}]", false)]
    public async Task UserSearch_GivesAnAvatarForExactlyOneMatch(string items, bool found)
    {
        // The @ in the search query goes out escaped as %40. Only an items array with exactly one
        // entry yields an avatar; an empty array or two matches give null even though /u/7 would
        // be served.
        var handler = new GitHubHandler
        {
            Json = { ["https://api.github.com/search/users?q=dev%40example.com"] = "{\"items\":" + items + "}" },
            Images = { "https://avatars.githubusercontent.com/u/7?v=4&size=64" },
        };

        Assert.Equal(found ? Avatar : null, await GetAsync(handler, "dev@example.com"));
    }

    [Fact]
    public async Task PersonalAccessToken_GoesOutAsBearerOnlyWhenSet()
    {
        var handler = new GitHubHandler();
        // The token lives in shared static options, so finally resets it to null whether or not
        // the asserts pass.
        try
        {
            Utilities.Options.PersonalAccessToken = "secret";
            await GetAsync(handler, "dev@example.com", "abc123", "https://github.com/team/project");
            Assert.All(handler.Requests, r => Assert.Equal("Bearer secret", r.Authorization));
            // Every URL answers 404 here, and both requests the provider makes in that case carry
            // the bearer header.
            Assert.Equal(2, handler.Requests.Count);

            handler.Requests.Clear();
            // An empty token counts as unset: no Authorization header goes out at all.
            Utilities.Options.PersonalAccessToken = "";
            await GetAsync(handler, "dev@example.com", "abc123", "https://github.com/team/project");
            Assert.All(handler.Requests, r => Assert.Null(r.Authorization));
        }
        finally
        {
            Utilities.Options.PersonalAccessToken = null;
        }
    }
}

/// <summary>
/// The provider the extension uses: cache folder first, then a custom source served here on
/// 127.0.0.1.
/// </summary>
public class AvatarProviderTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own cache folder; Dispose deletes it only if the test created
    /// it.
    /// </summary>
    private readonly string _cache = Path.Combine(Path.GetTempPath(), "gitlinecodelens-avatars-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_cache))
            Directory.Delete(_cache, true);
    }

    private static int FreePort()
    {
        // Port 0 asks the OS for a free port, and stopping the listener right away leaves that
        // port free for an HttpListener or with nothing listening.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private Task<byte[]> GetAsync(string email, string source) =>
        Utilities.CreateAvatarProvider().GetAvatarDataAsync(email, null,
            new AvatarOptions { CachePath = _cache, CustomAvatarSource = source }, CancellationToken.None);

    private static string Md5(string email) => Utilities.GetMd5Hex(email);

    [Fact]
    public async Task CachedFile_IsReturnedWithNoRequest()
    {
        Directory.CreateDirectory(_cache);
        // The cache file is named by the MD5 hex of the address; the lookup with spaces and
        // capitals still finds it, so the address is trimmed and lower-cased before hashing.
        File.WriteAllBytes(Path.Combine(_cache, Md5("alice@example.com")), new byte[] { 9, 9 });

        // Nothing listens on this port, so only the cache can answer.
        Assert.Equal(new byte[] { 9, 9 }, await GetAsync(" Alice@Example.com ", $"http://127.0.0.1:{FreePort()}/avatar/"));
    }

    [Fact]
    public async Task CustomSource_IsFetchedCachedAndReturned()
    {
        var prefix = $"http://127.0.0.1:{FreePort()}/avatar/";
        using var listener = new HttpListener { Prefixes = { prefix } };
        listener.Start();
        // Serves exactly one request and returns its path, so the test can check the URL the
        // provider built: the source prefix followed by the MD5 hex of the address.
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            context.Response.OutputStream.Write(Encoding.ASCII.GetBytes("png"));
            context.Response.Close();
            return path;
        });

        var data = await GetAsync("bob@example.com", prefix);

        Assert.Equal(Encoding.ASCII.GetBytes("png"), data);
        Assert.Equal("/avatar/" + Md5("bob@example.com"), await served);
        // The fetched bytes are also written to the cache under the same MD5 name.
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(_cache, Md5("bob@example.com"))));
    }

    [Fact]
    public async Task AnAddressThatDoesNotAnswer_GivesNull()
    {
        Assert.Null(await GetAsync("carol@example.com", $"http://127.0.0.1:{FreePort()}/avatar/"));
        // A failed fetch leaves no file in the cache.
        Assert.False(File.Exists(Path.Combine(_cache, Md5("carol@example.com"))));
    }
}
