using System;

namespace Salamandra.Engine.Exceptions;

/// <summary>
///     Thrown when there is a problem in the playlist manager or some worked under it.
/// </summary>
public class PlaylistManagerException : Exception
{
    /// <summary>
    /// PlaylistRandomTrackException derives from this type, so catching it also catches
    /// random-choice failures.
    /// </summary>
    public PlaylistManagerException()
    {
    }

    public PlaylistManagerException(string message) : base(message)
    {
    }

    public PlaylistManagerException(string message, Exception inner) : base(message, inner)
    {
    }
}
