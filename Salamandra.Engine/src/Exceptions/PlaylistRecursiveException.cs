/*
 * Exception type derived from PlaylistManagerException that adds a Filename property; it starts
 * empty and must be set after construction, because none of the three standard constructors takes
 * it.
 */
using System;

namespace Salamandra.Engine.Exceptions
{
    public class PlaylistRecursiveException : PlaylistManagerException
    {
        public string Filename { get; set; } = string.Empty;

        #region Constructor

        public PlaylistRecursiveException() { }

        public PlaylistRecursiveException(string message) : base(message) { }

        public PlaylistRecursiveException(string message, Exception inner) : base(message, inner) { }

        #endregion
    }
}
