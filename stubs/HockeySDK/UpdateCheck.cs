// Stand-in for HockeySDK's update check (Microsoft.HockeyApp): the client asks the HockeyApp service for the newest
// published version of the app. The service no longer exists and nothing is sent, so no version is ever announced.
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public partial class HockeyClient
    {
        /// <summary>
        /// The newest version published for AppIdentifier, or null when none is known.
        /// </summary>
        public Task<AppVersion> GetLatestVersionAsync()
        {
            return Task.FromResult<AppVersion>(null);
        }
    }

    /// <summary>
    /// A published version of an app: its version string, title, release notes and installer address.
    /// </summary>
    public class AppVersion
    {
        public string Version { get; set; }
        public string Title { get; set; }
        public string Notes { get; set; }
        public string DownloadUrl { get; set; }
    }
}
