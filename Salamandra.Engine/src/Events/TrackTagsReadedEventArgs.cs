/*
 * Event data holding a string-keyed map of SongTagsInfo; unlike the list-based event args, the
 * dictionary is stored as given, not copied, so later changes to it show through.
 */
using Salamandra.Engine.Domain;
using System;
using System.Collections.Generic;

namespace Salamandra.Engine.Events
{
    public class TrackTagsReadedEventArgs : EventArgs
    {
        public Dictionary<string, SongTagsInfo> FileTags { get; set; }

        public TrackTagsReadedEventArgs(Dictionary<string, SongTagsInfo> fileTags)
        {
            FileTags = fileTags;
        }
    }
}
