namespace Salamandra.Engine.Domain.Settings
{
    public class SweeperSettings
    {
        /// <summary>
        /// The sweepers file (SweepersJsonLoader); blank until the program gives it its default.
        /// </summary>
        public string SweepersFilename { get; set; }

        public SweeperSettings()
        {
            SweepersFilename = string.Empty;
        }
    }
}
