using System.Text;

namespace Salamandra.Tests.Engine;

/// <summary>Temp folders and files for the engine tests.</summary>
internal static class EngineTestFiles
{
    public static string NewTempFolder() => Services.ServicesTestFiles.NewTempFolder();

    /// <summary>Writes the lines joined by Environment.NewLine (as the loaders save) in ISO-8859-1.</summary>
    public static string WriteLines(string folder, string name, params string[] lines)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, string.Join(Environment.NewLine, lines), Encoding.Latin1);
        return path;
    }

    /// <summary>Empty clip files: announcements only check that a supported file exists.</summary>
    public static void Touch(string folder, params string[] names)
    {
        foreach (var name in names)
            File.WriteAllBytes(Path.Combine(folder, name), Array.Empty<byte>());
    }
}
