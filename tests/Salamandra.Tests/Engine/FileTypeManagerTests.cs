/*
 * Checks how FileTypeManager maps a file path, a stream address or tag values to one of the
 * configured AudioFileType profiles. Profiles are tried in list order, and the result is null when
 * none fits. A profile can match by identifier in the file name or artist tag, by folder, or by
 * both. The folder placeholder is replaced by TimeAnnouncementFolderPath.
 */
using System.Collections.ObjectModel;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Engine;

public class FileTypeManagerTests
{
    [Fact]
    public void DetectFileType_PicksTheFirstProfileMatchingIdentifierAndOrFolder()
    {
        var sep = Path.DirectorySeparatorChar;
        // No search type is set here, and the asserts show that either the identifier or the
        // folder alone is enough.
        var jingles = new AudioFileType { Name = "Jingles", Identifier = "jingle", IdentifierType = IdentifierType.FileName, Folders = new ObservableCollection<string> { "{TIME_ANNOUNCEMENT_FOLDER}" } };
        var promos = new AudioFileType { Name = "Promos", Identifier = "promo", IdentifierSearchType = IdentifierSearchType.IdentifierAndFolder, Folders = new ObservableCollection<string> { $"{sep}promos{sep}" } };
        var queen = new AudioFileType { Name = "Queen", Identifier = "queen", IdentifierType = IdentifierType.Artist };
        var manager = new FileTypeManager(new FileTypeSettings { FileTypes = { jingles, promos, queen } }) { TimeAnnouncementFolderPath = $"{sep}time{sep}" };

        // The name holds "JINGLE" in upper case, so the identifier match ignores case.
        Assert.Same(jingles, manager.DetectFileType($"{sep}music{sep}Station JINGLE 2.mp3"));
        // The name lacks the identifier, but the file sits in the time-announcement folder that
        // the placeholder stands for.
        Assert.Same(jingles, manager.DetectFileType($"{sep}time{sep}1530.mp3"));
        // For a web stream, the identifier is looked for in the address.
        Assert.Same(jingles, manager.DetectFileType("http://jingle.example/live", webStream: true));
        Assert.Same(promos, manager.DetectFileType($"{sep}promos{sep}promo 1.mp3", songTagsInfo: new SongTagsInfo()));
        // The promo profile needs both the identifier and its folder, so a promo outside that
        // folder matches nothing.
        Assert.Null(manager.DetectFileType($"{sep}music{sep}promo 2.mp3", songTagsInfo: new SongTagsInfo()));
        // This profile matches on the Artist tag, not the path.
        Assert.Same(queen, manager.DetectFileType($"{sep}music{sep}track.mp3", songTagsInfo: new SongTagsInfo { Artist = "Queen" }));
    }

    [Fact]
    public void DetectFileType_FolderTakesItsOwnFilesAndSubfolders_NotASiblingNamedAlike()
    {
        var sep = Path.DirectorySeparatorChar;
        var ads = new AudioFileType { Name = "Ads", Folders = new ObservableCollection<string> { $"{sep}radio{sep}ads" } };
        var manager = new FileTypeManager(new FileTypeSettings { FileTypes = { ads } });

        Assert.Same(ads, manager.DetectFileType($"{sep}radio{sep}ads{sep}x.wav"));
        Assert.Same(ads, manager.DetectFileType($"{sep}radio{sep}ads{sep}2024{sep}x.wav"));
        // The folder is given without a trailing separator, yet a sibling whose name begins the
        // same way does not match. Files and subfolders inside it do.
        Assert.Null(manager.DetectFileType($"{sep}radio{sep}ads-old{sep}x.wav"));
    }
}
