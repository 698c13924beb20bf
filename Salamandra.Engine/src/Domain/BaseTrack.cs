/*
 * Base for playable tracks: keeps an id, display names, an optional duration and two sweeper
 * flags, and leaves HasTrackFinished to each subclass. It exposes its friendly name both as a
 * replacement token and as its string form, and PropertyChanged.Fody weaves change notification
 * into the auto-properties through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using PropertyChanged;
using Salamandra.Engine.Services.Interfaces;

namespace Salamandra.Engine.Domain;

[AddINotifyPropertyChangedInterface]
public abstract class BaseTrack : INotifyPropertyChanged, ITokenizable
{
    #region Constructors

    public BaseTrack()
    {
        TrackId = 0;
        FriendlyName = string.Empty;
        ListFriendlyName = string.Empty;
        // Null means no duration has been set; a zero TimeSpan would be a real value.
        Duration = null;
        // HasCheckedSweeper starts false alongside ContainSweeper, so a false ContainSweeper on
        // its own does not mean the track was checked and found to have no sweeper.
        HasCheckedSweeper = false;
        ContainSweeper = false;
    }

    #endregion Constructors

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Properties

    #region HasTrackFinished

    public abstract bool HasTrackFinished { get; }

    #endregion HasTrackFinished

    #region TrackId

    public int TrackId { get; set; }

    #endregion TrackId

    #region FriendlyName

    public string FriendlyName { get; set; }

    #endregion FriendlyName

    #region ListFriendlyName

    public string ListFriendlyName { get; set; }

    #endregion ListFriendlyName

    #region Duration

    public TimeSpan? Duration { get; set; }

    #endregion Duration

    #region HasCheckedSweeper

    public bool HasCheckedSweeper { get; set; }

    #endregion HasCheckedSweeper

    #region ContainSweeper

    public bool ContainSweeper { get; set; }

    #endregion ContainSweeper

    #endregion Properties

    #region Methods

    /// <summary>
    /// Builds a new dictionary on each call with a single entry; with the default name the token
    /// maps to an empty string.
    /// </summary>
    public Dictionary<string, string> GetTokens() => new() { { "%friendlyname%", FriendlyName } };

    public override string ToString()
    {
        return FriendlyName;
    }

    /// <summary>
    /// Raises PropertyChanged; PropertyChanged.Fody calls it from the properties it weaves.
    /// </summary>
    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }

    #endregion Methods
}
