using System.ComponentModel;
using PropertyChanged;

namespace Salamandra.Engine.Domain;

/// <summary>
/// Voice-over ducking settings. Nothing here clamps the values, so anything outside the documented
/// ranges is stored as given.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class TalkOverParameter : INotifyPropertyChanged
{
    #region Constructors

    /// <summary>
    /// By default the music drops to 0.8 of its volume over 0.5 s and comes back over 1.2 s once
    /// the announcement ends.
    /// </summary>
    public TalkOverParameter()
    {
        TalkOverModifier = 0.8f;
        TalkOverFadeOutSeconds = 0.5d;
        TalkOverFadeInSeconds = 1.2f;
    }

    #endregion Constructors

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Properties

    #region TalkOverModifier

    /// <summary>
    ///     In a scale from 0-1, how much should the music volume be lowered when the announcement is playing. 0 - Silence the
    ///     music. 1 - Don't lower the volume
    /// </summary>
    public float TalkOverModifier { get; set; }

    #endregion TalkOverModifier

    #region TalkOverFadeOutSeconds

    /// <summary>
    ///     Time it takes for the music to lower it's volume
    /// </summary>
    public double TalkOverFadeOutSeconds { get; set; }

    #endregion TalkOverFadeOutSeconds

    #region TalkOverFadeInSeconds

    /// <summary>
    ///     Time it takes for the music to regain it's volume after the announcement has played
    /// </summary>
    public double TalkOverFadeInSeconds { get; set; }

    #endregion TalkOverFadeInSeconds

    #endregion Properties
}
