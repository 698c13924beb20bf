namespace Salamandra.Audio.Models.Devices
{
    /// <summary>
    /// Adds nothing to SoundDevice; the type alone marks an output.
    /// </summary>
    public class SoundOutputDevice : SoundDevice
    {
        public SoundOutputDevice(int id, string name, bool isDefault) : base(id, name, isDefault)
        {
        }
    }
}
