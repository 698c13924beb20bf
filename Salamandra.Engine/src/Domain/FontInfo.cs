namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// A font chosen for a control: family name, style and weight names (as WPF's converters
    /// write them, e.g. "Italic", "Bold") and size.
    /// </summary>
    public class FontInfo
    {
        public string FontFamily { get; set; } = string.Empty;
        public string FontStyle { get; set; } = "Normal";
        public string FontWeight { get; set; } = "Normal";
        public double FontSize { get; set; }
    }
}
