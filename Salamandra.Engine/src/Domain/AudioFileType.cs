/*
 * Holds the settings for one kind of audio file: a name, an identifier with its IdentifierType and
 * IdentifierSearchType, a folder list, mixing info, and now-playing template options.
 * PropertyChanged.Fody weaves change notification into each auto-property, so bindings follow
 * edits. The class stores these values only and holds no logic of its own besides ToString.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using PropertyChanged;
using Salamandra.Audio.Models.Settings;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;

namespace Salamandra.Engine.Domain;

[AddINotifyPropertyChangedInterface]
public class AudioFileType : INotifyPropertyChanged
{
    #region Constructors

    /// <summary>
    /// Gives every reference-typed property a non-null value, so a freshly created type can be read
    /// without null checks; mixing info starts enabled and the custom now-playing template starts
    /// disabled.
    /// </summary>
    public AudioFileType()
    {
        Name = string.Empty;
        Identifier = string.Empty;
        IdentifierType = IdentifierType.Filename;
        Folders = new ObservableCollection<string>();
        IdentifierSearchType = IdentifierSearchType.IdentifierOrFolder;

        UseMixingInfo = true;
        FileMixingInfo = new FileMixingInfo();
        SpecialType = false;

        UseCustomNowPlayingTemplate = false;
        NowPlayingTemplateType = NowPlayingTemplateType.Default;
        NowPlayingTemplateFile = string.Empty;
        NowPlayingTemplateSettings = new NowPlayingTemplateSettings();
    }

    #endregion Constructors

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;

    #endregion Events

    #region Properties

    #region Name

    public string Name { get; set; }

    #endregion Name

    #region SpecialType

    public bool SpecialType { get; set; }

    #endregion SpecialType

    #region Identifier

    public string Identifier { get; set; }

    #endregion Identifier

    #region IdentifierType

    public IdentifierType IdentifierType { get; set; }

    #endregion IdentifierType

    #region Folders

    /// <summary>
    /// ObservableCollection raises its own change events when folders are added or removed;
    /// assigning a whole new collection instead raises PropertyChanged for Folders through the
    /// woven setter.
    /// </summary>
    public ObservableCollection<string> Folders { get; set; }

    #endregion Folders

    #region IdentifierSearchType

    public IdentifierSearchType IdentifierSearchType { get; set; }

    #endregion IdentifierSearchType

    public bool UseMixingInfo { get; set; }

    public FileMixingInfo FileMixingInfo { get; set; }

    public bool UseCustomNowPlayingTemplate { get; set; }

    public NowPlayingTemplateSettings NowPlayingTemplateSettings { get; set; }

    public NowPlayingTemplateType NowPlayingTemplateType { get; set; }

    public string NowPlayingTemplateFile { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Returns Name, which is empty until set, so any text built from an unnamed type is empty.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }

    #endregion Methods
}
