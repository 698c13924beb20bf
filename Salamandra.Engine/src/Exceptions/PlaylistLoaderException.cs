using System;

namespace Salamandra.Engine.Exceptions;

/// <summary>
///     Thrown when there is a problem in the playlist loader.
/// </summary>
public class PlaylistLoaderException : Exception
{
    public PlaylistLoaderException()
    {
    }

    public PlaylistLoaderException(string message) : base(message)
    {
    }

    /// <summary>
    /// Pass the caught error here so the original failure stays reachable through InnerException.
    /// </summary>
    public PlaylistLoaderException(string message, Exception inner) : base(message, inner)
    {
    }
}
