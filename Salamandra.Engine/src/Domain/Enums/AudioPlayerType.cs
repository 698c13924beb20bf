namespace Salamandra.Engine.Domain.Enums;

/// <summary>
/// Which player a track, setting or device belongs to. The aux values key ApplicationSettings.AuxPlayerSettings.
/// </summary>
public enum AudioPlayerType
{
    MainPlayer,
    AuxPlayer1,
    AuxPlayer2,
    AuxPlayer3,
    AuxPlayer4,
    CustomCart,
    /// <summary>The pre-listen (cue) player.</summary>
    PreListen
}
