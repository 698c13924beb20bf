using System;
using System.IO;
using System.Linq;

namespace Salamandra.Engine.Utils
{
    public static class FilesUtils
    {
        /// <summary>
        /// Returns the first file of the directory, by name, that matches the search pattern
        /// (case-insensitive) and ends with one of the extensions, or an empty string when there
        /// is none or the directory doesn't exist.
        /// </summary>
        public static string GetSupportedFiles(string directory, string searchPattern, string[] extensions)
        {
            if (string.IsNullOrWhiteSpace(directory) || !Directory.Exists(directory))
            {
                return string.Empty;
            }

            var options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };

            return Directory.EnumerateFiles(directory, searchPattern, options)
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault(f => extensions.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase))) ?? string.Empty;
        }
    }
}
