namespace Salamandra.Audio.Events
{
    public class SoundSilenceDetectedEventArgs : EventArgs
    {
        public SoundSilenceDetectedEventArgs(int[] connectingStreams)
        {
            ConnectingStreams = connectingStreams;
        }

        /// <summary>
        /// Ids of the web streams that are still connecting, whose silence is expected.
        /// </summary>
        public int[] ConnectingStreams { get; }
    }
}
