// Stand-in for the outside library Fenvevo.Core (proxy helpers), which no package registry serves.
using System.Net;

namespace Fenvevo.Core.Proxy
{
    public static class WebResponseExtensions
    {
        /// <summary>The HTTP status of response, or null when there is no HTTP response.</summary>
        public static HttpStatusCode? GetHttpStatusCode(this WebResponse response)
        {
            return (response as HttpWebResponse)?.StatusCode;
        }
    }
}
