/*
 * Reports whether a host answers ICMP ping, keeping the last status per host in a concurrent
 * cache. A cached status is returned unless force is set; otherwise up to three pings are sent and
 * the final status replaces the cached one. Any change in network availability clears the whole
 * cache.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GitLineCodeLens.Avatars
{
    internal class PingService : IPingService, IDisposable
    {
        private readonly ConcurrentDictionary<string, IPStatus> _cache = new ConcurrentDictionary<string, IPStatus>();

        public PingService()
        {
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            _cache.Clear();
        }

        private async Task<IPStatus> InnerPingAsync(string host)
        {
            try
            {
                using var ping = new Ping();
                // Each attempt waits at most 500 ms.
                var resp = await ping.SendPingAsync(host, 500);
                return resp.Status;
            }
            catch (Exception)
            {
                // Exceptions become Unknown, which counts as unreachable.
                return IPStatus.Unknown;
            }
        }

        public async Task<bool> PingAsync(string host, bool force = false)
        {
            // With force set, the cached status is ignored and the host is pinged again.
            if (_cache.TryGetValue(host, out var status) && !force)
                return status == IPStatus.Success;

            // Stops at the first success; three failures take about 1.5 s in timeouts alone.
            for (int count = 0; count < 3; count++)
            {
                status = await InnerPingAsync(host);
                if (status == IPStatus.Success)
                    break;
            }

            // Removing before adding replaces any stale status for this host.
            _ = _cache.TryRemove(host, out _);
            _ = _cache.TryAdd(host, status);

            return status == IPStatus.Success;
        }

        public void Dispose()
        {
            // NetworkChange is static, so the handler must be detached or the event keeps this
            // instance alive.
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            _cache.Clear();
        }
    }
}
