using Salamandra.Common.Utils;
using Salamandra.Engine.Domain;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Salamandra.Engine.Services.Loaders.Playlists
{
    /// <summary>
    /// Base for line-based playlist formats. Load detects the file's encoding and gives a reader to
    /// LoadData. Save writes the lines from WriteData, keeping the existing file's encoding where
    /// it can.
    /// </summary>
    public abstract class TextPlaylistLoader : IPlaylistLoader
    {
        #region Auto-Properties

        public Encoding LoaderEncoding { get; protected set; }

        /// <summary>
        /// Set before LoadData or WriteData runs, so subclasses can compare entries against the
        /// file being read or written.
        /// </summary>
        public string CurrentFilename { get; set; }

        #endregion

        #region Constructor

        public TextPlaylistLoader()
        {
            // set default values
            LoaderEncoding = Encoding.Default;
            CurrentFilename = string.Empty;
        }

        #endregion

        #region Abstract methods

        public abstract void LoadData(List<PlaylistEntryInfo> entries, StreamReader reader);

        public abstract List<string> WriteData(List<PlaylistEntryInfo> entries);

        #endregion

        #region Public methods

        public List<PlaylistEntryInfo> Load(string filename)
        {
            // init variables
            CurrentFilename = filename;
            var entries = new List<PlaylistEntryInfo>();
            var encoding = Encoding.Default;

            // retrieve file encoding
            using (var fs = File.OpenRead(filename))
            {
                // Detection uses its own stream, which is closed before the reader opens the file.
                encoding = FileSystemUtils.DetectFileEncoding(fs);
            }

            using (var reader = new StreamReader(filename, encoding))
            {
                LoadData(entries, reader);
            }

            return entries;
        }

        public void Save(string filename, List<PlaylistEntryInfo> entries)
        {
            // prepare data to be saved
            // and keep track of chars array to detect encoding
            CurrentFilename = filename;
            var fileExists = File.Exists(filename);
            var saveEncoding = LoaderEncoding;
            // WriteData runs before the file is opened for writing, so its validation exceptions
            // leave an existing file untouched.
            var saveData = WriteData(entries);

            // try to retrieve original file encoding, if available,
            // to prevent new saved file from losing encoding settings
            if (fileExists)
            {
                using (var fs = File.OpenRead(filename))
                {
                    saveEncoding = DetectSaveEncoding(fs, fileExists, saveData);
                }
            }

            using (var writer = new StreamWriter(filename, false, saveEncoding))
            {
                // Lines are joined with the platform newline. No newline follows the last line.
                writer.Write(string.Join(System.Environment.NewLine, saveData));
            }
        }

        #endregion

        #region Private methods

        private Encoding DetectSaveEncoding(Stream stream, bool fileExists, List<string> lines)
        {
            // assign default
            var result = LoaderEncoding;

            // detect what encoding the playlist file has
            if (fileExists)
            {
                try
                {
                    result = FileSystemUtils.DetectFileEncoding(stream);
                }
                catch (Exception)
                {
                    result = LoaderEncoding;
                }
            }

            // return early if we already have the best encoding
            if (result == Encoding.Default)
                return result;

            // if we're here, maybe we found a custom encoding.
            // try to verify if custom encoding is able to support this chars.
            // if not, do not change save encoding and return with Encoding.Default,
            // otherwise would cause the file to lose data (save) & generate a unnecessary BOM (Unicode compatible encodings)
            foreach (var line in lines)
            {
                // verify if the characters are the same, otherwise just break the loop and use default encoding
                var convertedStr = result.GetString(Encoding.Convert(Encoding.Default, result, Encoding.Default.GetBytes(line)));

                if (!line.Equals(convertedStr, StringComparison.OrdinalIgnoreCase))
                {
                    result = Encoding.Default;
                    break;
                }
            }

            return result;
        }

        #endregion
    }
}
