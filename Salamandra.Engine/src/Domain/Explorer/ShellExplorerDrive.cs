/*
 * A file browser item that is a drive, carrying the drive's kind beside the base item's type, path
 * and name.
 */
using Salamandra.Engine.Domain.Enums;

namespace Salamandra.Engine.Domain.Explorer
{
    public class ShellExplorerDrive : ShellExplorerItem
    {
        public ShellItemDriveType DriveType { get; set; }

        public ShellExplorerDrive(ShellItemDriveType driveType, ShellItemType type, string path, string friendlyName)
            : base(type, path, friendlyName)
        {
            DriveType = driveType;
        }
    }
}
