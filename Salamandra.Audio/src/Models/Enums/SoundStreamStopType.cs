namespace Salamandra.Audio.Models.Enums
{
    public enum SoundStreamStopType
    {
        /// <summary>Plays until stopped.</summary>
        None,
        /// <summary>Ends at its end time.</summary>
        StopOnTime
    }
}
