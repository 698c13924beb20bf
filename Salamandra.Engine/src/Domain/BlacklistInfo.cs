namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// Saved to blacklist_info.json by BlacklistInfoLoader.
    /// </summary>
    public class BlacklistInfo
    {
        /// <summary>
        /// Files played recently, the newest last.
        /// </summary>
        public List<string> Filenames { get; set; }

        public BlacklistInfo()
        {
            Filenames = new List<string>();
        }
    }
}
