namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// The player log: whether it is written and the folder its files go to.
    /// </summary>
    public class LoggingSettings
    {
        public bool EnableLogging { get; set; }
        public string LoggingOutputPath { get; set; }

        public LoggingSettings()
        {
            EnableLogging = false;
            LoggingOutputPath = string.Empty;
        }
    }
}
