using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace RemoteCollaboration
{
    /// <summary>
    /// Checks at start that the services of the remote configuration answer: the collaboration server and the
    /// samples repository. Any HTTP answer counts as reached; a service that cannot be reached fails the check.
    /// </summary>
    public class ConnectivityChecks
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        /// <summary>
        /// Completes when every service was reached; otherwise throws a ConnectivityException naming each
        /// service not reached, one a line (OffLine when this machine has no network at all). Without a
        /// collaboration server there is nothing to check.
        /// </summary>
        public async Task CheckConnectivity()
        {
            var services = new List<KeyValuePair<string, Uri>>();
            using (var configuration = new RemoteConfiguration())
            {
                if (configuration.CollaborationServer == null)
                {
                    return;
                }
                services.Add(new KeyValuePair<string, Uri>("Collaboration server", configuration.CollaborationServer));
                services.Add(new KeyValuePair<string, Uri>("Samples repository", new Uri(new Uri(configuration.SamplesRepository), "index.txt")));
            }

            var failures = new List<string>();
            foreach (var service in services)
            {
                try
                {
                    using (await HttpClient.GetAsync(service.Value).ConfigureAwait(false))
                    {
                    }
                    Trace.WriteLine("ConnectivityChecks: reached " + service.Value);
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
                {
                    failures.Add(service.Key + " (" + service.Value + "): " + (e.InnerException ?? e).Message);
                }
            }

            if (failures.Count > 0)
            {
                throw new ConnectivityException(string.Join("\n", failures) + "\n", !NetworkInterface.GetIsNetworkAvailable());
            }
        }
    }
}
