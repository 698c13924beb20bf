/*
 * Event data for audio that has started playing: the stream id, the file name and whether to check
 * for sweepers, all set by the constructor and still writable afterwards.
 */
using System;

namespace Salamandra.Engine.Events
{
    public class PlayingAudioEventArgs : EventArgs
    {
        public int StreamId { get; set; }

        public string Filename { get; set; }

        public bool CheckForSweepers { get; set; }

        public PlayingAudioEventArgs(int streamId, string filename, bool checkForSweepers)
        {
            StreamId = streamId;
            Filename = filename;
            CheckForSweepers = checkForSweepers;
        }
    }
}
