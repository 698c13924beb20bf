using System;

namespace Salamandra.Engine.Exceptions;

/// <summary>
///     Thrown when the playlist entry has a wrong format.
/// </summary>
public class PlaylistInvalidEntryFormatException : Exception
{
    /// <summary>
    /// Without a message, Message falls back to the default text that Exception supplies.
    /// </summary>
    public PlaylistInvalidEntryFormatException()
    {
    }

    public PlaylistInvalidEntryFormatException(string message) : base(message)
    {
    }

    public PlaylistInvalidEntryFormatException(string message, Exception inner) : base(message, inner)
    {
    }
}
