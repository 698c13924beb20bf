using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// A query or command failed; wraps the ADO.NET or Dapper error.
    /// </summary>
    public class DataQueryException : DataAccessException
    {
        public DataQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
