/*
 * Holds a window's maximised state, position and size. A new instance has -1 for each coordinate
 * and size and null for IsMaximized, rather than zero defaults.
 */
namespace Salamandra.Engine.Domain
{
    public class WindowLocationInfo
    {
        public bool? IsMaximized { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public WindowLocationInfo()
        {
            IsMaximized = null;
            Top = -1;
            Left = -1;
            Width = -1;
            Height = -1;
        }
    }
}
