namespace Salamandra.Audio.Events
{
    /// <summary>
    /// Signatures of the sound engine's stop, error and silence events.
    /// </summary>
    public delegate void OnSoundStopped(object sender, SoundStoppedEventArgs e);

    public delegate void OnSoundError(object sender, SoundErrorEventArgs e);

    public delegate void OnSoundSilenceDetected(object sender, SoundSilenceDetectedEventArgs e);
}
