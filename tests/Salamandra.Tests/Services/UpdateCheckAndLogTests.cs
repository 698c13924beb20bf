/*
 * Tests two engine services: the release lookup, run against a local releases server before and
 * after a latest release is set on it, and the file logger, checked by reading back the file it
 * wrote. The release service gets the server's address only through its settings object. The log
 * test reads the file path while the logger is open, then disposes it before reading the text.
 */
using ReleasesApi;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Services;

public class UpdateCheckAndLogTests
{
    [Fact]
    public async Task GetLatestReleaseName_ReturnsTheLatestRelease_OrNullWhenThereIsNone()
    {
        using var api = new ReleasesApiServer();
        var service = new GithubApiService(new UpdateCheckSettings { ApiAddress = api.BaseAddress });

        // With no release set on the server, the lookup is expected to yield null rather than
        // throw.
        Assert.Null(await service.GetLatestReleaseName());

        api.SetLatestRelease("valdevan", "SalamandraRadio", new ReleaseData
        {
            TagName = "v2.0", Name = "Version 2.0", Body = "Changes",
            AssetUrls = { "http://127.0.0.1/portable.zip", "http://127.0.0.1/setup.exe" }
        });
        var release = await service.GetLatestReleaseName();

        // The portable.zip asset is expected as DownloadUrl and setup.exe as DownloadInstallUrl,
        // next to the release's name and body.
        Assert.Equal(("Version 2.0", "Changes", "http://127.0.0.1/portable.zip", "http://127.0.0.1/setup.exe"),
            (release.Name, release.Body, release.DownloadUrl, release.DownloadInstallUrl));
    }

    [Fact]
    public void LogManager_WritesEntriesToTheFileItNames()
    {
        var folder = ServicesTestFiles.NewTempFolder();
        var logger = new LogManager(folder, "Test Log - ", false);
        logger.InitializeLog();
        logger.Information("Playback started", "Player");
        // The verbose entry must not reach the file, so verbose sits below the level this logger
        // keeps.
        logger.Verbose("Not kept", "Player");
        logger.Error("Device lost", "Device", new InvalidOperationException("no device"));
        var file = logger.LogFilePath;
        // Dispose comes before the file is read so that every entry written is in it.
        logger.Dispose();

        Assert.Equal(folder, Path.GetDirectoryName(file));
        Assert.StartsWith("Test Log - ", Path.GetFileName(file));
        var text = File.ReadAllText(file!);
        Assert.Contains("[INF] [Player] Playback started", text);
        Assert.Contains("[ERR] [Device] Device lost", text);
        // The exception's message is written along with the error entry.
        Assert.Contains("no device", text);
        Assert.DoesNotContain("Not kept", text);
    }
}
