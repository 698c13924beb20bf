/*
 * Round-trips the two playlist formats through their loaders. An LST file has a count line and
 * then one line per entry: the duration in milliseconds, a tab, and the file. A ROT file has a
 * [playlist] section with fileN and lengthN keys, numberofentries and nextindex. The tests check
 * that loaded names and durations are right, that saving reproduces the source bytes, that the
 * file's encoding is kept, and which messages malformed input gives.
 */
using System.Text;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Services.Loaders.Playlists;
using Xunit;

namespace Salamandra.Tests.Engine;

public class PlaylistLoaderTests
{
    private readonly string _root = EngineTestFiles.NewTempFolder();

    [Fact]
    public void Lst_LoadsEntriesDurationsAndStreams_AndSavesTheSameContent()
    {
        var song = Path.Combine(_root, "Canção.mp3");
        // The "*180" suffix on the stream is removed from the loaded name but written back on
        // save. A duration of -1 means none. The pause file is kept as an ordinary entry.
        var source = EngineTestFiles.WriteLines(_root, "in.lst", "3", "180000\tRadio*180.stream", $"-1\t{song}", "5000\t30.pause");

        var entries = new LstPlaylistLoader().Load(source);

        Assert.Equal(new[] { "Radio.stream", song, "30.pause" }, entries.Select(x => x.Filename));
        // Friendly names drop the folder and the extension, except for the pause marker, which
        // keeps its full name.
        Assert.Equal(new[] { "Radio", "Canção", "30.pause" }, entries.Select(x => x.FriendlyName));
        // 180000 ms is three minutes, -1 becomes null, and 5000 ms is five seconds.
        Assert.Equal(new TimeSpan?[] { TimeSpan.FromMinutes(3), null, TimeSpan.FromSeconds(5) }, entries.Select(x => x.Duration));

        var copy = Path.Combine(_root, "out.lst");
        new LstPlaylistLoader().Save(copy, entries);
        // Equal bytes mean the save used Latin-1 and Environment.NewLine, like WriteLines, and
        // restored the "*180" suffix.
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
        // Saving leaves the entries as they were, so a second save writes the same file.
        new LstPlaylistLoader().Save(copy, entries);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
    }

    [Fact]
    public void Lst_SavedOverAUtf8FileWithBom_KeepsThatEncodingForNamesOutsideLatin1()
    {
        var file = Path.Combine(_root, "bom.lst");
        // An existing file that starts with a UTF-8 byte-order mark, holding a zero count.
        File.WriteAllText(file, "0", new UTF8Encoding(true));

        new LstPlaylistLoader().Save(file, new List<PlaylistEntryInfo> { new() { Filename = "/music/日本.mp3" } });

        // The file still starts with the UTF-8 mark, so a name with characters outside Latin-1 is
        // stored and read back unchanged.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(file)[..3]);
        Assert.Equal("/music/日本.mp3", new LstPlaylistLoader().Load(file)[0].Filename);
    }

    [Theory]
    [InlineData("x|1000\ta.mp3", "Entries count not found.")]
    [InlineData("1|1000 a.mp3", "Invalid entry.")]
    [InlineData("1|abc\ta.mp3", "Invalid track duration.")]
    [InlineData("2|1000\ta.mp3", "Track count is different than expected.")]
    public void Lst_MalformedFile_IsRefusedWithItsMessage(string content, string message)
    {
        // '|' splits each row into file lines: a non-numeric count, a space instead of a tab, a
        // non-numeric duration, and a count of 2 with only one entry.
        var file = EngineTestFiles.WriteLines(_root, "bad.lst", content.Split('|'));

        var ex = Assert.Throws<PlaylistLoaderException>(() => new LstPlaylistLoader().Load(file));
        Assert.Equal(message, ex.Message);
    }

    [Fact]
    public void Rot_LoadsEntriesWithEqualsSignsAndNextIndex_AndSavesThemBack()
    {
        // The leading empty line and the '=' signs inside the address are part of the source that
        // the save must reproduce.
        var source = EngineTestFiles.WriteLines(_root, "in.rot", "", "[playlist]",
            "file0=http://host/listen?id=7&b=2*0.stream", "length0=-1",
            "file1=/music/a.mp3", "length1=1500",
            "numberofentries=2", "nextindex=1");

        var loader = new RotPlaylistLoader();
        var entries = loader.Load(source);

        Assert.Equal(1, loader.NextIndex);
        // The value is split only at the first '=', so the query's own '=' signs survive. The "*0"
        // suffix is removed.
        Assert.Equal("http://host/listen?id=7&b=2.stream", entries[0].Filename);
        Assert.Equal(("a", TimeSpan.FromMilliseconds(1500)), (entries[1].FriendlyName, entries[1].Duration!.Value));

        var copy = Path.Combine(_root, "out.rot");
        // The index is set on the saver, which writes it back; the byte comparison also covers the
        // empty line and the "*0" suffix.
        var saver = new RotPlaylistLoader { NextIndex = 1 };
        saver.Save(copy, entries);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));

        saver.NextIndex = 2;
        // Two entries allow indexes 0 and 1 only, so 2 is refused. The next assert shows that the
        // failed save left the entry name as it was.
        Assert.Equal("Next index is out of range.", Assert.Throws<PlaylistLoaderException>(() => saver.Save(copy, entries)).Message);
        Assert.Equal("http://host/listen?id=7&b=2.stream", entries[0].Filename);
    }
}
