// Stand-in for the ManagedBass wrapper of the BASS audio library: the enums, structs and delegates that the
// audio code uses (values as in BASS). No native library and no sound card are involved.
namespace ManagedBass
{
    public delegate void SyncProcedure(int Handle, int Channel, int Data, IntPtr User);
    public delegate void DownloadProcedure(IntPtr Buffer, int Length, IntPtr User);
    public delegate bool RecordProcedure(int Handle, IntPtr Buffer, int Length, IntPtr User);

    public enum Configuration
    {
        PlaybackBufferLength = 0, UpdatePeriod = 1, NetBufferLength = 12, NetPreBuffer = 15, NetPlaylist = 21,
        IncludeDefaultDevice = 36, NetVerificationBytes = 52, CDFreeOld = 66048
    }

    [Flags]
    public enum DeviceInitFlags { Default = 0 }

    public enum Errors
    {
        OK = 0, FileOpen = 2, Handle = 5, Init = 8, Already = 14, Parameter = 20, Device = 23, NotAvailable = 37,
        FileFormat = 41, Unknown = -1
    }

    [Flags]
    public enum SyncFlags
    {
        Position = 0, End = 2, Slided = 5, Stop = 14, DeviceFail = 14, Onetime = int.MinValue
    }

    public enum ChannelAttribute { Volume = 2 }

    public enum PositionFlags { Bytes = 0 }

    [Flags]
    public enum BassFlags
    {
        Default = 0, Float = 0x100, MixerChanPause = 0x20000, AutoFree = 0x40000, Decode = 0x200000,
        MixerChanDownMix = 0x400000
    }

    /// <summary>
    /// Holds only the name and three flags. ManagedBass's DeviceInfo also carries the driver and
    /// the device type.
    /// </summary>
    public struct DeviceInfo
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsDefault { get; set; }
        public bool IsInitialized { get; set; }
    }

    public struct PluginFormat
    {
        public string FileExtensions { get; set; }
    }

    public struct PluginInfo
    {
        public PluginFormat[] Formats { get; set; }
    }

    public struct ChannelInfo
    {
        public int Frequency { get; set; }
        public int Channels { get; set; }
        public BassFlags Flags { get; set; }
    }

    public class BassException : Exception
    {
        public BassException(Errors error) : base(error.ToString()) => ErrorCode = error;

        public Errors ErrorCode { get; }
    }
}
