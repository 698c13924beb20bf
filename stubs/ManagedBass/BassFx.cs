// Stand-in for ManagedBass.Fx.BassFx (the BASS_FX add-on): only its version is read.
namespace ManagedBass.Fx
{
    public static class BassFx
    {
        public static Version Version { get; } = new(2, 4, 12, 6);
    }
}
