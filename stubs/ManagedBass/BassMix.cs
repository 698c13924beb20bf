// Stand-in for ManagedBass.Mix.BassMix (the BASSmix add-on): mixers played by the stand-in's clock, and
// source channels inside them whose positions and syncs follow what the mixer has consumed.
namespace ManagedBass.Mix
{
    public static class BassMix
    {
        public static int CreateMixerStream(int Frequency, int Channels, BassFlags Flags)
        {
            var mixer = new Channel { IsMixer = true, Rate = Frequency, Channels = Channels, BytesPerSample = Flags.HasFlag(BassFlags.Float) ? 4 : 2 };
            lock (Bass.Lock) return Bass.Add(mixer);
        }

        public static bool MixerAddChannel(int Handle, int Channel, BassFlags Flags)
        {
            lock (Bass.Lock)
            {
                if (Bass.Get(Handle) is not { IsMixer: true } mixer || Bass.Get(Channel) is not { IsMixer: false } source) return Bass.Fail(Errors.Handle);
                if (source.Mixer != null) return Bass.Fail(Errors.Already);
                source.Mixer = mixer;
                source.Paused = Flags.HasFlag(BassFlags.MixerChanPause);
                source.AutoFree = Flags.HasFlag(BassFlags.AutoFree);
                mixer.Sources.Add(source);
                return true;
            }
        }

        public static bool MixerRemoveChannel(int Handle)
        {
            lock (Bass.Lock)
            {
                if (Bass.Get(Handle) is not { Mixer: not null } source) return Bass.Fail(Errors.Handle);
                source.Mixer.Sources.Remove(source);
                source.Mixer = null;
                return true;
            }
        }

        public static bool ChannelRemoveFlag(int Handle, BassFlags Flag)
        {
            lock (Bass.Lock)
            {
                if (Bass.Get(Handle) is not { } source) return false;
                if (Flag.HasFlag(BassFlags.MixerChanPause)) source.Paused = false;
                if (Flag.HasFlag(BassFlags.AutoFree)) source.AutoFree = false;
                return true;
            }
        }

        public static long ChannelGetPosition(int Handle, PositionFlags Mode = PositionFlags.Bytes, int Delay = 0)
        {
            // Mode and Delay are ignored, so a valid handle gives the bytes the mixer has
            // consumed, whereas BASSmix converts to the requested mode and takes the given delay
            // into account.
            lock (Bass.Lock)
                return Bass.Get(Handle) is { } source ? source.Bytes(source.Consumed) : -1;
        }

        public static int ChannelSetSync(int Handle, SyncFlags Type, long Parameter, SyncProcedure Procedure, IntPtr User = default)
            => Bass.ChannelSetSync(Handle, Type, Parameter, Procedure, User);

        public static bool ChannelRemoveSync(int Handle, int Sync) => Bass.ChannelRemoveSync(Handle, Sync);
    }
}
