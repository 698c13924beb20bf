namespace Salamandra.Audio.Exceptions
{
    /// <summary>
    /// Carries only a message; no constructor takes an inner exception.
    /// </summary>
    public class SoundDeviceException : Exception
    {
        public SoundDeviceException(string message) : base(message)
        {
        }
    }
}
