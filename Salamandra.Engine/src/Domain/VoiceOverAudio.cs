/*
 * Pairs a track with a playback volume and talk-over and loop settings. The constructor sets only
 * the track, the volume and an empty Id, leaving every flag false and TalkOverEndPos at zero.
 */
namespace Salamandra.Engine.Domain
{
    public class VoiceOverAudio
    {
        public string Id { get; set; }
        public BaseTrack Track { get; set; }
        public float Volume { get; set; }
        public bool EnableTalkOver { get; set; }
        public bool WaitTalkOverEndToStart { get; set; }
        public bool UseTalkOverEndPos { get; set; }
        public double TalkOverEndPos { get; set; }
        public bool EnableLoopMode { get; set; }

        public VoiceOverAudio(BaseTrack baseTrack, float volume)
        {
            Id = string.Empty;
            Track = baseTrack;
            Volume = volume;
        }
    }
}
