/*
 * Builds a now-playing text and writes it to an output file. ExportNowPlaying picks a template
 * (the built-in one, an inline string or the contents of a template file), replaces every token
 * from each registered tokenizable in registration order, then overwrites OutputFile with the
 * result in the chosen encoding. CleanUp empties that file instead. Both do nothing while
 * OutputFile is blank, and read or write errors are logged rather than thrown.
 */
using Salamandra.Common.Utils;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Salamandra.Engine.Services
{
    public class NowPlayingService
    {
        /// <summary>
        /// Fallback template whenever no custom template applies or a template file can't be read;
        /// its placeholder is replaced only if some tokenizable supplies that exact key.
        /// </summary>
        public const string DefaultTemplate = "%friendlyname%";

        public string OutputFile { get; set; }
        public TextFileEncoding OutputFileEncoding { get; set; }
        /// <summary>
        /// Sources of token-to-value pairs, applied in the order they were added; nothing here
        /// removes them.
        /// </summary>
        private List<ITokenizable> _tokenizables;

        private LogManager _logger;

        public NowPlayingService(LogManager logger)
        {
            _logger = logger;
            _tokenizables = new List<ITokenizable>();
            OutputFile = string.Empty;
            OutputFileEncoding = TextFileEncoding.SystemDefault;
        }

        public void AddTokenizable(ITokenizable tokenizable)
        {
            _tokenizables.Add(tokenizable);
        }

        /// <summary>
        /// Returns DefaultTemplate on a blank path or any read failure, so the export always has
        /// some template text.
        /// </summary>
        private string ImportTemplateFile(string templatePath = "")
        {
            var text = DefaultTemplate;
            if (string.IsNullOrWhiteSpace(templatePath))
            {
                _logger?.Warning("Custom template path is empty.", "NowPlaying");
                return text;
            }

            try
            {
                // The file is opened once just to detect its encoding and closed before being
                // reopened for reading with that encoding.
                var encoding = Encoding.Default;
                using (var file = File.OpenRead(templatePath))
                {
                    encoding = FileSystemUtils.DetectFileEncoding(file);
                }

                using (var streamReader = new StreamReader(templatePath, encoding))
                {
                    text = streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                text = DefaultTemplate;
                // The existence check only selects the log message: a missing file is logged
                // without the exception, any other failure includes it.
                if (!File.Exists(templatePath))
                {
                    _logger?.Error($"Template file doesn't exist. '{Path.GetFileName(templatePath)}'. Resetting to default.", "NowPlaying");
                }
                else
                {
                    _logger?.Error($"Couldn't load template file '{Path.GetFileName(templatePath)}'. Resetting to default.", "NowPlaying", ex);
                }
            }

            return text;
        }

        private void WriteToFile(string text)
        {
            try
            {
                // Append is false, so each write truncates the file and replaces the previous
                // contents.
                using (var streamWriter = new StreamWriter(OutputFile, false, OutputFileEncoding.GetEncodingValue()))
                {
                    streamWriter.Write(text);
                }
            }
            catch (Exception ex)
            {
                _logger?.Error($"Couldn't write text to file '{Path.GetFileName(OutputFile)}'.", "NowPlaying", ex);
            }
        }

        public void ExportNowPlaying(NowPlayingTemplateType templateType, string customTemplate = "")
        {
            if (string.IsNullOrWhiteSpace(OutputFile))
            {
                return;
            }

            // get template text
            var text = string.Empty;
            // Values outside the three handled cases throw here, which only happens once
            // OutputFile is set because of the early return above.
            switch (templateType)
            {
                case NowPlayingTemplateType.Default:
                    text = DefaultTemplate;
                    break;
                case NowPlayingTemplateType.Inline:
                    text = customTemplate;
                    break;
                case NowPlayingTemplateType.TextFile:
                    text = ImportTemplateFile(customTemplate);
                    break;
                default:
                    throw new NotImplementedException($"{templateType} is not implemented for NowPlayingService.");
            }

            // get tokens
            foreach (var tokenizable in _tokenizables)
            {
                // Each Replace is ordinal and case-sensitive and works on the result of earlier
                // replacements, so if a token's value contains a later token's key, that text is
                // replaced too.
                foreach (var token in tokenizable.GetTokens())
                {
                    text = text.Replace(token.Key, token.Value);
                }
            }

            // write to file
            WriteToFile(text);
        }

        /// <summary>
        /// Writing an empty string leaves an empty output file rather than deleting it.
        /// </summary>
        public void CleanUp()
        {
            if (string.IsNullOrWhiteSpace(OutputFile))
            {
                return;
            }

            // write to file
            WriteToFile(string.Empty);
        }
    }
}
