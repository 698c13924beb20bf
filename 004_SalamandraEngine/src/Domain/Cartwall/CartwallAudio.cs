namespace Salamandra.Engine.Domain.Cartwall
{
    /// <summary>
    /// One cart of a cartwall group.
    /// </summary>
    public class CartwallAudio : BaseRecord
    {
        public CartwallAudio()
        {
        }
    }
}
