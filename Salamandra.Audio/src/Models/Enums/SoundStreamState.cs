namespace Salamandra.Audio.Models.Enums
{
    /// <summary>
    /// Connection state of a web stream, held in WebSoundStream.StreamState.
    /// </summary>
    public enum SoundStreamState
    {
        Connecting,
        Playing,
        Disconnected,
        Ended
    }
}
