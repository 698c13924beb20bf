/*
 * Holds the cartwall options as plain settable properties; the constructor starts them with an
 * empty filename, all three flags off, and a current group id of -1.
 */
namespace Salamandra.Engine.Domain.Settings
{
    public class CartwallSettings
    {
        public string CartwallFilename { get; set; }
        public bool AllowOneAtTime { get; set; }
        public bool AllowRepeatCart { get; set; }
        public bool StopWithFade { get; set; }
        public int CurrentGroupId { get; set; }

        public CartwallSettings()
        {
            CartwallFilename = string.Empty;
            AllowOneAtTime = false;
            AllowRepeatCart = false;
            StopWithFade = false;
            CurrentGroupId = -1;
        }
    }
}
