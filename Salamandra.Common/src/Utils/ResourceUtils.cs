using System.Reflection;

namespace Salamandra.Common.Utils
{
    public static class ResourceUtils
    {
        /// <summary>
        /// Reads an embedded text resource. The name is relative to the assembly ("Folder.file.ext").
        /// </summary>
        public static string ReadResource(string name, Assembly assembly)
        {
            var resourceName = $"{assembly.GetName().Name}.{name}";
            using var stream = assembly.GetManifestResourceStream(resourceName)
                ?? throw new FileNotFoundException($"Resource '{resourceName}' not found.", resourceName);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
