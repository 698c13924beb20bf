/*
 * Builds the playlist that speaks the current clock time. RefreshFile empties Filenames and, if
 * AudiosDirectory is set and exists, reads the time once and fills entries in one of two layouts
 * chosen by FilenameType: a single file per hour and minute, or separate hour and minute files
 * with an optional exact-hour file. Both layouts take the hour from GetHourFile, which applies
 * HourFormatType. Both put a TIME_JINGLE file first when one exists and add nothing unless the
 * files they need exist. ResetSequence runs afterwards unless the directory is blank.
 */
using Salamandra.Common.Services;
using Salamandra.Audio.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Utils;

namespace Salamandra.Engine.Domain.Tracks.Announcements
{
    public class TimeAnnouncementTrack : AnnouncementTrack
    {
        private TimeAnnouncementFilenameType _filenameType;
        public TimeAnnouncementFilenameType FilenameType
        {
            get { return _filenameType; }
            set
            {
                if (_filenameType == value) return;

                _filenameType = value;
                OnPropertyChanged(PropertyChangedArgsCache.FilenameType);
            }
        }


        private HourFormatType _hourFormatType;
        public HourFormatType HourFormatType
        {
            get { return _hourFormatType; }
            set
            {
                if (_hourFormatType == value) return;

                _hourFormatType = value;
                OnPropertyChanged(PropertyChangedArgsCache.HourFormatType);
            }
        }


        public TimeAnnouncementTrack()
        {
            Filename = "specialtrack.time";
            FriendlyName = Strings.TracksTexts.Track_TimeAnnouncement;

            FilenameType = TimeAnnouncementFilenameType.SingleFile;
            HourFormatType = HourFormatType.TwentyFourHours;
        }

        public override void RefreshFile()
        {
            Filenames.Clear();

            if (string.IsNullOrWhiteSpace(AudiosDirectory)) return;

            AudiosDirectory = AudiosDirectory.EnsureHasDirectorySeparatorChar();

            if (Directory.Exists(AudiosDirectory))
            {
                // Reading the clock once keeps hour and minute from the same instant, so a minute
                // rollover between lookups cannot mix them.
                DateTime now = DateTime.Now;

                switch (FilenameType)
                {
                    case TimeAnnouncementFilenameType.SplitFile:
                        LoadSplitFiles(now, AudiosDirectory);
                        break;

                    case TimeAnnouncementFilenameType.SingleFile:
                        LoadSingleFiles(now, AudiosDirectory);
                        break;

                    // Any enum value other than the two handled ones throws instead of leaving the
                    // list empty.
                    default:
                        throw new NotImplementedException(string.Format("{0} is not implemented for TimeAnnouncementTrack.", FilenameType));
                }
            }

            ResetSequence();
        }

        #region Methods

        /// <summary>
        /// Each entry gets the file name without its extension as its display name and no duration.
        /// </summary>
        private void FilenamesToEntries(List<string> files)
        {
            foreach (string file in files)
            {
                Filenames.Add(new PlaylistEntryInfo()
                {
                    Filename = file,
                    FriendlyName = Path.GetFileNameWithoutExtension(file),
                    Duration = null
                });
            }
        }

        private void LoadJingleFile(List<string> files, string directory)
        {
            // Inserting at index 0 makes the jingle play before the time files.
            string JingleFile = FilesUtils.GetSupportedFiles(directory, "TIME_JINGLE.*", SoundEngine.SupportedAudioFormats.ToArray());

            if (File.Exists(JingleFile))
                files.Insert(0, JingleFile);
        }

        /// <summary>
        /// Needs an hour file, or an o'clock file at the exact hour, plus a minute file unless it
        /// is the exact hour.
        /// </summary>
        private void LoadSplitFiles(DateTime dateNow, string directory) // ex: HRS15.mp3 + MIN30.mp3 (15:30)
        {
            string HoursFile = FilesUtils.GetSupportedFiles(directory, "HRS" + GetHourFile(dateNow) + ".*", SoundEngine.SupportedAudioFormats.ToArray());
            string HoursOclockFile = FilesUtils.GetSupportedFiles(directory, "HRS" + GetHourFile(dateNow) + "_O.*", SoundEngine.SupportedAudioFormats.ToArray());

            string MinutesFile = FilesUtils.GetSupportedFiles(directory, "MIN" + dateNow.ToString("mm") + ".*", SoundEngine.SupportedAudioFormats.ToArray());

            bool hoursFileExists = File.Exists(HoursFile);
            bool hoursOclockFileExists = File.Exists(HoursOclockFile);
            bool minutesFileExists = File.Exists(MinutesFile);
            bool isExactHour = dateNow.Minute == 0; // ex: 5:00 or 17:00

            // --- deriving the real OClock by hours file
            bool useHoursOclock = isExactHour && hoursOclockFileExists;

            if ((hoursFileExists || useHoursOclock) &&
                 (minutesFileExists || isExactHour))
            {
                // At 15:30 with HRS15 and MIN30 present, this list is the result. At 15:00 an
                // HRS15_O file replaces both, and without it a missing MIN00 leaves HRS15 alone.
                var targetFiles = new List<string>() { HoursFile, MinutesFile };

                if (useHoursOclock)
                {
                    targetFiles.Clear();

                    targetFiles.Add(HoursOclockFile);
                }
                else if (isExactHour && !minutesFileExists)
                {
                    targetFiles.Remove(MinutesFile);
                }

                LoadJingleFile(targetFiles, directory);

                FilenamesToEntries(targetFiles);
            }
        }

        private string GetHourFile(DateTime dateTime)
        {
            var hour = dateTime.ToString("HH");

            // Twelve-hour mode switches to hh except at hours 0 and 12. So 15:xx gives 03,
            // midnight stays 00 instead of the 12 that hh would produce, and noon stays 12.
            if (HourFormatType == HourFormatType.TwelveHours && dateTime.Hour != 0 && dateTime.Hour != 12)
                hour = dateTime.ToString("hh");

            return hour;
        }

        private void LoadSingleFiles(DateTime dateNow, string directory)
        {
            // The pattern joins hour and minute, so 15:30 looks for 1530.* in twenty-four-hour
            // mode and 0330.* in twelve-hour mode.
            string HoursMinutesFile = FilesUtils.GetSupportedFiles(directory, GetHourFile(dateNow) + dateNow.ToString("mm") + ".*", SoundEngine.SupportedAudioFormats.ToArray());

            if (File.Exists(HoursMinutesFile))
            {
                var targetFiles = new List<string> { HoursMinutesFile };

                LoadJingleFile(targetFiles, directory);

                FilenamesToEntries(targetFiles);
            }
        }

        #endregion
    }
}
