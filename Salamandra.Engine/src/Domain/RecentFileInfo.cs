/*
 * A recently opened file and when it was last opened; MinValue means never set.
 */
namespace Salamandra.Engine.Domain
{
    public class RecentFileInfo
    {
        public string Filename { get; set; }
        public DateTime LastOpenedDate { get; set; }

        public RecentFileInfo()
        {
            Filename = string.Empty;
            LastOpenedDate = DateTime.MinValue;
        }
    }
}
