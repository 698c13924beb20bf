/*
 * Builds the playlist for a spoken temperature reading. RefreshFile empties Filenames. When
 * AudiosDirectory is set and exists and Temperature has a value, it looks for the reading's file
 * and, only if that file exists, adds an entry for it, preceded by a TEMPERATURE_JINGLE file when
 * one is found. ResetSequence runs at the end unless the directory is blank or the temperature is
 * null.
 */
using Salamandra.Common.Services;
using Salamandra.Audio.Services;
using System.Collections.Generic;
using System.IO;

using Salamandra.Engine.Utils;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Domain.Tracks.Announcements
{
    public class TemperatureAnnouncementTrack : AnnouncementTrack
    {
        private int? _temperature;
        public int? Temperature
        {
            get { return _temperature; }
            set
            {
                if (Equals(_temperature, value)) return;

                _temperature = value;
                OnPropertyChanged(PropertyChangedArgsCache.Temperature);
            }
        }

        public TemperatureAnnouncementTrack()
        {
            Filename = "specialtrack.temperature";
            FriendlyName = Strings.TracksTexts.Track_TemperatureAnnouncement;
        }

        public override void RefreshFile()
        {
            Filenames.Clear();

            if (string.IsNullOrWhiteSpace(AudiosDirectory))
                return;

            // Storing the path through the setter notifies only when the normalised path differs.
            AudiosDirectory = AudiosDirectory.EnsureHasDirectorySeparatorChar();

            if (Temperature == null)
                return;

            if (Directory.Exists(AudiosDirectory))
            {
                // Zero and above use the TMP prefix and values below zero use TMPN, so 23 gives
                // the pattern TMP023.*.
                string TempType = (Temperature >= 0) ? "TMP" : "TMPN";
                string TemperatureFile = FilesUtils.GetSupportedFiles(AudiosDirectory, TempType + Temperature.Value.ToString("D3") + ".*", SoundEngine.SupportedAudioFormats.ToArray());

                if (File.Exists(TemperatureFile))
                {
                    var targetFiles = new List<string>() { TemperatureFile };

                    string JingleFile = FilesUtils.GetSupportedFiles(AudiosDirectory, "TEMPERATURE_JINGLE.*", SoundEngine.SupportedAudioFormats.ToArray());

                    // Index 0 puts the jingle ahead of the reading.
                    if (File.Exists(JingleFile))
                        targetFiles.Insert(0, JingleFile);

                    foreach (string targetFile in targetFiles)
                    {
                        Filenames.Add(new PlaylistEntryInfo()
                        {
                            Filename = targetFile,
                            FriendlyName = Path.GetFileNameWithoutExtension(targetFile),
                            Duration = null
                        });
                    }
                }
            }

            ResetSequence();
        }
    }
}
