using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// Creating or migrating the media library database failed.
    /// </summary>
    public class MediaLibraryException : DataAccessException
    {
        public MediaLibraryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
