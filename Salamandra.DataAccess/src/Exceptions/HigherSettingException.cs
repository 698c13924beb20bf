using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// The database schema version is newer than this binary knows.
    /// </summary>
    public class HigherSettingException : DataAccessException
    {
        public HigherSettingException(string message) : base(message)
        {
        }
    }
}
