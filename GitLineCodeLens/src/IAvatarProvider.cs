/*
 * Declares fetching avatar bytes by email and commit sha, and checking whether a host answers
 * ping, with an optional force flag.
 */
using CalreTia.Git.Core;
using System.Threading;
using System.Threading.Tasks;

namespace GitLineCodeLens
{
    internal interface IAvatarProvider
    {
        Task<byte[]> GetAvatarDataAsync(string email, string sha, AvatarOptions options, CancellationToken cancellationToken);
    }

    internal interface IPingService
    {
        Task<bool> PingAsync(string host, bool force = false);
    }
}
