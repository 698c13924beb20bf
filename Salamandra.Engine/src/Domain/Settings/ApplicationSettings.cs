/*
 * Gathers every settings section into one root object and builds each section in the constructor,
 * so none is null before JSON is read in. Auxiliary player types each get their own
 * PlayerSettings, kept in a dictionary keyed by type. All other player types share the single
 * PlayerSettings property. GetPlayerSettingsForType chooses between the two using IsAuxPlayer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Domain.Settings;

public class ApplicationSettings : INotifyPropertyChanged
{
	public string CurrentVersion { get; set; }
	public GeneralSettings GeneralSettings { get; set; }
	public DeviceSettings DeviceSettings { get; set; }
	public PlayerSettings PlayerSettings { get; set; }

	/// <summary>
	/// With Reuse, Json.NET fills the dictionary the constructor already built instead of replacing
	/// it. Aux entries missing from the JSON therefore keep their default PlayerSettings.
	/// </summary>
	[JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Reuse)]
	public Dictionary<AudioPlayerType, PlayerSettings> AuxPlayerSettings { get; set; }
	
	public ScheduledEventSettings ScheduledEventSettings { get; set; }
	public CartwallSettings CartwallSettings { get; set; }
	public SweeperSettings SweeperSettings { get; set; }
	public LoggingSettings LoggingSettings { get; set; }
    public SoundSettings SoundSettings { get; set; }
    public MixingSettings MixingSettings { get; set; }
    public FileTypeSettings FileTypeSettings { get; set; }
    public VisualSettings VisualSettings { get; set; }
    public SecuritySettings SecuritySettings { get; set; }
	public NowPlayingSettings NowPlayingSettings { get; set; }
	public ShellExplorerSettings ShellExplorerSettings { get; set; }
	public UpdateCheckSettings UpdateCheckSettings { get; set; }
	public WeatherDataSettings WeatherDataSettings { get; set; }

	public event PropertyChangedEventHandler? PropertyChanged;

	public ApplicationSettings()
	{
		CurrentVersion = string.Empty;
		GeneralSettings = new GeneralSettings();
		DeviceSettings = new DeviceSettings();
		PlayerSettings = new PlayerSettings();
		ScheduledEventSettings = new ScheduledEventSettings();
		CartwallSettings = new CartwallSettings();
		SweeperSettings = new SweeperSettings();
		LoggingSettings = new LoggingSettings();
		MixingSettings = new MixingSettings();
		SoundSettings = new SoundSettings();
		FileTypeSettings = new FileTypeSettings();
		VisualSettings = new VisualSettings();
		SecuritySettings = new SecuritySettings();
		NowPlayingSettings = new NowPlayingSettings();
		ShellExplorerSettings = new ShellExplorerSettings();
		UpdateCheckSettings = new UpdateCheckSettings();
		WeatherDataSettings = new WeatherDataSettings();

		AuxPlayerSettings = new Dictionary<AudioPlayerType, PlayerSettings>();
		// Adds one entry for each enum value that IsAuxPlayer accepts. This is the same test
		// GetPlayerSettingsForType uses, so every aux type starts with a key.
		foreach (var type in Enum.GetValues<AudioPlayerType>().Where(x => x.IsAuxPlayer()))
		{
			AuxPlayerSettings.Add(type, new PlayerSettings());
		}
	}

	public PlayerSettings GetPlayerSettingsForType(AudioPlayerType audioPlayerType)
	{
		// Non-aux types resolve to the shared PlayerSettings. An aux type whose key was removed
		// from the dictionary makes the indexer throw KeyNotFoundException.
		return !audioPlayerType.IsAuxPlayer() ? PlayerSettings : AuxPlayerSettings[audioPlayerType];
	}
}
