namespace Salamandra.Audio.Models.Settings
{
    /// <summary>
    /// Mixing rules of one file type, used instead of the engine-wide settings.
    /// </summary>
    public class FileMixingInfo : BaseMixingInfo
    {
    }
}
