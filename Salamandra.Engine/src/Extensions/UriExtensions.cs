using System;

namespace Salamandra.Engine.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// Resolves uri against baseUri. An absolute uri comes back unchanged.
        /// </summary>
        public static Uri MakeAbsoluteUri(this Uri baseUri, Uri uri)
        {
            return new Uri(baseUri, uri);
        }
    }
}
