/*
 * Carries the tag fields read for one song file, plus the ArtistInferred and TitleInferred flags.
 * GetTokens turns a subset of those fields into placeholder-to-value pairs, and
 * PropertyChanged.Fody weaves change notification into the auto-properties so bound views update
 * when a tag is edited.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PropertyChanged;
using Salamandra.Engine.Services.Interfaces;

namespace Salamandra.Engine.Domain;

[AddINotifyPropertyChangedInterface]
public class SongTagsInfo : INotifyPropertyChanged, ITokenizable
{
    #region Constructors

    /// <summary>
    /// Strings start empty and numbers at zero; CoverArt is the only property the constructor
    /// leaves unassigned, so it stays null until set.
    /// </summary>
    public SongTagsInfo()
    {
        Filename = string.Empty;
        Artist = string.Empty;
        Title = string.Empty;
        Album = string.Empty;
        Track = 0;
        Year = 0;
        Genre = string.Empty;
        Composer = string.Empty;
        Comment = string.Empty;
        Length = 0f;
        ArtistInferred = false;
        TitleInferred = false;
    }

    #endregion Constructors

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Properties

    #region Filename

    public string Filename { get; set; }

    #endregion Filename

    #region Length

    public double Length { get; set; }

    #endregion Length

    #region Artist

    public string Artist { get; set; }

    #endregion Artist

    #region ArtistInferred

    public bool ArtistInferred { get; set; }

    #endregion ArtistInferred

    #region Title

    public string Title { get; set; }

    #endregion Title

    #region TitleInferred

    public bool TitleInferred { get; set; }

    #endregion TitleInferred

    #region Album

    public string Album { get; set; }

    #endregion Album

    #region Track

    public int Track { get; set; }

    #endregion Track

    #region Year

    public int Year { get; set; }

    #endregion Year

    #region Genre

    public string Genre { get; set; }

    #endregion Genre

    #region Composer

    public string Composer { get; set; }

    #endregion Composer

    #region Comment

    public string Comment { get; set; }

    #endregion Comment

    #region CoverArt

    public byte[] CoverArt { get; set; }

    #endregion CoverArt

    #endregion Properties

    #region Methods

    /// <summary>
    /// Returns a fresh dictionary of seven placeholders; Filename, Length, Composer, CoverArt and
    /// the inferred flags have no token. Track and Year are converted with ToString, so an untagged
    /// song gives "0" for both, e.g. %year% maps to "0" rather than to an empty string.
    /// </summary>
    public Dictionary<string, string> GetTokens()
    {
        return new Dictionary<string, string>
        {
            { "%artist%", Artist },
            { "%title%", Title },
            { "%album%", Album },
            { "%track%", Track.ToString() },
            { "%year%", Year.ToString() },
            { "%genre%", Genre },
            { "%comment%", Comment }
        };
    }

    #endregion Methods
}
