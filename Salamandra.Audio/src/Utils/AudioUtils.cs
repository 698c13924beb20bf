namespace Salamandra.Audio.Utils
{
    // Files import this namespace but use nothing from it. A namespace reaches other assemblies only through
    // a type, so this empty marker keeps their usings valid.
    internal static class NamespaceMarker
    {
    }
}
