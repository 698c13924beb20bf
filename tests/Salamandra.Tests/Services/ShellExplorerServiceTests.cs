/*
 * Lists a folder with ShellExplorerService and searches it, filtered by SupportedFiles. The
 * listing gives folders first in name order, then supported files; notes.txt is left out because
 * .txt is not in the list. Searches reach into the subfolder and match file names or artist and
 * title tags, with 'abba' finding the Abba tag.
 */
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Services;

public class ShellExplorerServiceTests
{
    [Fact]
    public async Task ExplorePath_ListsFoldersAndSupportedFiles_AndSearchFindsByNameArtistTitle()
    {
        var root = ServicesTestFiles.NewTempFolder();
        var sub = Directory.CreateDirectory(Path.Combine(root, "sub")).FullName;
        Directory.CreateDirectory(Path.Combine(root, "empty"));
        ServicesTestFiles.WriteWav(root, "one.wav", "Queen", "Bohemian");
        ServicesTestFiles.WriteWav(sub, "deep.wav", "Abba", "Waterloo");
        File.WriteAllText(Path.Combine(root, "list.lst"), "0");
        File.WriteAllText(Path.Combine(root, "notes.txt"), "x");
        var service = new ShellExplorerService { SupportedFiles = new List<string> { ".wav", ".lst" } };

        await service.ExplorePath(root);
        Assert.Equal(new[] { "Folder:empty", "Folder:sub", "File:list.lst", "File:one.wav" },
            service.Items.Select(x => $"{x.Type}:{x.FriendlyName}"));

        async Task<string> Find(string term, ShellSearchField field)
        {
            await service.SearchFiles(term, field);
            return string.Join(",", service.Items.Select(x => x.FriendlyName));
        }

        // The name search covers the subfolder, so deep.wav is found beside one.wav, and list.lst
        // does not match .wav.
        Assert.Equal("deep.wav,one.wav", await Find(".wav", ShellSearchField.FileName));
        Assert.Equal("deep.wav", await Find("abba", ShellSearchField.Artist));
        Assert.Equal("one.wav", await Find("Bohem", ShellSearchField.Title));
    }
}
