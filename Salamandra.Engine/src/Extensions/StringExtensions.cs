using System.Text.RegularExpressions;

namespace Salamandra.Engine.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Appends the directory separator when the path doesn't end with one: "C:\music" gives
        /// "C:\music\". An empty string stays empty.
        /// </summary>
        public static string EnsureHasDirectorySeparatorChar(this string value)
        {
            if (string.IsNullOrEmpty(value) || value.EndsWith(Path.DirectorySeparatorChar))
                return value;

            return value + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Removes one leading occurrence of prefix (ordinal): "commandtrack.start" without
        /// "commandtrack" gives ".start".
        /// </summary>
        public static string TrimStart(this string value, string prefix)
        {
            return !string.IsNullOrEmpty(prefix) && value.StartsWith(prefix, StringComparison.Ordinal)
                ? value.Substring(prefix.Length)
                : value;
        }

        /// <summary>
        /// Removes one trailing occurrence of suffix (ordinal): "Stream.stream" without ".stream"
        /// gives "Stream".
        /// </summary>
        public static string TrimEnd(this string value, string suffix)
        {
            return !string.IsNullOrEmpty(suffix) && value.EndsWith(suffix, StringComparison.Ordinal)
                ? value.Substring(0, value.Length - suffix.Length)
                : value;
        }

        /// <summary>
        /// Fills "{0}", "{1}"... with the arguments and leaves every other brace as it is, so
        /// text with its own braces (such as release notes) can be a format.
        /// </summary>
        public static string PlaceholderFormat(this string format, params object[] args)
        {
            return Regex.Replace(format, @"\{(\d+)\}", m =>
            {
                var index = int.Parse(m.Groups[1].Value);
                return index < args.Length ? args[index]?.ToString() ?? string.Empty : m.Value;
            });
        }
    }
}
