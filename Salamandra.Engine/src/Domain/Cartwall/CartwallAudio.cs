namespace Salamandra.Engine.Domain.Cartwall
{
    /// <summary>
    /// One cart of a cartwall group: a file played through the voice-over player (cartwall mode).
    /// Lengths and the talk-over end position are in milliseconds.
    /// </summary>
    public class CartwallAudio : BaseRecord
    {
        public string Name { get; set; }
        public string Filename { get; set; }
        public float Volume { get; set; }
        public double LengthInMilisseconds { get; set; }
        public bool EnableTalkOver { get; set; }
        public bool WaitTalkOverEndToStart { get; set; }
        public bool UseTalkOverEndPos { get; set; }
        public double TalkOverEndPos { get; set; }
        public bool EnableLoopMode { get; set; }

        public CartwallAudio()
        {
            Name = string.Empty;
            Filename = string.Empty;
            Volume = 1f;
        }
    }
}
