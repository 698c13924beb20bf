using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// Base of every exception the data layer throws, so callers can catch them all at once.
    /// </summary>
    public class DataAccessException : Exception
    {
        public DataAccessException(string message) : base(message)
        {
        }

        public DataAccessException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
