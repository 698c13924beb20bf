/*
 * Small conversions and checks over engine enums and track types: playlist modes, scheduled day
 * types, text encodings, track kinds, player kinds, drive types and input devices. Each method is
 * a standalone switch or comparison with no shared state. GetEncodingValue and ToFileString throw
 * NotImplementedException for values they do not map, so a new member of those enums needs a
 * matching case here.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Tracks;
using System;
using System.IO;
using System.Text;

namespace Salamandra.Engine.Extensions
{
    public static class DomainExtensions
    {
        public static bool CanPlaylistModeSetAsNull(this PlaylistMode value)
        {
            return value == PlaylistMode.Loop || value == PlaylistMode.Manual;
        }

        public static bool IsListMode(this PlaylistMode value)
        {
            // Every mode other than Sequential and Rotation counts as a list mode, including any
            // mode added later.
            return value != PlaylistMode.Sequential && value != PlaylistMode.Rotation;
        }

        /// <summary>
        /// Counts back from the month's end: for a 30-day month, LastDayOfMonth gives 30,
        /// LastButOneDayOfMonth 29 and ThirdFromLastDayOfMonth 28. Any other day type returns
        /// defaultDay unchanged, without validating it against the month.
        /// </summary>
        public static int GetDayWithDayType(this ScheduledEventDayType value, int year, int month, int defaultDay)
        {
            switch (value)
            {
                case ScheduledEventDayType.LastDayOfMonth:
                    // DaysInMonth throws ArgumentOutOfRangeException for a month outside 1 to 12
                    // or an invalid year, but only the three end-of-month types reach this call.
                    return DateTime.DaysInMonth(year, month);
                case ScheduledEventDayType.LastButOneDayOfMonth:
                    return DateTime.DaysInMonth(year, month) - 1;
                case ScheduledEventDayType.ThirdFromLastDayOfMonth:
                    return DateTime.DaysInMonth(year, month) - 2;
                default:
                    return defaultDay;
            }
        }

        public static Encoding GetEncodingValue(this TextFileEncoding value)
        {
            switch (value)
            {
                case TextFileEncoding.SystemDefault:
                    return Encoding.Default;
                case TextFileEncoding.Ansi:
                    // Ansi is fixed to ISO-8859-1 rather than taken from the machine's code page.
                    return Encoding.GetEncoding("ISO-8859-1");
                case TextFileEncoding.Unicode:
                    return Encoding.Unicode;
                case TextFileEncoding.UnicodeBigEndian:
                    return Encoding.BigEndianUnicode;
                case TextFileEncoding.Utf8:
                    return Encoding.UTF8;
                default:
                    throw new NotImplementedException($"There is no Encoding defined for {value} TextFileEncoding");
            }
        }

        public static bool IsPreListenable(this BaseTrack value)
        {
            // Because the check uses "is", subclasses of AudioWebTrack or AudioFileTrack also
            // count as pre-listenable.
            return (value is AudioWebTrack) || (value is AudioFileTrack);
        }

        public static bool IsPreListenable(this TrackScheduleType value)
        {
            // Matches the track-based overload through the schedule types for a file and for a web
            // audio track.
            return value == TrackScheduleType.File || value == TrackScheduleType.AudioWebTrack;
        }

        public static string GetPrefix(this BaseTrack value)
        {
            if (value is SequentialTrack)
                return "SEQ";
            if (value is RotationTrack)
                return "ROT";
            if (value is RandomFileTrack)
                return "DIR";

            return nameof(value);
        }

        public static bool IsShellPlaylist(this ShellItemFileType value)
        {
            // Only the M3U, M3U8 and PLS shell types count as playlists.
            return value == ShellItemFileType.Playlist_M3U || value == ShellItemFileType.Playlist_M3U8 || value == ShellItemFileType.Playlist_PLS;
        }

        public static bool IsAuxPlayer(this AudioPlayerType value)
        {
            // Exactly the four aux player values count; the main player is accepted only by
            // IsMainOrAuxPlayer.
            return value == AudioPlayerType.AuxPlayer1 || value == AudioPlayerType.AuxPlayer2 || value == AudioPlayerType.AuxPlayer3 || value == AudioPlayerType.AuxPlayer4;
        }

        public static bool IsMainOrAuxPlayer(this AudioPlayerType value)
        {
            return value == AudioPlayerType.MainPlayer || IsAuxPlayer(value);
        }

        /// <summary>
        /// Fixed maps to HardDisk, and the DriveType values not listed here (Unknown,
        /// NoRootDirectory, Ram) all map to Unknown.
        /// </summary>
        public static ShellItemDriveType ToShellItemDriveType(this DriveType value)
        {
            switch (value)
            {
                case DriveType.Removable:
                    return ShellItemDriveType.Removable;
                case DriveType.Fixed:
                    return ShellItemDriveType.HardDisk;
                case DriveType.Network:
                    return ShellItemDriveType.Network;
                case DriveType.CDRom:
                    return ShellItemDriveType.CDRom;
                default:
                    return ShellItemDriveType.Unknown;
            }
        }

        public static string ToFileString(this InputDeviceType value)
        {
            // Only the two line-in devices have file extensions; any other device type throws.
            switch (value)
            {
                case InputDeviceType.LineInOne:
                    return ".satellite";
                case InputDeviceType.LineInTwo:
                    return ".satellite2";
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
