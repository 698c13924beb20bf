/*
 * Event data giving the file name of a loaded playlist, passed in through the constructor.
 */
using System;

namespace Salamandra.Engine.Events
{
    public class PlaylistLoadedEventArgs : EventArgs
    {
        public string Filename { get; set; }

        public PlaylistLoadedEventArgs(string filename)
        {
            Filename = filename;
        }
    }
}
