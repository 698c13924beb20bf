using System;

namespace Salamandra.Engine.Exceptions;

/// <summary>
///     Thrown when there is a problem in the playlist manager or some worked under it
///     during of the random track choosing algorithm.
/// </summary>
public class PlaylistRandomTrackException : PlaylistManagerException
{
    /// <summary>
    /// A catch for this type must come before one for PlaylistManagerException, which otherwise
    /// handles it.
    /// </summary>
    public PlaylistRandomTrackException()
    {
    }

    public PlaylistRandomTrackException(string message) : base(message)
    {
    }

    public PlaylistRandomTrackException(string message, Exception inner) : base(message, inner)
    {
    }
}
