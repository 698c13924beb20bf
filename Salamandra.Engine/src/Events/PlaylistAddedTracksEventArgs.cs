/*
 * Event data for tracks added to a playlist; the constructor copies the given list, so later
 * changes to the caller's list do not show here.
 */
using Salamandra.Engine.Domain;
using System;
using System.Collections.Generic;

namespace Salamandra.Engine.Events
{
    public class PlaylistAddedTracksEventArgs : EventArgs
    {
        public List<BaseTrack> Tracks { get; set; }

        public PlaylistAddedTracksEventArgs(List<BaseTrack> tracks)
        {
            Tracks = new List<BaseTrack>(tracks);
        }
    }
}
