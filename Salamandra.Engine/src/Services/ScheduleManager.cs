using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Events;
using Salamandra.Engine.Events;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Playlists;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// The scheduled events: lists those coming within UpcomingWindow, and hands the track of each
    /// one that has fallen due to the player, in time order (then by id), dropping those whose
    /// expiration passed before they could play.
    /// </summary>
    public class ScheduleManager : INotifyPropertyChanged
    {
        public static readonly TimeSpan UpcomingWindow = TimeSpan.FromHours(24);

        private string filename = string.Empty;
        private bool enableEvents = true;
        private DateTime listedUntil = DateTime.MinValue;

        public TrackBuilder TrackBuilder { get; }

        public List<ScheduledEvent> Events { get; private set; }

        public WpfObservableRangeCollection<UpcomingEvent> UpcomingEvents { get; }

        public string Filename
        {
            get { return filename; }
            private set { if (filename == value) return; filename = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Filename))); }
        }

        /// <summary>
        /// While false no event is handed to the player (they are still listed).
        /// </summary>
        public bool EnableEvents
        {
            get { return enableEvents; }
            set { if (enableEvents == value) return; enableEvents = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EnableEvents))); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public event EventHandler<ScheduleAddedUpcomingEventsArgs>? AddedUpcomingEvents;

        public ScheduleManager(TrackBuilder trackBuilder)
        {
            TrackBuilder = trackBuilder;
            Events = new List<ScheduledEvent>();
            UpcomingEvents = new WpfObservableRangeCollection<UpcomingEvent>();
        }

        public void LoadEvents(string file)
        {
            SetEvents(new EventsJsonLoader().Load(file));
            Filename = file;
        }

        public void SaveEvents(string file)
        {
            new EventsJsonLoader().Save(file, Events);
            Filename = file;
        }

        /// <summary>
        /// Takes a new list of events; the upcoming list is made again from now.
        /// </summary>
        public void SetEvents(List<ScheduledEvent> events)
        {
            Events = events;
            UpcomingEvents.Clear();
            listedUntil = DateTime.MinValue;
            UpdateUpcomingEvents(DateTime.Now);
        }

        public void UpdateTick()
        {
            UpdateUpcomingEvents(DateTime.Now);
        }

        /// <summary>
        /// Lists the occurrences that came into the window since the last look; those whose
        /// expiration has passed are not listed.
        /// </summary>
        public void UpdateUpcomingEvents(DateTime now)
        {
            var from = listedUntil == DateTime.MinValue ? now : listedUntil.AddTicks(1);
            var until = now + UpcomingWindow;
            if (until < from) return;

            var added = Events
                .SelectMany(ev => GetOccurrences(ev, ev.StartingDateTime, ev.StartingDayType, from, until)
                    .Select(at => new UpcomingEvent(ev, at, GetExpiration(ev, at))))
                .Where(x => x.ExpirationDateTime >= now)
                .OrderBy(x => x.StartDateTime).ThenBy(x => x.ScheduledEvent.Id)
                .ToList();

            listedUntil = until;

            foreach (var expired in UpcomingEvents.Where(x => x.ExpirationDateTime < now).ToList())
                UpcomingEvents.Remove(expired);

            if (added.Count == 0) return;

            var all = UpcomingEvents.Concat(added).OrderBy(x => x.StartDateTime).ThenBy(x => x.ScheduledEvent.Id).ToList();
            UpcomingEvents.Clear();
            UpcomingEvents.AddRange(all);

            AddedUpcomingEvents?.Invoke(this, new ScheduleAddedUpcomingEventsArgs(added));
        }

        /// <summary>
        /// The track of the earliest event due at now, or null. Due events whose expiration has
        /// passed are dropped on the way.
        /// </summary>
        public BaseTrack? GetDueTrack(DateTime now)
        {
            if (!EnableEvents) return null;

            UpdateUpcomingEvents(now);

            foreach (var upcoming in UpcomingEvents.Where(x => x.StartDateTime <= now).ToList())
            {
                UpcomingEvents.Remove(upcoming);

                if (upcoming.ExpirationDateTime < now) continue;

                var track = TrackBuilder.CreateTrackFromScheduledEvent(upcoming.ScheduledEvent);
                if (upcoming.ScheduledEvent.UseCustomFriendlyName)
                {
                    track.FriendlyName = upcoming.ScheduledEvent.FriendlyName;
                }

                return track;
            }

            return null;
        }

        /// <summary>
        /// The times of an event within [from, until]: once at its date, or every year (any year)
        /// or every month (any month, on the day its day type gives) at its time.
        /// </summary>
        private static IEnumerable<DateTime> GetOccurrences(ScheduledEvent ev, DateTime pattern, ScheduledEventDayType dayType, DateTime from, DateTime until)
        {
            if (!ev.UseAnyYear && !ev.UseAnyMonth)
            {
                if (pattern >= from && pattern <= until) yield return pattern;
                yield break;
            }

            int step = ev.UseAnyMonth ? 1 : 12;
            var month = new DateTime(from.Year, ev.UseAnyMonth ? from.Month : pattern.Month, 1).AddMonths(-12);

            for (; month <= until; month = month.AddMonths(step))
            {
                int day = ev.UseAnyMonth ? dayType.GetDayWithDayType(month.Year, month.Month, pattern.Day) : pattern.Day;
                if (day > DateTime.DaysInMonth(month.Year, month.Month)) continue;

                var at = new DateTime(month.Year, month.Month, day) + pattern.TimeOfDay;
                if (at >= from && at <= until) yield return at;
            }
        }

        /// <summary>
        /// When an occurrence expires: its expiration date, or the first expiration of the same
        /// pattern from the occurrence on. No expiration gives DateTime.MaxValue.
        /// </summary>
        private static DateTime GetExpiration(ScheduledEvent ev, DateTime occurrence)
        {
            if (!ev.UseExpirationDateTime) return DateTime.MaxValue;

            if (!ev.UseAnyYear && !ev.UseAnyMonth) return ev.ExpirationDateTime;

            return GetOccurrences(ev, ev.ExpirationDateTime, ev.ExpiringDayType, occurrence, occurrence.AddYears(1)).DefaultIfEmpty(DateTime.MaxValue).First();
        }
    }
}
