/*
 * Picks the configured audio file type for a file path or stream address. The entries in
 * FileTypeSettings.FileTypes are tried in order, and the first one whose folder and/or identifier
 * test passes is returned; if none passes, the result is null. Folder patterns can hold
 * announcement-folder placeholders, which are filled in from the three path properties. Those
 * properties start empty, so they must be set before detection for such patterns to resolve. The
 * identifier is searched for in the file name, in the stream address, or in a tag read from the
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Services
{
    public class FileTypeManager
    {
        public FileTypeSettings FileTypeSettings { get; set; }

        public string TimeAnnouncementFolderPath { get; set; }

        public string TemperatureAnnouncementFolderPath { get; set; }

        public string HumidityAnnouncementFolderPath { get; set; }

        public FileTypeManager(FileTypeSettings fileTypeSettings)
        {
            FileTypeSettings = fileTypeSettings;

            TimeAnnouncementFolderPath = string.Empty;
            TemperatureAnnouncementFolderPath = string.Empty;
            HumidityAnnouncementFolderPath = string.Empty;
        }

        /// <summary>
        /// IdentifierOrFolder accepts a type when either test passes, and IdentifierAndFolder only
        /// when both pass. Any other search type throws. The folder test runs first, so with Or,
        /// tags are not read when a folder already matched. Because the loop stops at the first
        /// hit, the order of the types in the settings decides between overlapping entries.
        /// </summary>
        public AudioFileType DetectFileType(string filename, bool webStream = false, SongTagsInfo songTagsInfo = null)
        {
            foreach (AudioFileType fileType in FileTypeSettings.FileTypes)
            {
                switch (fileType.IdentifierSearchType)
                {
                    case IdentifierSearchType.IdentifierOrFolder:
                        if (BelongToAnyFolder(filename, fileType.Folders.ToList()) ||
                            BelongToIdentifier(filename, fileType, webStream, songTagsInfo))
                        {
                            return fileType;
                        }
                        break;
                    case IdentifierSearchType.IdentifierAndFolder:
                        if (BelongToAnyFolder(filename, fileType.Folders.ToList()) &&
                            BelongToIdentifier(filename, fileType, webStream, songTagsInfo))
                        {
                            return fileType;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }

            return null;
        }

        /// <summary>
        /// Both lookups use an exact, case-sensitive comparison with a fixed identifier, and return
        /// null when no type carries it.
        /// </summary>
        public AudioFileType GetCommandTrackFileType()
        {
            return FileTypeSettings.FileTypes.FirstOrDefault(x => x.Identifier == ".command");
        }

        public AudioFileType GetLineInFileType()
        {
            return FileTypeSettings.FileTypes.FirstOrDefault(x=>x.Identifier == ".linein");
        }
        
        private bool BelongToAnyFolder(string filename, List<string> folders)
        {
            foreach (string folderPattern in folders)
            {
                var folder = ReplaceTokens(folderPattern);

                // Blank patterns are skipped. Otherwise this is a case-insensitive prefix test on
                // the path, up to a separator: only the folder itself and its subfolders match.
                if (!string.IsNullOrWhiteSpace(folder) && filename.StartsWith(folder.EnsureHasDirectorySeparatorChar(), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A placeholder is replaced only when its path is set. With an empty path, the placeholder
        /// stays in the pattern as plain text.
        /// </summary>
        private string ReplaceTokens(string folder)
        {
            if (!string.IsNullOrWhiteSpace(TimeAnnouncementFolderPath))
            {
                folder = folder.Replace("{TIME_ANNOUNCEMENT_FOLDER}", TimeAnnouncementFolderPath);
            }

            if (!string.IsNullOrWhiteSpace(TemperatureAnnouncementFolderPath))
            {
                folder = folder.Replace("{TEMPERATURE_ANNOUNCEMENT_FOLDER}", TemperatureAnnouncementFolderPath);
            }

            if (!string.IsNullOrWhiteSpace(HumidityAnnouncementFolderPath))
            {
                folder = folder.Replace("{HUMIDITY_ANNOUNCEMENT_FOLDER}", HumidityAnnouncementFolderPath);
            }

            return folder;
        }

        private bool BelongToIdentifier(string filename, AudioFileType fileType, bool webStream,
            SongTagsInfo songTagsInfo)
        {
            // A type with a blank identifier never matches by identifier, so an
            // IdentifierAndFolder type without one can never be returned.
            if (string.IsNullOrWhiteSpace(fileType.Identifier))
            {
                return false;
            }

            string id = GetIdentifiableString(filename, fileType.IdentifierType, webStream, songTagsInfo);

            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            // This is a case-insensitive substring test: identifier "jingle" matches the file name
            // "Morning_JINGLE_01".
            if (id.Contains(fileType.Identifier, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        private string GetIdentifiableString(string filename, IdentifierType identifierType, bool webStream,
            SongTagsInfo songTagsInfo)
        {
            // For streams, the whole given string is searched whatever the identifier type, and no
            // tags are read.
            if (webStream)
            {
                return filename;
            }

            // The directory and the extension are dropped, so neither can supply a file-name
            // match.
            return identifierType == IdentifierType.FileName
                ? Path.GetFileNameWithoutExtension(filename)
                : GetIdentifiableTag(filename, identifierType, songTagsInfo);
        }

        private string GetIdentifiableTag(string filename, IdentifierType identifierType, SongTagsInfo songTagsInfo)
        {
            // The tags read here are not handed back to DetectFileType. Each file type that tests
            // a tag therefore reads the file again, unless the caller passed tags in.
            if (songTagsInfo == null)
            {
                songTagsInfo = SongTagsReader.ReadTags(filename, false);
            }

            // Identifier types other than these three throw here.
            return identifierType switch
            {
                IdentifierType.Artist => songTagsInfo.Artist,
                IdentifierType.Title => songTagsInfo.Title,
                IdentifierType.Comment => songTagsInfo.Comment,
                _ => throw new NotImplementedException()
            };
        }
    }
}
