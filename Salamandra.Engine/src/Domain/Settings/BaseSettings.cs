/*
 * Base for settings sections that carry a file name, which JsonIgnore keeps out of serialized
 * JSON.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace Salamandra.Engine.Domain.Settings;

public class BaseSettings : INotifyPropertyChanged
{
	[JsonIgnore] public string Filename { get; }

	public event PropertyChangedEventHandler? PropertyChanged;

	public BaseSettings(string filename)
	{
		Filename = filename;
	}
}
