using System;

namespace Salamandra.DataAccess.Exceptions
{
    /// <summary>
    /// The Settings row the updater reads is missing.
    /// </summary>
    public class InvalidSettingException : DataAccessException
    {
        public InvalidSettingException(string message) : base(message)
        {
        }
    }
}
