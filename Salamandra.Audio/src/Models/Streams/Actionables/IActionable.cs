namespace Salamandra.Audio.Models.Streams.Actionables
{
    /// <summary>
    /// A stream with actions due at wall-clock times, run by SoundEngine.UpdateTick.
    /// </summary>
    public interface IActionable
    {
        ActionsContainer ActionsContainer { get; }
    }
}
