/*
 * Builds the playlist for a spoken humidity reading. RefreshFile empties Filenames. When
 * AudiosDirectory is set and exists and Humidity has a value, it looks for a file named HUM plus
 * the humidity as three digits. Only if that file exists does it add an entry for it, preceded by
 * a HUMIDITY_JINGLE file when one is found.
 */
using Salamandra.Common.Services;
using Salamandra.Audio.Services;
using System.IO;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Utils;
using System.Collections.Generic;

namespace Salamandra.Engine.Domain.Tracks.Announcements
{
    public class HumidityAnnouncementTrack : AnnouncementTrack
    {
        private int? _humidity;
        public int? Humidity
        {
            get { return _humidity; }
            set
            {
                if (Equals(_humidity, value)) return;

                _humidity = value;
                OnPropertyChanged(PropertyChangedArgsCache.Humidity);
            }
        }

        public HumidityAnnouncementTrack()
        {
            Filename = "specialtrack.humidity";
            FriendlyName = Strings.TracksTexts.Track_HumidityAnnouncement;
        }

        public override void RefreshFile()
        {
            Filenames.Clear();

            if (string.IsNullOrWhiteSpace(AudiosDirectory))
                return;

            // Writing back through the setter raises a change notification only when the
            // normalised path differs from the stored one.
            AudiosDirectory = AudiosDirectory.EnsureHasDirectorySeparatorChar();

            // Returning here skips ResetSequence and leaves Filenames empty, while a missing
            // directory below still reaches it.
            if (Humidity == null)
                return;

            if (Directory.Exists(AudiosDirectory))
            {
                // D3 pads to three digits, so a humidity of 45 gives the pattern HUM045.*.
                string HumidityFile = FilesUtils.GetSupportedFiles(AudiosDirectory, "HUM" + Humidity.Value.ToString("D3") + ".*", SoundEngine.SupportedAudioFormats.ToArray());

                if (File.Exists(HumidityFile))
                {
                    var targetFiles = new List<string>() { HumidityFile };

                    string JingleFile = FilesUtils.GetSupportedFiles(AudiosDirectory, "HUMIDITY_JINGLE.*", SoundEngine.SupportedAudioFormats.ToArray());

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
