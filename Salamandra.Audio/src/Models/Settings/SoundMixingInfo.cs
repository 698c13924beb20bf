namespace Salamandra.Audio.Models.Settings
{
    /// <summary>
    /// Engine-wide mixing rules, with the fades used when a stream is stopped for the next track or for good.
    /// </summary>
    public class SoundMixingInfo : BaseMixingInfo
    {
        public bool EnableFadeOnNext { get; set; }
        public double FadeOnNextSeconds { get; set; }
        public bool EnableFadeOnStop { get; set; }
        public double FadeOnStopSeconds { get; set; }
    }
}
