/*
 * Records a track at the moment it starts. The constructor stamps the current time and copies the
 * name, file, tags and duration from the track, filling whatever the track type lacks with empty
 * strings. Status starts as Logging, and every field stays settable so the player can update it
 * later. Display text comes from GetFullDisplayString, which ToString calls with the time
 * included.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Tracks;
using System;

namespace Salamandra.Services.Players
{
    /// <summary>
    /// The log entry of one track a player started.
    /// </summary>
    public class PlayerLogEntry
    {
        public DateTime StartDateTime { get; set; }
        public string Name { get; set; }
        public string Filename { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public TimeSpan? Duration { get; set; }
        public PlayerLogNameType NameType { get; set; }
        public PlayerLogStatus Status { get; set; }
        public string Error { get; set; }
        public bool? DisplayExtraInfo { get; set; }
        public string ExtraInfo { get; set; }

        public PlayerLogEntry(BaseTrack track)
        {
            StartDateTime = DateTime.Now;
            Name = track.FriendlyName;
            // Only a SingleFileTrack has a file, and only an AudioFileTrack with tags has an
            // artist and title. Other tracks get empty strings here, never null.
            Filename = (track as SingleFileTrack)?.Filename ?? string.Empty;
            Artist = (track as AudioFileTrack)?.SongTags?.Artist ?? string.Empty;
            Title = (track as AudioFileTrack)?.SongTags?.Title ?? string.Empty;
            Duration = track.Duration;
            NameType = PlayerLogNameType.Default;
            Status = PlayerLogStatus.Logging;
            Error = string.Empty;
            ExtraInfo = string.Empty;
        }

        /// <summary>
        /// The name (with its file when extended), after the start time when asked.
        /// </summary>
        public string GetFullDisplayString(bool withTime)
        {
            // With name "Intro" and file "a.mp3", Extended gives "Intro [a.mp3]". With an empty
            // file, or with Default, the result is just "Intro".
            string name = NameType == PlayerLogNameType.Extended && !string.IsNullOrEmpty(Filename) ? $"{Name} [{Filename}]" : Name;

            // HH is the 24-hour clock, so a track started at 2:05:09 PM shows as "14:05:09 Intro".
            return withTime ? $"{StartDateTime:HH:mm:ss} {name}" : name;
        }

        public override string ToString()
        {
            return GetFullDisplayString(true);
        }
    }
}
