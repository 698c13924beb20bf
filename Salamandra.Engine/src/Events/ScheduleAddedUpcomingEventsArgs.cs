/*
 * Event data for upcoming schedule events; the constructor enumerates the given sequence once into
 * a new list, so a deferred query is not re-run by handlers.
 */
using Salamandra.Engine.Domain.Events;
using System;
using System.Collections.Generic;

namespace Salamandra.Engine.Events
{
    public class ScheduleAddedUpcomingEventsArgs : EventArgs
    {
        public List<UpcomingEvent> UpcomingEvents { get; set; }

        public ScheduleAddedUpcomingEventsArgs(IEnumerable<UpcomingEvent> events)
        {
            UpcomingEvents = new List<UpcomingEvent>(events);
        }
    }
}
