namespace Salamandra.Engine.Domain.Cartwall
{
    /// <summary>
    /// A group of cartwall audios (at most CartwallManager.MaxAudiosInGroup).
    /// </summary>
    public class CartwallGroup : BaseRecord
    {
        public List<CartwallAudio> Audios { get; set; }

        public CartwallGroup()
        {
            Audios = new List<CartwallAudio>();
        }
    }
}
