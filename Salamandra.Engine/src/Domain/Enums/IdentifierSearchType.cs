namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// How an AudioFileType combines its identifier and its folders when matching a file.
/// </summary>
public enum IdentifierSearchType
{
    IdentifierOrFolder,
    IdentifierAndFolder
}
