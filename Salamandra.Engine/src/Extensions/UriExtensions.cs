using System;

namespace Salamandra.Engine.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Resolves uri against u. An absolute uri comes back unchanged.
        /// </summary>
        public static Uri MakeAbsoluteUri(this Uri u, Uri uri)
        {
            return new Uri(u, uri);
        }
    }
}
