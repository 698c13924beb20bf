using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// The connection could not be opened, or the database was flagged invalid.
    /// </summary>
    public class DataConnectionException : DataAccessException
    {
        public DataConnectionException(string message) : base(message)
        {
        }

        public DataConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
