using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Explorer
{
    /// <summary>
    /// A drive, folder or file shown in the file browser.
    /// </summary>
    public class ShellExplorerItem
    {
        public ShellItemType Type { get; set; }
        public string Path { get; set; }
        public string FriendlyName { get; set; }

        public ShellExplorerItem(ShellItemType type, string path, string friendlyName)
        {
            Type = type;
            Path = path;
            FriendlyName = friendlyName;
        }

        public override string ToString()
        {
            return FriendlyName;
        }
    }
}
