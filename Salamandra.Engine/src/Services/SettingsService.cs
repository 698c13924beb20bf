/*
 * Keeps one settings object per settings type in a dictionary keyed by type, and moves them
 * between memory and JSON files in the application's settings folder. The constructor registers
 * the known types with default instances. Get and Set work by type, while SetRange and Load only
 * replace types already registered. Save and Load report errors through a ServiceOperationState
 * and the logger, and Set, SetRange and Load each raise SettingChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Settings;

namespace Salamandra.Engine.Services
{
    public class SettingsService
    {
        Dictionary<Type, BaseSettings>? Settings { get; set; }
        public LogManager? Logger { get; set; }

        public SettingsService(LogManager logger)
        {
            this.Logger = logger;
            this.Settings = new Dictionary<Type, BaseSettings>();
            // Only this type is registered here, and the registered set decides which files Save
            // writes and Load reads, and which types SetRange accepts.
            Settings.Add(typeof(SoundEffectSettings), new SoundEffectSettings());
        }

        public T Get<T>() where T : BaseSettings
        {
            // Throws KeyNotFoundException if T was never registered or set.
            return (T)Settings![typeof(T)];
        }

        public void Set<T>(T setting) where T : BaseSettings
        {
            // Unlike SetRange, this also adds a type that is not yet registered, keyed by the
            // static type T.
            Settings![typeof(T)] = setting;
            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetRange(IEnumerable<BaseSettings> settings)
        {
            foreach(var setting in settings)
            {
                // Unregistered types are skipped silently, and the event below still fires once
                // even if nothing was replaced.
                if (Settings!.ContainsKey(setting.GetType()))
                {
                    Settings[setting.GetType()] = setting;
                }
            }

            SettingChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? SettingChanged;

        public ServiceOperationState Save()
        {
            ServiceOperationState state = new ServiceOperationState();

            // A failing file does not stop the rest, and the state keeps only the last error.
            foreach (var settings in Settings!.Values)
            {
                try
                {
                    string path = Path.Combine(ApplicationManager.Instance.SettingsPath, settings.Filename);
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(settings, Common.Utils.JsonUtils.SerializerSettings);
                    File.WriteAllText(path, json);
                }
                catch (Exception ex)
                {
                    state.Success = false;
                    state.Message = ex.Message;
                    state.Exception = ex;
                    Logger?.Error($"There was an error saving {settings.Filename}. {ex.Message}.", "Settings", ex);
                }
            }

            return state;
        }

        public ServiceOperationState Load()
        {
            ServiceOperationState state = new ServiceOperationState();

            // Files are read into this list first and applied to the dictionary in a second pass.
            List<Object> settings = new List<Object>();
            foreach (var setting in Settings!.Values)
            {
                string path = Path.Combine(ApplicationManager.Instance.SettingsPath, setting.Filename);
                Object? loadedSetting = null;
                // A missing file is not an error, and the current instance is kept.
                if (File.Exists(path))
                {
                    try
                    {
                        loadedSetting = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(path), setting.GetType(), Common.Utils.JsonUtils.SerializerSettings);
                    }
                    catch (Exception ex)
                    {
                        // Malformed or unreadable JSON replaces the current instance with a fresh
                        // default one, which needs a public parameterless constructor.
                        loadedSetting = Activator.CreateInstance(setting.GetType());
                        state.Success = false;
                        state.Message = ex.Message;
                        state.Exception = ex;
                        Logger?.Error($"There was an error loading {setting.Filename}. {ex.Message}.", "Settings", ex);
                    }

                    // Deserializing a file that holds only JSON null returns null, so the current
                    // instance stays.
                    if (loadedSetting != null)
                    {
                        settings.Add(loadedSetting);
                    }
                }
            }

            foreach(var loadedSetting in settings)
            {
                if (Settings.ContainsKey(loadedSetting.GetType()))
                {
                    Settings[loadedSetting.GetType()] = (BaseSettings)loadedSetting;
                }
            }

            SettingChanged?.Invoke(this, EventArgs.Empty);

            return state;
        }
    }
}
