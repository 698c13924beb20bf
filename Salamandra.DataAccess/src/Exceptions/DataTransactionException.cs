using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// A transaction could not be begun, committed or rolled back, or there is none.
    /// </summary>
    public class DataTransactionException : DataAccessException
    {
        public DataTransactionException(string message) : base(message)
        {
        }

        public DataTransactionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
