using System.Net;

namespace Authentication
{
    /// <summary>
    /// Web access through the system's proxy, which may ask for the Windows user's credentials.
    /// </summary>
    public static class ProxySupport
    {
        /// <summary>
        /// A WebClient that goes through the system proxy and answers the proxy's challenge with the current user's
        /// credentials.
        /// </summary>
        public static WebClient CreateWebClientWithProxySupport()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return new WebClient { Proxy = proxy, UseDefaultCredentials = true };
        }
    }
}
