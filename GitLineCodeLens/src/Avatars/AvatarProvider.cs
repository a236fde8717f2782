/*
 * Returns an avatar's bytes for an email, or null. A cached file named by the email's hash is read
 * first. Otherwise the custom source or GitHub is asked, each only after its host answers a ping.
 * Fetched bytes are saved under the cache folder when one is set, so later calls for that email
 * skip the network. Any exception in the lookup ends in null.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GitLineCodeLens.Extensions;
using CalreTia.Git.Core;

namespace GitLineCodeLens.Avatars
{
    /// <summary>
    /// Looks an avatar up in the cache folder first, then at the custom Gravatar-style source when
    /// one is set, otherwise on GitHub; what is found is cached as a file per email.
    /// </summary>
    internal class AvatarProvider : IAvatarProvider
    {
        /// <summary>
        /// This host is only pinged; the GitHub lookup itself goes through _githubProvider.
        /// </summary>
        private const string GitHubAvatarHost = "avatars.githubusercontent.com";

        /// <summary>
        /// One client for every request; GitHub's API refuses requests without a User-Agent.
        /// </summary>
        private static readonly HttpClient _client = CreateClient();

        private readonly IPingService _pingService = new PingService();
        /// <summary>
        /// Shares the static client, so its requests carry the same User-Agent.
        /// </summary>
        private readonly IAvatarProvider _githubProvider = new GithubAvatarProvider(_client);

        private static HttpClient CreateClient()
        {
            var client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd("GitLineCodeLens");
            return client;
        }

        public async Task<byte[]> GetAvatarDataAsync(string email, string sha, AvatarOptions options, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(email))
                return null;
            try
            {
                var hash = Utilities.GetMd5Hex(email.Trim().ToLowerInvariant());
                var cacheFile = string.IsNullOrWhiteSpace(options?.CachePath) ? null : Path.Combine(options.CachePath, hash);
                if (cacheFile != null && File.Exists(cacheFile))
                    return File.ReadAllBytes(cacheFile);

                byte[] data = null;
                if (!string.IsNullOrWhiteSpace(options.CustomAvatarSource))
                {
                    // The hash is appended as is, so the source must end where the hash belongs.
                    var url = options.CustomAvatarSource + hash;
                    if (await _pingService.PingAsync(new Uri(url).Host))
                    {
                        using var response = await _client.RetryGetAsync(url, cancellationToken);
                        if (response != null)
                            data = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                else if (await _pingService.PingAsync(GitHubAvatarHost))
                {
                    data = await _githubProvider.GetAvatarDataAsync(email, sha, options, cancellationToken);
                }

                // A cancelled call neither returns nor caches what arrived.
                if (data == null || cancellationToken.IsCancellationRequested)
                    return null;
                if (cacheFile != null)
                {
                    // Creates the folder on the first save; an existing folder is left as is.
                    Directory.CreateDirectory(options.CachePath);
                    File.WriteAllBytes(cacheFile, data);
                }
                return data;
            }
            catch
            {
                return null;
            }
        }
    }
}
