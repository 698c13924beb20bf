namespace Salamandra.Engine.Domain
{
    /// <summary>
    /// Saved to blacklist_info.json by BlacklistInfoLoader.
    /// </summary>
    public class BlacklistInfo
    {
        public BlacklistInfo()
        {
        }
    }
}
