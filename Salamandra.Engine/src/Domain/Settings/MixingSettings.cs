using Salamandra.Audio.Models.Settings;

namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The engine-wide fades and overlap, as the players hand them to their SoundEngine.
    /// </summary>
    public class MixingSettings : SoundMixingInfo
    {
    }
}
