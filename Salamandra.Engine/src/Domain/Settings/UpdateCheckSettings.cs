namespace Salamandra.Engine.Domain.Settings
{
    public class UpdateCheckSettings
    {
        /// <summary>
        /// Address of the releases API the update check asks; empty means GitHub's own.
        /// </summary>
        public string ApiAddress { get; set; }

        public UpdateCheckSettings()
        {
            ApiAddress = string.Empty;
        }
    }
}
