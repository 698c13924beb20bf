// Stand-in for ManagedBass.Bass (the BASS library) and the sound device: one default output device (beside
// BASS's "No sound" device 0) and one input device. Only the members the audio code calls.
using System.Diagnostics;

namespace ManagedBass
{
    public static class Bass
    {
        internal static readonly object Lock = new();
        internal static readonly Dictionary<int, Channel> Channels = new();
        private static int lastHandle, lastSync;
        private static readonly DeviceInfo[] outputs =
        {
            new() { Name = "No sound", IsEnabled = true },
            new() { Name = "Default", IsEnabled = true, IsDefault = true }
        };
        private static readonly DeviceInfo[] inputs = { new() { Name = "Line in", IsEnabled = true, IsDefault = true } };

        [ThreadStatic] private static Errors lastError;

        /// <summary>Error of the latest call on this thread, as in BASS.</summary>
        public static Errors LastError { get => lastError; private set => lastError = value; }

        public static int CurrentDevice { get; set; } = 1;

        internal static bool Fail(Errors error)
        {
            LastError = error;
            return false;
        }

        internal static T Fail<T>(Errors error, T value)
        {
            LastError = error;
            return value;
        }

        internal static T Ok<T>(T value)
        {
            LastError = Errors.OK;
            return value;
        }

        internal static Channel? Get(int handle)
        {
            if (Channels.TryGetValue(handle, out var channel)) return Ok(channel);
            Fail(Errors.Handle);
            return null;
        }

        internal static int Add(Channel channel)
        {
            channel.Handle = ++lastHandle;
            Channels[channel.Handle] = channel;
            return Ok(channel.Handle);
        }

        internal static void Free(Channel channel)
        {
            Channels.Remove(channel.Handle);
            channel.Mixer?.Sources.Remove(channel);
            channel.Mixer = null;
            channel.Sources.ForEach(x => x.Mixer = null);
            channel.Decoder?.Dispose();
            channel.Input?.Dispose();
        }

        public static bool GetDeviceInfo(int Device, out DeviceInfo Info)
        {
            lock (Lock)
            {
                var valid = Device >= 0 && Device < outputs.Length;
                Info = valid ? outputs[Device] : default;
                return valid ? Ok(true) : Fail(Errors.Device);
            }
        }

        public static DeviceInfo GetDeviceInfo(int Device) => GetDeviceInfo(Device, out var info) ? info : throw new BassException(LastError);

        public static bool RecordGetDeviceInfo(int Device, out DeviceInfo Info)
        {
            lock (Lock)
            {
                var valid = Device >= 0 && Device < inputs.Length;
                Info = valid ? inputs[Device] : default;
                return valid ? Ok(true) : Fail(Errors.Device);
            }
        }

        /// <summary>
        /// Both overloads ignore the option and value and return true, unlike BASS, which applies
        /// the setting and fails on an option it does not know.
        /// </summary>
        public static bool Configure(Configuration Option, int Value) => true;

        public static bool Configure(Configuration Option, bool Value) => true;

        /// <summary>
        /// No plugin ever loads in this stub: any file fails with FileFormat and gives 0, whereas
        /// BASS loads the add-on.
        /// </summary>
        public static int PluginLoad(string FilePath)
        {
            return Fail(Errors.FileFormat, 0);
        }

        public static PluginInfo PluginGetInfo(int Handle) => new() { Formats = Array.Empty<PluginFormat>() };

        public static bool Init(int Device = -1, int Frequency = 44100, DeviceInitFlags Flags = DeviceInitFlags.Default, IntPtr Win = default, IntPtr ClassID = default)
        {
            // Frequency and Flags are ignored here, while BASS uses them to set up the output;
            // only the initialised mark and CurrentDevice change.
            lock (Lock)
            {
                if (Device == -1) Device = 1;
                if (Device < 0 || Device >= outputs.Length) return Fail(Errors.Device);
                if (outputs[Device].IsInitialized) return Fail(Errors.Already);
                outputs[Device].IsInitialized = true;
                CurrentDevice = Device;
                return Ok(true);
            }
        }

        public static bool Free()
        {
            // Only the device's initialised mark is cleared and its channels stay in Channels,
            // whereas BASS frees all of the device's streams and samples.
            lock (Lock)
            {
                if (CurrentDevice < 0 || CurrentDevice >= outputs.Length || !outputs[CurrentDevice].IsInitialized) return Fail(Errors.Init);
                outputs[CurrentDevice].IsInitialized = false;
                return Ok(true);
            }
        }

        public static bool RecordInit(int Device = -1)
        {
            lock (Lock)
            {
                if (Device == -1) Device = 0;
                if (Device < 0 || Device >= inputs.Length) return Fail(Errors.Device);
                if (inputs[Device].IsInitialized) return Fail(Errors.Already);
                inputs[Device].IsInitialized = true;
                return Ok(true);
            }
        }

        /// <summary>Records silence: the input device has no signal.</summary>
        public static int RecordStart(int Frequency, int Channels, BassFlags Flags, RecordProcedure? Procedure, IntPtr User = default)
        {
            lock (Lock)
            {
                if (!inputs.Any(x => x.IsInitialized)) return Fail(Errors.Init, 0);
                return Add(new Channel { Rate = Frequency, Channels = Channels, BytesPerSample = Flags.HasFlag(BassFlags.Float) ? 4 : 2 });
            }
        }

        public static int CreateStream(string File, long Offset = 0, long Length = 0, BassFlags Flags = BassFlags.Default)
        {
            Channel channel;
            try
            {
                var input = System.IO.File.OpenRead(File);
                try { channel = Decoders.Open(input, Path.GetExtension(File)); }
                catch { input.Dispose(); throw; }
            }
            catch (IOException) { return Fail(Errors.FileOpen, 0); }
            catch (Exception) { return Fail(Errors.FileFormat, 0); }
            return Create(channel, Flags);
        }

        public static int CreateStream(string Url, int Offset, BassFlags Flags, DownloadProcedure? Procedure, IntPtr User = default)
        {
            // Offset, Procedure and User are ignored, so the caller's procedure never receives the
            // downloaded data as it would in BASS.
            Channel channel;
            try { channel = Decoders.OpenUrl(Url); }
            catch (Exception) { return Fail(Errors.FileOpen, 0); }
            return Create(channel, Flags);
        }

        private static int Create(Channel channel, BassFlags flags)
        {
            channel.BytesPerSample = flags.HasFlag(BassFlags.Float) ? 4 : 2;
            lock (Lock) return Add(channel);
        }

        public static bool StreamFree(int Handle)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return false;
                Free(channel);
                return true;
            }
        }

        public static bool ChannelGetInfo(int Handle, out ChannelInfo Info)
        {
            lock (Lock)
            {
                var channel = Get(Handle);
                Info = channel == null ? default : new ChannelInfo { Frequency = channel.Rate, Channels = channel.Channels };
                return channel != null;
            }
        }

        public static bool ChannelSetDevice(int Handle, int Device)
        {
            lock (Lock)
            {
                // The channel is not moved and nothing changes, whereas BASS moves the channel to
                // the given device.
                if (Get(Handle) == null) return false;
                return Device >= 0 && Device < outputs.Length && outputs[Device].IsInitialized ? Ok(true) : Fail(Errors.Device);
            }
        }

        public static bool ChannelPlay(int Handle, bool Restart = false)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return false;
                if (!channel.Playing || Restart)
                {
                    channel.StartTicks = Stopwatch.GetTimestamp();
                    channel.Rendered = 0;
                }
                channel.Playing = true;
                Channel.StartClock();
                return true;
            }
        }

        public static bool ChannelStop(int Handle)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return false;
                channel.Playing = false;
                channel.PeakLeft = channel.PeakRight = 0;
                return true;
            }
        }

        public static bool ChannelSetAttribute(int Handle, ChannelAttribute Attribute, float Value)
        {
            lock (Lock)
            {
                // Attribute is ignored, so any attribute sets the volume and cancels a running
                // slide, whereas BASS sets only the named attribute.
                if (Get(Handle) is not { } channel) return false;
                channel.Volume = Value;
                channel.Slide = null;
                return true;
            }
        }

        /// <summary>Linear ramp from the current value; the channel's Slided syncs fire when it ends.</summary>
        public static bool ChannelSlideAttribute(int Handle, ChannelAttribute Attribute, float Value, int Time, bool Logarithmic = false)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return false;
                channel.Slide = (channel.Volume, Value, Time, Stopwatch.GetTimestamp());
                return true;
            }
        }

        public static int ChannelSetSync(int Handle, SyncFlags Type, long Parameter, SyncProcedure Procedure, IntPtr User = default)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return 0;
                var sync = new Sync(++lastSync, Type, Parameter, Procedure, User);
                channel.Syncs.Add(sync);
                return sync.Id;
            }
        }

        public static bool ChannelRemoveSync(int Handle, int Sync)
        {
            lock (Lock)
                return Get(Handle) is { } channel && channel.Syncs.RemoveAll(x => x.Id == Sync) > 0;
        }

        public static long ChannelGetLength(int Handle, PositionFlags Mode = PositionFlags.Bytes)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel) return -1;
                return channel.Frames < 0 ? Fail(Errors.NotAvailable, -1L) : channel.Bytes(channel.Frames);
            }
        }

        public static double ChannelBytes2Seconds(int Handle, long Position)
        {
            lock (Lock)
            {
                if (Get(Handle) is not { } channel || Position < 0) return -1;
                return Position / (double)channel.Bytes(channel.Rate);
            }
        }

        public static long ChannelSeconds2Bytes(int Handle, double Position)
        {
            lock (Lock)
                return Get(Handle) is { } channel ? channel.Bytes((long)Math.Round(Position * channel.Rate)) : -1;
        }

        /// <summary>Peak of the last block the clock played, 0..32768 (-1 for a bad handle).</summary>
        public static int ChannelGetLevelLeft(int Handle)
        {
            lock (Lock)
                return Get(Handle)?.PeakLeft ?? -1;
        }

        public static int ChannelGetLevelRight(int Handle)
        {
            lock (Lock)
                return Get(Handle)?.PeakRight ?? -1;
        }
    }
}
