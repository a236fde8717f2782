/*
 * Fetches GitHub avatar image bytes for a commit author by trying three lookups in turn: reading a
 * user id or name out of a GitHub noreply email, asking the GitHub commits API for the commit's
 * author id, and searching GitHub users by email. GetAvatarDataAsync runs them in that order and
 * stops at the first non-null result, checking cancellation before each step. The two API lookups
 * pass ConfigMessage to add a bearer token, and both hand the id they find to GetDataAsync for the
 * image download. Each lookup swallows exceptions and returns null, so a failure falls through to
 * the next lookup.
 */
using GitLineCodeLens.Extensions;
using CalreTia.Git.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace GitLineCodeLens.Avatars
{
    internal class GithubAvatarProvider : IAvatarProvider
    {
        private readonly HttpClient _client;
        /// <summary>
        /// Captures owner and repository from a GitHub remote URL, HTTPS or SSH; the lazy repo group
        /// stops before a trailing ".git" or at the end, so "github.com/a/b.git" and
        /// "git@github.com:a/b.git" give "a" and "b".
        /// </summary>
        private static readonly Regex _githubRegex = new Regex(@"github\.com[/:]([^/]+)/([^/]+?)(?:\.git|$)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches the noreply local part: optional digits followed by "+", then 1 to 39 letters,
        /// digits or hyphens; "123+abc" gives id "123" and username "abc", while plain "abc" leaves
        /// the id group empty.
        /// </summary>
        private static readonly Regex _gitHubNoReplyAddressRegex = new Regex(@"^(?:(\d+)\+)?([a-zA-Z\d-]{1,39})$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public GithubAvatarProvider(HttpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Passed as the request callback only for api.github.com calls; the header is added only
        /// when a non-blank token is configured, and TryAddWithoutValidation skips header format
        /// checks.
        /// </summary>
        private void ConfigMessage(HttpRequestMessage msg)
        {
            var pat = Utilities.Options.PersonalAccessToken;
            if (!string.IsNullOrWhiteSpace(pat))
                msg.Headers.TryAddWithoutValidation("Authorization", $"Bearer {pat}");
        }

        private async Task<byte[]> GetGitHubNoReplyAsync(string email, AvatarOptions options, CancellationToken cancellationToken)
        {
            try
            {
                // Any other address returns null, so GetAvatarDataAsync moves on to the commit
                // lookup.
                if (!email.EndsWith("@users.noreply.github.com", StringComparison.OrdinalIgnoreCase))
                    return null;

                // Removing the domain leaves only the local part, which the anchored regex must
                // match in full.
                var match = _gitHubNoReplyAddressRegex.Match(email.Replace("@users.noreply.github.com", ""));
                if (match.Success)
                {
                    // When the optional id group did not take part in the match, Result("$1") is
                    // an empty string, which selects the username URL below.
                    string id = match.Result("$1");
                    string username = match.Result("$2");

                    string requestUri = string.IsNullOrWhiteSpace(id)
                        ? $"https://avatars.githubusercontent.com/{username}?v=4&size=64"
                        : $"https://avatars.githubusercontent.com/u/{id}?v=4&size=64";
                    using HttpResponseMessage resp = await _client.RetryGetAsync(requestUri, cancellationToken);
                    // A null response yields null, letting the caller try the next lookup.
                    if (resp != null)
                        return await resp.Content.ReadAsByteArrayAsync();
                }
                return null;
            }
            catch
            {
                // Any exception, including cancellation, is turned into null.
                return null;
            }
        }

        private async Task<byte[]> GetFromCommitAsync(string sha, AvatarOptions options, CancellationToken cancellationToken)
        {
            try
            {
                // Both the remote URL and the commit sha are needed to build the commits API URL.
                if (string.IsNullOrWhiteSpace(options?.RemoteUrl) || string.IsNullOrWhiteSpace(sha))
                    return null;

                // A remote that is not on github.com does not match, so the lookup ends with null.
                var match = _githubRegex.Match(options.RemoteUrl);
                if (match.Success)
                {
                    string owner = match.Result("$1");
                    string repo = match.Result("$2");

                    using HttpResponseMessage resp = await _client.RetryGetAsync($"https://api.github.com/repos/{owner}/{repo}/commits/{sha}", cancellationToken, ConfigMessage);
                    if (resp != null)
                    {
                        string content = await resp.Content.ReadAsStringAsync();
                        var root = JsonConvert.DeserializeObject<JObject>(content);

                        // If author is null or absent in the response, SelectToken returns null
                        // and nothing is downloaded.
                        var id = root.SelectToken("$.author.id");

                        // Only an integer id is accepted; any other token type ends the lookup.
                        if (id != null && id.Type == JTokenType.Integer)
                            return await GetDataAsync((int)id, options, cancellationToken);
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        private async Task<byte[]> GetSearchDataAsync(string email, AvatarOptions options, CancellationToken cancellationToken)
        {
            try
            {
                // The email is URL-encoded because it is sent as the q query value.
                using (HttpResponseMessage resp = await _client.RetryGetAsync($@"https://api.github.com/search/users?q={WebUtility.UrlEncode(email)}", cancellationToken, ConfigMessage))
                {
                    if (resp != null)
                    {
                        string content = await resp.Content.ReadAsStringAsync();
                        var root = JsonConvert.DeserializeObject<JObject>(content);

                        // Only a result with exactly one user is used; zero or several matches
                        // return null.
                        if (root.GetValue("items") is JArray items && items.Count == 1 && items.First is JObject obj)
                        {
                            // The (int) cast throws when the id is not numeric; the catch below
                            // turns that into null.
                            if (obj.TryGetValue("id", out JToken id) && id != null)
                                return await GetDataAsync((int)id, options, cancellationToken);
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        public async Task<byte[]> GetAvatarDataAsync(string email, string sha, AvatarOptions options, CancellationToken cancellationToken)
        {
            // Cancellation is checked before each lookup and returns null rather than throwing.
            if (cancellationToken.IsCancellationRequested)
                return null;

            var result = await GetGitHubNoReplyAsync(email, options, cancellationToken);
            if (result != null)
                return result;

            if (cancellationToken.IsCancellationRequested)
                return null;

            result = await GetFromCommitAsync(sha, options, cancellationToken);
            if (result != null)
                return result;

            if (cancellationToken.IsCancellationRequested)
                return null;

            return await GetSearchDataAsync(email, options, cancellationToken);
        }

        /// <summary>
        /// Shared by the commit and search lookups; downloads the 64-pixel avatar for a numeric
        /// GitHub user id.
        /// </summary>
        private async Task<byte[]> GetDataAsync(int id, AvatarOptions options, CancellationToken cancellationToken)
        {
            try
            {
                using HttpResponseMessage resp = await _client.RetryGetAsync($@"https://avatars.githubusercontent.com/u/{id}?v=4&size=64", cancellationToken);
                if (resp != null)
                {
                    return await resp.Content.ReadAsByteArrayAsync();
                }
            }
            catch
            {
                // Nothing to do here.
                return null;
            }
            return null;
        }
    }
}
