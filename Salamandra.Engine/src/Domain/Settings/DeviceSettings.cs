using Salamandra.Engine.Domain.Devices;

namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The output devices: main (main and aux players), cue (pre-listen and high-priority
    /// events) and cart. An unset device (-1) is the system default.
    /// </summary>
    public class DeviceSettings
    {
        public AudioDevice MainOutputDevice { get; set; }
        public AudioDevice CueOutputDevice { get; set; }
        public AudioDevice CartOutputDevice { get; set; }

        public DeviceSettings()
        {
            MainOutputDevice = new AudioDevice();
            CueOutputDevice = new AudioDevice();
            CartOutputDevice = new AudioDevice();
        }
    }
}
