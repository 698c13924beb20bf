namespace Salamandra.Engine.Domain.Cartwall
{
    /// <summary>
    /// A group of cartwall audios (at most CartwallManager.MaxAudiosInGroup).
    /// </summary>
    public class CartwallGroup : BaseRecord
    {
        public string Name { get; set; }
        public List<CartwallAudio> Audios { get; set; }

        public CartwallGroup()
        {
            Name = string.Empty;
            Audios = new List<CartwallAudio>();
        }
    }
}
