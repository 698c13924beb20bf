/*
 * Checks two services that move data between files and settings. NowPlayingService fills a
 * template from the track and its tags and writes it in a chosen encoding. WeatherUpdaterService
 * reads temperature and humidity out of an HTML page into WeatherDataSettings, rereading only a
 * file whose write time has changed.
 */
using System.Text;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Xunit;

namespace Salamandra.Tests.Services;

public class NowPlayingAndWeatherTests
{
    private readonly string _root = ServicesTestFiles.NewTempFolder();

    [Fact]
    public void ExportNowPlaying_WritesTemplateFilledFromTrackAndTags_InChosenEncoding()
    {
        var output = Path.Combine(_root, "nowplaying.txt");
        var service = new NowPlayingService(null!) { OutputFile = output, OutputFileEncoding = TextFileEncoding.UnicodeBigEndian };
        service.AddTokenizable(new AudioFileTrack { FriendlyName = "Queen - Bohemian Rhapsody" });
        service.AddTokenizable(new SongTagsInfo { Artist = "Queen", Title = "Bohemian Rhapsody", Year = 1975 });

        service.ExportNowPlaying(NowPlayingTemplateType.Default);
        var bytes = File.ReadAllBytes(output);
        // The BigEndianUnicode preamble is the two bytes FE FF, written ahead of the text.
        Assert.Equal(Encoding.BigEndianUnicode.GetPreamble(), bytes[..2]);
        // The Default template renders as the track's friendly name.
        Assert.Equal("Queen - Bohemian Rhapsody", Encoding.BigEndianUnicode.GetString(bytes[2..]));

        // Tokens between percent signs are filled from the added tags.
        service.ExportNowPlaying(NowPlayingTemplateType.Inline, "%title% (%year%) by %artist%");
        Assert.Equal("Bohemian Rhapsody (1975) by Queen", File.ReadAllText(output, Encoding.BigEndianUnicode));

        service.CleanUp();
        // CleanUp leaves the output file in place but empty.
        Assert.Equal(string.Empty, File.ReadAllText(output));
    }

    [Fact]
    public void UpdateWeather_ReadsBothScales_AndSkipsAnUnchangedFile()
    {
        var html = Path.Combine(_root, "weather.html");
        File.WriteAllText(html, "<html><br>Temperature: 70&deg;F / 21&deg;C<br>Humidity: 65%</html>");
        var settings = new WeatherDataSettings { WeatherFilePath = html, TemperatureScale = TemperatureScale.celsius };
        var service = new WeatherUpdaterService(settings, null!);

        service.UpdateWeather();
        // With celsius chosen, 21 comes from the °C value and 65 from the humidity.
        Assert.Equal((21, 65), (settings.Temperature, settings.Humidity));

        settings.TemperatureScale = TemperatureScale.fahrenheit;
        // Clearing LastUpdateTime alone does not force a reread: the file is unchanged, so the
        // celsius value stays.
        service.LastUpdateTime = DateTime.MinValue;
        service.UpdateWeather();
        Assert.Equal(21, settings.Temperature);

        // Moving the file's write time a minute ahead marks it as changed, and the fahrenheit
        // value 70 is read.
        File.SetLastWriteTime(html, DateTime.Now.AddMinutes(1));
        service.LastUpdateTime = DateTime.MinValue;
        service.UpdateWeather();
        Assert.Equal(70, settings.Temperature);
    }
}
