/*
 * Turns file paths, playlist entries and scheduled events into playable track objects, picking the
 * track type from the path's suffix or from the event's schedule type. Every factory method builds
 * a track, fills its identifying field, and then calls SetTrackFriendlyName, which sets
 * FriendlyName and ListFriendlyName by track type. That naming step reads the three public
 * settings, so changing them affects only tracks built or renamed afterwards.
 * CreateTrackFromPlaylistEntry and CreateTrackFromScheduledEvent run this normal path first and
 * then overwrite names and durations with the values stored in the entry or event.
 */
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Domain.Tracks.Announcements;
using Salamandra.Engine.Domain.Tracks.Processes;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Salamandra.Engine.Services
{

    public class TrackBuilder
    {
        #region Public Properties

        /// <summary>
        /// When true, file-based tracks show their full path in the list instead of the short
        /// display name; FriendlyName itself is not affected.
        /// </summary>
        public bool PathAsListFriendlyName { get; set; }

        /// <summary>
        /// When true, audio file tracks try to build FriendlyName from their song tags through
        /// TagsPattern; the file name stays as the name if no tag fills the pattern.
        /// </summary>
        public bool TagsAsFriendlyName { get; set; }

        /// <summary>
        /// Percent-delimited tokens such as %artist% are looked up in the song's tag tokens and
        /// replaced; all other text in the pattern is kept as written.
        /// </summary>
        public string TagsPattern { get; set; }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Defaults give the shortest names: no path in the list, no tag lookup, and an
        /// artist-title pattern ready for when tags are switched on.
        /// </summary>
        public TrackBuilder()
        {
            PathAsListFriendlyName = false;
            TagsAsFriendlyName = false;
            TagsPattern = "%artist% - %title%";
        }

        #endregion Public Constructors

        #region Public Methods

        public AudioFileTrack CreateAudioFileTrack(string filename)
        {
            var track = new AudioFileTrack
            {
                Filename = filename
            };

            SetTrackFriendlyName(track);

            return track;
        }

        /// <summary>
        /// The URL is stored in Filename, so naming by Filename shows the URL itself; the duration
        /// is set after naming because the web track's name does not depend on it.
        /// </summary>
        public AudioWebTrack CreateAudioWebTrack(string url, TimeSpan? duration = null)
        {
            var track = new AudioWebTrack
            {
                Filename = url
            };

            SetTrackFriendlyName(track);

            // A null duration leaves whatever the new track already holds, so callers can omit it
            // for streams of unknown length.
            if (duration.HasValue)
            {
                track.Duration = duration;
            }

            return track;
        }

        public LineInTrack CreateLineInTrack(InputDeviceType device, TimeSpan? duration = null)
        {
            var track = new LineInTrack
            {
                InputDeviceType = device
            };

            SetTrackFriendlyName(track);

            if (duration.HasValue)
            {
                track.Duration = duration;
            }

            return track;
        }

        /// <summary>
        /// Maps a marker file name to a line-in device; any suffix other than the three handled
        /// here throws NotImplementedException.
        /// </summary>
        public LineInTrack CreateLineInTrackFromFilename(string path)
        {
            var device = InputDeviceType.LineInOne;

            if (path.EndsWith(".linein", StringComparison.OrdinalIgnoreCase))
            {
                var deviceNumber = 0;
                // For "2.linein" the parts are "2" and "linein", so 2 is tried as the device
                // number; a name with no numeric prefix falls back to 0.
                var filenameComponents = Path.GetFileName(path).Split('.');
                if (filenameComponents.Length > 1)
                    deviceNumber = int.TryParse(filenameComponents[0], out deviceNumber) ? deviceNumber : 0;
                // Numbers that do not match a defined enum value, including the fallback 0 when 0
                // is not defined, become LineInOne rather than an invalid cast value.
                device = Enum.IsDefined(typeof(InputDeviceType), deviceNumber) ? (InputDeviceType)deviceNumber : InputDeviceType.LineInOne;
                return CreateLineInTrack(device);
            }
            else if (path.EndsWith(".satellite", StringComparison.OrdinalIgnoreCase))
            {
                return CreateLineInTrack(InputDeviceType.LineInOne);
            }
            else if (path.EndsWith(".satellite2", StringComparison.OrdinalIgnoreCase))
            {
                return CreateLineInTrack(InputDeviceType.LineInTwo);
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        public RandomFileTrack CreateRandomFileTrack(string path)
        {
            // The trailing separator is added before naming because SetTrackFriendlyName trims it
            // off again to find the folder's own name.
            var track = new RandomFileTrack
            {
                Filename = path.EnsureHasDirectorySeparatorChar()
            };

            SetTrackFriendlyName(track);

            return track;
        }

        public TimeAnnouncementTrack CreateTimeAnnouncementTrack()
        {
            var track = new TimeAnnouncementTrack();

            SetTrackFriendlyName(track);

            return track;
        }

        public TemperatureAnnouncementTrack CreateTemperatureAnnouncementTrack()
        {
            var track = new TemperatureAnnouncementTrack();

            SetTrackFriendlyName(track);

            return track;
        }

        public HumidityAnnouncementTrack CreateHumidityAnnouncementTrack()
        {
            var track = new HumidityAnnouncementTrack();

            SetTrackFriendlyName(track);

            return track;
        }

        public PlaylistFileTrack CreatePlaylistFileTrack(string filename)
        {
            var track = new PlaylistFileTrack
            {
                Filename = filename
            };

            SetTrackFriendlyName(track);

            return track;
        }

        public RotationTrack CreateRotationTrack(string filename)
        {
            var track = new RotationTrack
            {
                Filename = filename,
            };

            SetTrackFriendlyName(track);

            return track;
        }

        public SequentialTrack CreateSequentialTrack(string filename)
        {
            var track = new SequentialTrack
            {
                Filename = filename,
            };

            SetTrackFriendlyName(track);

            return track;
        }

        public ScheduleFileTrack CreateScheduleFileTrack(string filename)
        {
            var track = new ScheduleFileTrack
            {
                Filename = filename,
            };

            SetTrackFriendlyName(track);

            return track;
        }

        public StartPlaybackTrack CreateStartPlaybackTrack()
        {
            var track = new StartPlaybackTrack();

            SetTrackFriendlyName(track);

            return track;
        }

        public StopPlaybackTrack CreateStopPlaybackTrack()
        {
            var track = new StopPlaybackTrack();

            SetTrackFriendlyName(track);

            return track;
        }

        /// <summary>
        /// The name is built from the track's Duration, so it shows whatever duration the
        /// constructor derived from interval.
        /// </summary>
        public SilencePauseTrack CreateSilencePauseTrack(int interval)
        {
            var track = new SilencePauseTrack(interval);

            SetTrackFriendlyName(track);

            return track;
        }

        public ToggleSweepersTrack CreateToggleSweepersTrack(bool target)
        {
            var track = new ToggleSweepersTrack(target);

            SetTrackFriendlyName(track);

            return track;
        }

        public ToggleSilenceDetectorTrack CreateToggleSilenceDetectorTrack(bool target)
        {
            var track = new ToggleSilenceDetectorTrack(target);

            SetTrackFriendlyName(track);

            return track;
        }

        public SystemProcessTrack CreateSystemProcessTrack(string filename)
        {
            // Text formats are checked before web page formats, so a suffix listed in both yields
            // a TextFileTrack; anything matching neither becomes an ExecutableFileTrack.
            SystemProcessTrack processTrack = null;

            if (TextFileTrack.SupportedFormats.Any(x => filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                processTrack = new TextFileTrack();
            else if (WebPageFileTrack.SupportedFormats.Any(x => filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                processTrack = new WebPageFileTrack();
            else
                processTrack = new ExecutableFileTrack();

            // Filename is assigned before naming because the name is taken from it.
            processTrack.Filename = filename;

            SetTrackFriendlyName(processTrack);

            return processTrack;
        }

        public UnknownFileTrack CreateUnknownFileTrack(string filename)
        {
            var track = new UnknownFileTrack
            {
                Filename = filename
            };

            SetTrackFriendlyName(track);

            return track;
        }

        /// <summary>
        /// Branches are tried from top to bottom and the first matching suffix wins, so a suffix
        /// listed in more than one group takes the earlier branch; for example a playlist format is
        /// tested before audio and process formats.
        /// </summary>
        public BaseTrack CreateTrackFromPath(string path)
        {
            // Null, empty or blank paths do not throw; they give an unknown track with an empty
            // Filename.
            if (string.IsNullOrWhiteSpace(path))
            {
                return CreateUnknownFileTrack(string.Empty);
            }
            else if (path.EndsWith(".time", StringComparison.OrdinalIgnoreCase))
            {
                return CreateTimeAnnouncementTrack();
            }
            else if (path.EndsWith(".temperature", StringComparison.OrdinalIgnoreCase))
            {
                return CreateTemperatureAnnouncementTrack();
            }
            else if (path.EndsWith(".humidity", StringComparison.OrdinalIgnoreCase))
            {
                return CreateHumidityAnnouncementTrack();
            }
            else if (path.EndsWith(".start", StringComparison.OrdinalIgnoreCase))
            {
                return CreateStartPlaybackTrack();
            }
            else if (path.EndsWith(".stop", StringComparison.OrdinalIgnoreCase))
            {
                return CreateStopPlaybackTrack();
            }
            else if (path.EndsWith(".sweepersenable", StringComparison.OrdinalIgnoreCase))
            {
                return CreateToggleSweepersTrack(true);
            }
            else if (path.EndsWith(".sweepersdisable", StringComparison.OrdinalIgnoreCase))
            {
                return CreateToggleSweepersTrack(false);
            }
            else if (path.EndsWith(".silencedetectenable", StringComparison.OrdinalIgnoreCase))
            {
                return CreateToggleSilenceDetectorTrack(true);
            }
            else if (path.EndsWith(".silencedetectdisable", StringComparison.OrdinalIgnoreCase))
            {
                return CreateToggleSilenceDetectorTrack(false);
            }
            else if (path.EndsWith(".satellite", StringComparison.OrdinalIgnoreCase)
                     || path.EndsWith(".satellite2", StringComparison.OrdinalIgnoreCase)
                     || path.EndsWith(".linein", StringComparison.OrdinalIgnoreCase))
            {
                return CreateLineInTrackFromFilename(path);
            }
            else if (path.EndsWith(".pause", StringComparison.OrdinalIgnoreCase))
            {
                var interval = 0;
                // For "30.pause" the name splits into "30" and "pause", so interval is 30; a
                // non-numeric prefix gives 0.
                var filenameComponents = Path.GetFileName(path).Split('.');
                if (filenameComponents.Length > 1)
                    interval = int.TryParse(filenameComponents[0], out interval) ? interval : 0;
                return CreateSilencePauseTrack(interval);
            }
            else if (path.EndsWith(".dir", StringComparison.OrdinalIgnoreCase))
            {
                // The TrimEnd extension is applied with the marker suffix before the path is
                // handed on, so CreateRandomFileTrack works with the folder path rather than the
                // marker name.
                return CreateRandomFileTrack(path.TrimEnd(".dir"));
            }
            else if (PlaylistManager.SupportedPlaylistFormats.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                return CreatePlaylistTrackFromFilename(path);
            }
            else if (path.EndsWith(".sche", StringComparison.OrdinalIgnoreCase))
            {
                return CreateScheduleFileTrack(path);
            }
            else if (path.EndsWith(".stream", StringComparison.OrdinalIgnoreCase))
            {
                // As with ".dir", the TrimEnd extension is applied with the marker suffix and the
                // result becomes the web track's Filename and default name.
                var stream = path.TrimEnd(".stream");
                return CreateAudioWebTrack(stream);
            }
            else if (SoundEngine.SupportedAudioFormats.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                return CreateAudioFileTrack(path);
            }
            else if (SystemProcessTrack.SupportedFormats.Any(x => path.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            {
                return CreateSystemProcessTrack(path);
            }
            else
            {
                return CreateUnknownFileTrack(path);
            }
        }

        /// <summary>
        /// Rotation and sequential lists are told apart only by their suffix; every other name
        /// reaching here becomes a plain playlist file track.
        /// </summary>
        public BaseTrack CreatePlaylistTrackFromFilename(string filename)
        {
            if (filename.EndsWith(".rot", StringComparison.OrdinalIgnoreCase))
            {
                return CreateRotationTrack(filename);
            }
            else if (filename.EndsWith(".seq", StringComparison.OrdinalIgnoreCase))
            {
                return CreateSequentialTrack(filename);
            }
            else
            {
                return CreatePlaylistFileTrack(filename);
            }
        }

        /// <summary>
        /// The track is first built and named from the path alone; the entry's stored name and
        /// duration then override those defaults for the types handled below, and any other type is
        /// returned unchanged.
        /// </summary>
        public BaseTrack CreateTrackFromPlaylistEntry(PlaylistEntryInfo entryInfo)
        {
            var track = CreateTrackFromPath(entryInfo.Filename);

            switch (track)
            {
                // Cases are tested in order and the first matching type wins.
                case LineInTrack lineIn:
                    // Line-in and web tracks take the entry's duration even when it is null,
                    // replacing anything set while building.
                    lineIn.Duration = entryInfo.Duration;
                    if (!string.IsNullOrWhiteSpace(entryInfo.FriendlyName))
                    {
                        // A blank stored name leaves the generated name; a non-blank one replaces
                        // both the display name and the list name, so PathAsListFriendlyName no
                        // longer applies to this track.
                        lineIn.ListFriendlyName = lineIn.FriendlyName = entryInfo.FriendlyName;
                    }

                    break;

                case AudioWebTrack radioTrack:
                    radioTrack.Duration = entryInfo.Duration;
                    if (!string.IsNullOrWhiteSpace(entryInfo.FriendlyName))
                    {
                        radioTrack.ListFriendlyName = radioTrack.FriendlyName = entryInfo.FriendlyName;
                    }

                    break;

                case AudioFileTrack:
                    if (!string.IsNullOrWhiteSpace(entryInfo.FriendlyName))
                    {
                        track.ListFriendlyName = track.FriendlyName = entryInfo.FriendlyName;
                    }

                    // Audio file tracks take only a positive stored duration, so a missing or zero
                    // value in the playlist keeps the duration the track already had.
                    if (entryInfo.Duration is not null && entryInfo.Duration > TimeSpan.Zero)
                    {
                        track.Duration = entryInfo.Duration;
                    }

                    break;
            }

            return track;
        }

        /// <summary>
        /// Unlike path parsing, the track type comes from the event's TrackScheduleType, and
        /// Filename is interpreted according to that type.
        /// </summary>
        public BaseTrack CreateTrackFromScheduledEvent(ScheduledEvent scheduledEvent)
        {
            BaseTrack track = null;

            switch (scheduledEvent.TrackScheduleType)
            {
                case TrackScheduleType.AudioFileTrack:
                    track = CreateAudioFileTrack(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.RandomFileTrack:
                    track = CreateRandomFileTrack(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.TimeAnnouncementTrack:
                    track = CreateTimeAnnouncementTrack();
                    break;

                case TrackScheduleType.TemperatureAnnouncementTrack:
                    track = CreateTemperatureAnnouncementTrack();
                    break;

                case TrackScheduleType.HumidityAnnouncementTrack:
                    track = CreateHumidityAnnouncementTrack();
                    break;

                case TrackScheduleType.StartPlaylistTrack:
                    track = CreateStartPlaybackTrack();
                    break;

                case TrackScheduleType.StopPlaylistTrack:
                    track = CreateStopPlaybackTrack();
                    break;

                case TrackScheduleType.OpenPlaylistTrack:
                    track = CreatePlaylistTrackFromFilename(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.SystemProcessTrack:
                    track = CreateSystemProcessTrack(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.OpenScheduleTrack:
                    track = CreateScheduleFileTrack(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.AudioWebTrack:
                    // Web and line-in events pack an optional duration into Filename after an
                    // asterisk, so they go through the string parsers below.
                    track = CreateAudioWebTrackFromEventString(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.LineInTrack:
                    track = CreateLineInTrackFromEventString(scheduledEvent.Filename);
                    break;

                case TrackScheduleType.ToggleSweepersTrackEnable:
                    track = CreateToggleSweepersTrack(true);
                    break;

                case TrackScheduleType.ToggleSweepersTrackDisable:
                    track = CreateToggleSweepersTrack(false);
                    break;

                case TrackScheduleType.ToggleSilenceDetectorTrackEnable:
                    track = CreateToggleSilenceDetectorTrack(true);
                    break;

                case TrackScheduleType.ToggleSilenceDetectorTrackDisable:
                    track = CreateToggleSilenceDetectorTrack(false);
                    break;

                // Schedule types without a case here throw, so a new TrackScheduleType value needs
                // its own case.
                default:
                    throw new NotImplementedException($"{scheduledEvent.TrackScheduleType} was not implemented for ScheduledTrack.");
            }

            if (track == null)
                throw new NotImplementedException($"Couldn't generate a track for the ScheduledTrack {scheduledEvent.Id}.");

            // A custom name replaces the generated FriendlyName only when the event asks for it.
            if (scheduledEvent.UseCustomFriendlyName)
                track.FriendlyName = scheduledEvent.FriendlyName;

            // ListFriendlyName is always copied from FriendlyName here, which overrides the path
            // shown in the list when PathAsListFriendlyName is on.
            track.ListFriendlyName = track.FriendlyName;

            return track;
        }

        private AudioWebTrack CreateAudioWebTrackFromEventString(string eventFilename)
        {
            var filename_sections = eventFilename.Split('*');
            double duration = 0;

            var track = CreateAudioWebTrack(filename_sections[0]);

            // double.TryParse follows the current culture, so decimal seconds depend on the
            // system's decimal separator; a missing or unparsable part leaves Duration as built.
            if (filename_sections.Length > 1 && double.TryParse(filename_sections[1], out duration))
            {
                track.Duration = TimeSpan.FromSeconds(duration);
            }

            return track;
        }

        /// <summary>
        /// Same "name*seconds" layout as the web variant, but the first part must be a line-in
        /// marker name or CreateLineInTrackFromFilename throws.
        /// </summary>
        private LineInTrack CreateLineInTrackFromEventString(string eventFilename)
        {
            var filename_sections = eventFilename.Split('*');
            double duration = 0;

            var track = CreateLineInTrackFromFilename(filename_sections[0]);

            if (filename_sections.Length > 1 && double.TryParse(filename_sections[1], out duration))
            {
                track.Duration = TimeSpan.FromSeconds(duration);
            }

            if (track is not null)
                return track;

            throw new InvalidOperationException("Event filename does not describe a LineInTrack.");
        }

        /// <summary>
        /// Sets display and list names by track type; ignorePattern skips the tag lookup for audio
        /// files, and isUpdating keeps an existing name for line-in and web tracks.
        /// </summary>
        public void SetTrackFriendlyName(BaseTrack baseTrack, bool ignorePattern = false, bool isUpdating = false)
        {
            // Case order matters because the first matching type wins: the more specific file
            // track cases come before the SingleFileTrack case near the end.
            switch (baseTrack)
            {
                case TimeAnnouncementTrack _:
                    // Fixed-purpose tracks get a localized text for both names, regardless of the
                    // settings.
                    baseTrack.ListFriendlyName = baseTrack.FriendlyName = TracksTexts.Track_TimeAnnouncement;
                    return;

                case TemperatureAnnouncementTrack _:
                    baseTrack.ListFriendlyName = baseTrack.FriendlyName = TracksTexts.Track_TemperatureAnnouncement;
                    return;

                case HumidityAnnouncementTrack _:
                    baseTrack.ListFriendlyName = baseTrack.FriendlyName = TracksTexts.Track_HumidityAnnouncement;
                    return;

                case ToggleSweepersTrack sweepersTrack:
                    if (sweepersTrack.TargetState)
                    {
                        sweepersTrack.FriendlyName = TracksTexts.Track_ToggleSweepers_Enable;
                    }
                    else
                    {
                        sweepersTrack.FriendlyName = TracksTexts.Track_ToggleSweepers_Disable;
                    }

                    sweepersTrack.ListFriendlyName = sweepersTrack.FriendlyName;
                    return;

                case ToggleSilenceDetectorTrack silenceDetectorTrack:
                    if (silenceDetectorTrack.TargetState)
                    {
                        silenceDetectorTrack.FriendlyName = TracksTexts.Track_ToggleSilenceDetector_Enable;
                    }
                    else
                    {
                        silenceDetectorTrack.FriendlyName = TracksTexts.Track_ToggleSilenceDetector_Disable;
                    }

                    silenceDetectorTrack.ListFriendlyName = silenceDetectorTrack.FriendlyName;
                    return;

                case StartPlaybackTrack _:
                    baseTrack.ListFriendlyName = baseTrack.FriendlyName = TracksTexts.Track_StartPlayback;
                    return;

                case StopPlaybackTrack _:
                    baseTrack.ListFriendlyName = baseTrack.FriendlyName = TracksTexts.Track_StopPlayback;
                    return;

                case SilencePauseTrack track:
                    // A null Duration shows as 0 seconds, so the name is always complete.
                    track.FriendlyName = $"{TracksTexts.Track_SilencePause} - {(track.Duration.HasValue ? track.Duration.Value.TotalSeconds : 0)} {TracksTexts.Misc_Seconds}";
                    track.ListFriendlyName = track.FriendlyName;
                    return;

                case RandomFileTrack track:
                    // The trailing separator is removed first so GetFileName returns the last
                    // folder name; a folder path ending in a separator, such as Music, separator,
                    // Jingles, separator, gives "Jingles".
                    track.FriendlyName = Path.GetFileName(track.Filename.TrimEnd(Path.DirectorySeparatorChar));

                    if (PathAsListFriendlyName)
                    {
                        // The separator is ensured again so the list shows the folder path in the
                        // same form that CreateRandomFileTrack stores.
                        track.ListFriendlyName = track.Filename.EnsureHasDirectorySeparatorChar();
                    }
                    else
                    {
                        track.ListFriendlyName = track.FriendlyName;
                    }
                    return;

                case LineInTrack track:
                    // On first naming the device enum's number is shown counted from one; when
                    // updating, the current FriendlyName, for example a name set from a playlist
                    // entry, is kept and only copied to the list name.
                    if (!isUpdating)
                    {
                        track.ListFriendlyName = track.FriendlyName = string.Format("Line In #{0}", (int)track.InputDeviceType + 1);
                    }
                    else
                    {
                        track.ListFriendlyName = track.FriendlyName;
                    }
                    return;

                case AudioWebTrack track:
                    if (!isUpdating)
                    {
                        // On first naming the URL serves as both names; when updating, the current
                        // name is kept.
                        track.ListFriendlyName = track.FriendlyName = track.Filename;
                    }
                    else
                    {
                        track.ListFriendlyName = track.FriendlyName;
                    }
                    return;

                case AudioFileTrack track:
                    // The file name without its extension is the starting name, so
                    // "C:\Songs\Intro.mp3" becomes "Intro" unless the tag pattern replaces it.
                    track.FriendlyName = Path.GetFileNameWithoutExtension(track.Filename);

                    if (!ignorePattern && TagsAsFriendlyName)
                    {
                        var newFriendlyName = string.Empty;

                        // Missing tags or a pattern that fills no token keep the file-based name.
                        if (track.SongTags != null && GetTagsPatternFriendlyName(track.SongTags, out newFriendlyName))
                        {
                            track.FriendlyName = newFriendlyName;
                        }
                    }

                    // The list name follows the full path or the display name according to the
                    // setting, and it is decided after the tag step so a tag-based name also
                    // reaches the list.
                    if (PathAsListFriendlyName)
                    {
                        track.ListFriendlyName = track.Filename;
                    }
                    else
                    {
                        track.ListFriendlyName = track.FriendlyName;
                    }
                    return;

                case UnknownFileTrack track:
                    // Unknown tracks show their raw Filename in both places, which is empty for a
                    // blank path.
                    track.FriendlyName = track.ListFriendlyName = track.Filename;
                    return;

                // SingleFileTrack catches the remaining file-based types, such as playlists,
                // schedules and process tracks, which are named by file name the same way as audio
                // files but without tags.
                case SingleFileTrack track:
                    track.FriendlyName = Path.GetFileNameWithoutExtension(track.Filename);

                    if (PathAsListFriendlyName)
                    {
                        track.ListFriendlyName = track.Filename;
                    }
                    else
                    {
                        track.ListFriendlyName = track.FriendlyName;
                    }
                    return;
            }

            // Any track type not matched above throws, so a new track type needs its own case.
            throw new NotImplementedException($"GetFriendlyNameForTrack not implemented for {typeof(BaseTrack)}.");
        }

        /// <summary>
        /// Fills TagsPattern from the song's tokens and reports whether at least one token had a
        /// value; on failure the name is empty and the result is false.
        /// </summary>
        private bool GetTagsPatternFriendlyName(SongTagsInfo songTags, out string audioFriendlyName)
        {
            try
            {
                var tokensNeeded = new List<string>();

                // Each match keeps its percent signs, so with the default pattern the tokens are
                // "%artist%" and "%title%" and they are looked up with the signs included.
                foreach (Match item in Regex.Matches(Regex.Escape(TagsPattern), @"%([^%]+)%"))
                {
                    tokensNeeded.Add(item.Value);
                }

                // The token dictionary must use the same percent-wrapped keys as the pattern; a
                // token that is not found is simply removed from the result.
                var songInfoTokens = songTags.GetTokens();

                var newFriendlyName = false;
                var tempFriendlyName = TagsPattern;

                foreach (var token in tokensNeeded)
                {
                    // A repeated token in the pattern is handled once by the first Replace, which
                    // replaces every occurrence; its later pass finds nothing to change.
                    if (songInfoTokens.ContainsKey(token) && !string.IsNullOrWhiteSpace(songInfoTokens[token]))
                    {
                        tempFriendlyName = tempFriendlyName.Replace(token, songInfoTokens[token]);
                        newFriendlyName = true;
                    }
                    else
                    {
                        // Tokens with no or blank values become empty text while the literal text
                        // around them stays; with only an artist "A" the default pattern gives "A
                        // - ".
                        tempFriendlyName = tempFriendlyName.Replace(token, string.Empty);
                    }
                }

                // If no token had a value the pattern is not returned, so a name made only of
                // separators never replaces the file name.
                if (newFriendlyName)
                {
                    audioFriendlyName = tempFriendlyName;
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // Any exception in the lookup, such as a null TagsPattern, falls through here as no
            // result.
            audioFriendlyName = string.Empty;
            return false;
        }

        #endregion Public Methods
    }
}
