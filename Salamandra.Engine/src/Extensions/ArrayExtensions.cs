/*
 * Builds file-dialog filter strings from extensions written with their leading dot, such as
 * ".lst". The open filter puts one combined entry for all extensions first and then appends the
 * save filter, which has one entry per extension.
 */
using System.Collections.Generic;
using System.Linq;

namespace Salamandra.Engine.Extensions
{
    public static class ArrayExtensions
    {
        public static string GetOpenFilterFromArray(this string[] input, string description, string individualDescription = "")
        {
            // dialog box filter
            // example: Playlist (*.lst, *.rot, *.seq)|*.lst;*.rot;*.seq|LST (*.lst)|*.lst|ROT (*.rot)|*.rot|SEQ (*.seq)|*.seq
            var extensionsString = new string[input.Length];
            for (int i = 0; i < extensionsString.Length; i++)
            {
                // The extension is used as given, so ".lst" becomes "*.lst"; an extension without
                // a dot would give "*lst".
                extensionsString[i] = $"*{input[i]}";
            }

            var validExtensions = $"{description} ({string.Join(", ", extensionsString)})|{string.Join(";", extensionsString)}";
            // Per-extension entries use individualDescription when it has text, otherwise the
            // shared description.
            var individualFilter = input.GetSaveFilterFromArray(string.IsNullOrWhiteSpace(individualDescription) ? description : individualDescription);

            return $"{validExtensions}|{individualFilter}";
        }

        /// <summary>
        /// The list overload always reuses the shared description for the per-extension entries.
        /// </summary>
        public static string GetOpenFilterFromArray(this List<string> input, string description)
            => GetOpenFilterFromArray(input.ToArray(), description, string.Empty);

        public static string GetSaveFilterFromArray(this string[] input, string description)
        {
            var extensionsString = new string[input.Length];
            for (int i = 0; i < extensionsString.Length; i++)
            {
                // Each entry joins a label and a pattern; for description "Playlist" and ".rot"
                // this yields "Playlist rot (*.rot)|*.rot".
                extensionsString[i] = $"{description} {input[i].TrimStart('.')} (*{input[i]})|*{input[i]}";
            }

            return string.Join("|", extensionsString);
        }
    }
}
