/*
 * Checks settings persistence on two levels. SettingsLoader<ApplicationSettings> reads and writes
 * one JSON file. SettingsService saves and loads every kind of setting under
 * ApplicationManager.Instance.SettingsPath. A missing or broken file gives default values.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
using Xunit;

namespace Salamandra.Tests.Engine;

public class SettingsTests
{
    private readonly string _root = EngineTestFiles.NewTempFolder();

    [Fact]
    public void SettingsLoader_SavesAndLoadsApplicationSettings_MissingFileGivesDefaults()
    {
        var loader = new SettingsLoader<ApplicationSettings>(_root, "settings.json");
        // No file exists yet, so the defaults are returned, where the current cartwall group Id is
        // -1.
        Assert.Equal(-1, loader.LoadSettings().CartwallSettings.CurrentGroupId);

        var settings = new ApplicationSettings();
        settings.VisualSettings.Theme = ThemeType.Dark;
        settings.GeneralSettings.ViewLanguage = ViewLanguage.pt_BR;
        settings.AuxPlayerSettings[AudioPlayerType.AuxPlayer2].EnableDeleteMode = true;
        settings.FileTypeSettings.FileTypes.Add(new AudioFileType { Name = "Jingles", Identifier = "jingle" });
        settings.WeatherDataSettings.TemperatureScale = TemperatureScale.fahrenheit;
        loader.SaveSettings(settings);

        var loaded = loader.LoadSettings();
        Assert.Equal(ThemeType.Dark, loaded.VisualSettings.Theme);
        // pt_BR was saved and Portuguese is expected, so the assert holds only if both enum names
        // share one value.
        Assert.Equal(ViewLanguage.Portuguese, loaded.GeneralSettings.ViewLanguage);
        Assert.True(loaded.GetPlayerSettingsForType(AudioPlayerType.AuxPlayer2).EnableDeleteMode);
        // After the round trip, the dictionary holds exactly four aux player entries.
        Assert.Equal(4, loaded.AuxPlayerSettings.Count);
        Assert.Equal("Jingles", Assert.Single(loaded.FileTypeSettings.FileTypes).Name);
        Assert.Equal(TemperatureScale.fahrenheit, loaded.WeatherDataSettings.TemperatureScale);
        // The default talk-over entry exists after load, though the test never set it.
        Assert.NotNull(loaded.SoundSettings.TalkOverParameters[TalkOverParameterType.Default]);
    }

    [Fact]
    public void SettingsService_SavesAndLoadsEachKind_BrokenFileGivesDefaultsAndFailure()
    {
        // The service builds its file paths from this shared path, so it is set before the service
        // is created.
        ApplicationManager.Instance.SettingsPath = _root;
        var file = Path.Combine(_root, SoundEffectSettings.DefaultFilename);
        var service = new SettingsService(null!);
        var changes = 0;
        service.SettingChanged += (_, _) => changes++;

        var saved = service.Save();
        Assert.True(saved.Success);
        Assert.True(File.Exists(file));

        var original = service.Get<SoundEffectSettings>();
        var loaded = service.Load();
        Assert.True(loaded.Success);
        // Load replaces the held instance rather than filling it in.
        Assert.NotSame(original, service.Get<SoundEffectSettings>());

        var before = service.Get<SoundEffectSettings>();
        File.WriteAllText(file, "{ broken");
        var broken = service.Load();
        Assert.False(broken.Success);
        Assert.NotNull(broken.Exception);
        // A failed load reports the exception but still replaces the settings, with defaults.
        Assert.NotSame(before, service.Get<SoundEffectSettings>());
        // The save and the two loads raise two SettingChanged events in all.
        Assert.Equal(2, changes);
    }
}
