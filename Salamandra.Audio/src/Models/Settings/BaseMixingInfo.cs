namespace Salamandra.Audio.Models.Settings
{
    /// <summary>
    /// Fade and overlap rules applied to a stream, in seconds.
    /// </summary>
    public class BaseMixingInfo
    {
        public bool EnableFadeIn { get; set; }
        public double FadeInSeconds { get; set; }
        public bool EnableFadeOut { get; set; }
        public double FadeOutSeconds { get; set; }
        public bool EnableOverlap { get; set; }
        public double OverlapSeconds { get; set; }
        public bool FadeOutOnOverlap { get; set; }
        /// <summary>
        /// Marks settings edited for one stream, which RefreshMixingSettings leaves in place.
        /// </summary>
        public bool HasChanged { get; set; }
    }
}
