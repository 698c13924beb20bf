/*
 * A file browser item that is a file, carrying its file kind beside the base item's type, path and
 * name.
 */
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Explorer
{
    public class ShellExplorerFile : ShellExplorerItem
    {
        public ShellItemFileType FileType { get; set; }

        public ShellExplorerFile(ShellItemFileType fileType, ShellItemType type, string path, string friendlyName)
            : base(type, path, friendlyName)
        {
            FileType = fileType;
        }
    }
}
