/*
 * Checks that the time, temperature and humidity announcement tracks choose their clips from a
 * folder of empty files: the time track from the clock under each hour format and filename scheme,
 * the other two from set weather values. Clips are created with Touch before RefreshFile, because
 * the asserts read Filenames as that refresh left them.
 */
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks.Announcements;
using Xunit;

namespace Salamandra.Tests.Engine;

public class AnnouncementTests
{
    /// <summary>
    /// xUnit builds a new instance for each test case, so every theory row gets its own folder and
    /// no clips from another row.
    /// </summary>
    private readonly string _root = EngineTestFiles.NewTempFolder();

    [Theory]
    [InlineData(HourFormatType.TwentyFourHours, TimeAnnouncementFilenameType.SingleFile)]
    [InlineData(HourFormatType.TwelveHours, TimeAnnouncementFilenameType.SingleFile)]
    [InlineData(HourFormatType.TwentyFourHours, TimeAnnouncementFilenameType.SplitFile)]
    [InlineData(HourFormatType.TwelveHours, TimeAnnouncementFilenameType.SplitFile)]
    public void TimeAnnouncement_PicksTheClipsOfTheCurrentTime(HourFormatType hourFormat, TimeAnnouncementFilenameType filenameType)
    {
        var track = new TimeAnnouncementTrack { AudiosDirectory = _root, HourFormatType = hourFormat, FilenameType = filenameType };
        string[] expected;
        DateTime now;
        do
        {
            // Clips for the current minute; a refresh across a minute change is done again.
            now = DateTime.Now;
            // In twelve-hour mode "hh" turns 15:07 into "03", but hours 0 and 12 use "HH" and give
            // "00" and "12"; in twenty-four-hour mode 15:07 gives "15".
            var hour = hourFormat == HourFormatType.TwelveHours && now.Hour != 0 && now.Hour != 12 ? now.ToString("hh") : now.ToString("HH");
            // With one file per time, 15:07 in twenty-four-hour mode expects "1507". With split
            // files it expects "HRS15" then "MIN07", and on the hour a single "HRS15_O" clip. The
            // jingle always comes first.
            expected = filenameType == TimeAnnouncementFilenameType.SingleFile
                ? new[] { "TIME_JINGLE", hour + now.ToString("mm") }
                : now.Minute == 0 ? new[] { "TIME_JINGLE", $"HRS{hour}_O" } : new[] { "TIME_JINGLE", "HRS" + hour, "MIN" + now.ToString("mm") };
            // HRS99.wav matches no time, so the exact equality below shows that other clips in the
            // folder are not added.
            EngineTestFiles.Touch(_root, expected.Select(x => x + ".wav").Append("HRS99.wav").ToArray());

            track.RefreshFile();
        } while (now.Minute != DateTime.Now.Minute);

        // The expected names were computed for the same minute as the refresh, because the loop
        // runs again whenever the minute changed in between.
        Assert.Equal(expected, track.Filenames.Select(x => x.FriendlyName));
        // After a refresh no clip has been taken yet, so the index is -1.
        Assert.Equal(-1, track.CurrentFileIndex);
    }

    [Fact]
    public void TemperatureAndHumidity_PickTheClipsOfTheWeatherValues()
    {
        // Each clip uses a different extension, so the three tracks accept mp3, ogg and wav files
        // alike.
        EngineTestFiles.Touch(_root, "TMPN-005.mp3", "TMP005.mp3", "TEMPERATURE_JINGLE.ogg", "HUM065.wav", "HUM066.wav");
        var weather = new WeatherDataSettings { Temperature = -5, Humidity = 65 };

        // A temperature of -5 must select TMPN-005 and not TMP005. The sign picks the prefix, and
        // the magnitude is padded to three digits.
        var temperature = new TemperatureAnnouncementTrack { AudiosDirectory = _root, Temperature = weather.Temperature };
        temperature.RefreshFile();
        var humidity = new HumidityAnnouncementTrack { AudiosDirectory = _root, Humidity = weather.Humidity };
        humidity.RefreshFile();

        Assert.Equal(new[] { "TEMPERATURE_JINGLE", "TMPN-005" }, temperature.Filenames.Select(x => x.FriendlyName));
        // Only HUM065 is chosen: HUM066 is one step off, and no humidity jingle exists in the
        // folder.
        Assert.Equal(new[] { "HUM065" }, humidity.Filenames.Select(x => x.FriendlyName));
        // GetFile returns the clip's full path, with its folder and extension.
        Assert.Equal(Path.Combine(_root, "HUM065.wav"), humidity.GetFile().Filename);
    }
}
