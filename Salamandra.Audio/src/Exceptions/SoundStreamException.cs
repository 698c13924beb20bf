namespace Salamandra.Audio.Exceptions
{
    /// <summary>
    /// FileSoundStream throws this when Bass cannot open the file.
    /// </summary>
    public class SoundStreamException : Exception
    {
        public SoundStreamException(string message) : base(message)
        {
        }
    }
}
