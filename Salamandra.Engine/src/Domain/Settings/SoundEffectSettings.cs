namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// Kept by SettingsService in its own file in the settings folder.
    /// </summary>
    public class SoundEffectSettings : BaseSettings
    {
        public const string DefaultFilename = "sound_effect_settings.json";

        public SoundEffectSettings() : base(DefaultFilename)
        {
        }
    }
}
