namespace Salamandra.Audio.Models.Devices
{
    /// <summary>
    /// A BASS device as listed by the engine: its index, name and whether it is the system default.
    /// </summary>
    public abstract class SoundDevice
    {
        protected SoundDevice(int id, string name, bool isDefault)
        {
            Id = id;
            Name = name;
            IsDefault = isDefault;
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsDefault { get; }

        public override string ToString() => Name;
    }
}
