namespace Salamandra.Engine.Domain.Settings
{
    /// <summary>
    /// Options of one player (the main one, or an aux player in ApplicationSettings.AuxPlayerSettings).
    /// </summary>
    public class PlayerSettings
    {
        public bool EnableDeleteMode { get; set; }
        public bool KeepDeleteModeLastState { get; set; }

        public PlayerSettings()
        {
            EnableDeleteMode = false;
            KeepDeleteModeLastState = false;
        }
    }
}
