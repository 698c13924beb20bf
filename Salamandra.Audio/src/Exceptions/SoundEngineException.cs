namespace Salamandra.Audio.Exceptions
{
    /// <summary>
    /// Message only; there is no constructor for wrapping another exception.
    /// </summary>
    public class SoundEngineException : Exception
    {
        public SoundEngineException(string message) : base(message)
        {
        }
    }
}
