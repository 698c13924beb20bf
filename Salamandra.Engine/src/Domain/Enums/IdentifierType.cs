namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// The part of a file an AudioFileType identifier is matched against. Filename and FileName are
/// one value under the two names the code uses.
/// </summary>
public enum IdentifierType
{
    Filename,
    FileName = Filename,
    Artist,
    Title,
    Comment
}
