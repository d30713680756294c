// Stand-in for the outside library Fenvevo.Core (log protection), which no package registry serves.
using System.Text.RegularExpressions;

namespace Fenvevo.Core.Security.Protection
{
    public static class LogProtector
    {
        private static readonly Regex IPv4 = new Regex(@"\b\d{1,3}(\.\d{1,3}){3}\b");

        /// <summary>The text with every IPv4 address masked, for logging.</summary>
        public static string Protect(string text)
        {
            return text == null ? null : IPv4.Replace(text, "***.***.***.***");
        }
    }
}
