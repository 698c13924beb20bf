namespace Salamandra.Engine.Domain.Settings
{
    public class ShellExplorerSettings
    {
        /// <summary>
        /// The file browser's favourite folders, listed beside the drives.
        /// </summary>
        public List<string> FavoritePaths { get; set; }

        public ShellExplorerSettings()
        {
            FavoritePaths = new List<string>();
        }
    }
}
