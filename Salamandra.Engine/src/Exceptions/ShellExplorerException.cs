using System;

namespace Salamandra.Engine.Exceptions;

/// <summary>
///     Thrown when there is a problem in the ShellExplorer main functions.
/// </summary>
public class ShellExplorerException : Exception
{
    public ShellExplorerException()
    {
    }

    public ShellExplorerException(string message) : base(message)
    {
    }

    /// <summary>
    /// Passing the caught error as inner keeps its type and stack trace available.
    /// </summary>
    public ShellExplorerException(string message, Exception inner) : base(message, inner)
    {
    }
}
