namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// A font chosen for a control.
    /// </summary>
    public class FontInfo
    {
    }
}
