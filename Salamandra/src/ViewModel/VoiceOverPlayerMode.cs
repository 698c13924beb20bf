namespace Salamandra.ViewModel
{
    /// <summary>
    /// How a voice-over player plays: over the player that started it, or as a cart of the cartwall
    /// (on the cart device, with the cartwall settings).
    /// </summary>
    public enum VoiceOverPlayerMode
    {
        VoiceOver,
        Cartwall
    }
}
