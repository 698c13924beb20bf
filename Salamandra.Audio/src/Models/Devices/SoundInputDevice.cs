namespace Salamandra.Audio.Models.Devices
{
    /// <summary>
    /// Adds nothing to SoundDevice; the type alone marks an input.
    /// </summary>
    public class SoundInputDevice : SoundDevice
    {
        public SoundInputDevice(int id, string name, bool isDefault) : base(id, name, isDefault)
        {
        }
    }
}
