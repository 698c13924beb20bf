/*
 * Copies a PlayerLogEntry's values into read-only properties when it is built. A later change to
 * the log entry, such as a new Status, does not show in an existing history row.
 */
using System;

namespace Salamandra.Services.Players
{
    /// <summary>
    /// One row of a player's history (time, artist, title, file, duration).
    /// </summary>
    public class PlayerHistoryEntry
    {
        public DateTime Time { get; }
        public string Name { get; }
        public string Artist { get; }
        public string Title { get; }
        public string Filename { get; }
        public TimeSpan? Duration { get; }
        public PlayerLogStatus Status { get; }

        public PlayerHistoryEntry(PlayerLogEntry logEntry)
        {
            Time = logEntry.StartDateTime;
            // Name is the display string without the time, so it includes the file in brackets
            // when the entry's NameType is Extended.
            Name = logEntry.GetFullDisplayString(false);
            Artist = logEntry.Artist;
            Title = logEntry.Title;
            Filename = logEntry.Filename;
            Duration = logEntry.Duration;
            Status = logEntry.Status;
        }
    }
}
