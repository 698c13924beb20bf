using System.Collections.Generic;
using System.Linq;
using Salamandra.Audio.Services;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain.Settings;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the sound processing window: the mixing settings (fades and overlap) edited on
    /// a copy, which Apply puts into the settings and hands to every sound engine.
    /// </summary>
    public class SoundProcessingViewModel
    {
        private readonly ApplicationSettings _applicationSettings;
        private readonly List<SoundEngine> _soundEngines;

        public MixingSettings MixingSettings { get; }

        public SoundProcessingViewModel(ApplicationSettings applicationSettings, IEnumerable<SoundEngine> soundEngines)
        {
            _applicationSettings = applicationSettings;
            _soundEngines = soundEngines.ToList();
            MixingSettings = applicationSettings.MixingSettings.DeepCopy();
        }

        /// <summary>
        /// Negative seconds count as zero. Streams already playing with the global settings take the
        /// new ones (SoundEngine.RefreshMixingSettings).
        /// </summary>
        public void Apply()
        {
            MixingSettings.FadeInSeconds = System.Math.Max(0, MixingSettings.FadeInSeconds);
            MixingSettings.FadeOutSeconds = System.Math.Max(0, MixingSettings.FadeOutSeconds);
            MixingSettings.OverlapSeconds = System.Math.Max(0, MixingSettings.OverlapSeconds);
            MixingSettings.FadeOnNextSeconds = System.Math.Max(0, MixingSettings.FadeOnNextSeconds);
            MixingSettings.FadeOnStopSeconds = System.Math.Max(0, MixingSettings.FadeOnStopSeconds);

            _applicationSettings.MixingSettings = MixingSettings.DeepCopy();

            foreach (var soundEngine in _soundEngines)
                soundEngine.RefreshMixingSettings(_applicationSettings.MixingSettings);
        }
    }
}
