using System.Collections.Generic;
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Settings
{
    public class SoundSettings
    {
        public Dictionary<TalkOverParameterType, TalkOverParameter> TalkOverParameters { get; set; }

        /// <summary>
        /// How long a voice-over (or cart) stopped with fade takes to fade out.
        /// </summary>
        public double VoiceOverStopWithFadeSeconds { get; set; }

        /// <summary>
        /// Every talk-over kind starts with the default parameters, so a lookup by kind finds one.
        /// </summary>
        public SoundSettings()
        {
            TalkOverParameters = new Dictionary<TalkOverParameterType, TalkOverParameter>();
            VoiceOverStopWithFadeSeconds = 1;
            foreach (var type in Enum.GetValues<TalkOverParameterType>())
            {
                TalkOverParameters.Add(type, new TalkOverParameter());
            }
        }
    }
}
