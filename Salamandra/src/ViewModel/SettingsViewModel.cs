/*
 * Edits the application settings for the settings window on bindable copies. Loading reads the
 * general, visual, logging and now-playing sections into the properties and has the nested
 * SecurityViewModel load its part. Validate runs its checks in a fixed order and stops at the
 * first failure, showing the message through ShowWarning. When every check passes, including the
 * security ones, the private Apply writes all values back, applies security and saves everything
 * through the settings loader. SecurityViewModel shares the same ApplicationSettings instance and
 * reports its warnings through this class's ShowWarning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Strings;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the settings window. Loading copies the current settings into its fields;
    /// Validate checks them and, when they pass, writes them back and saves the settings file.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The live settings; only Apply writes to them.
        /// </summary>
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Used once, by Apply, to persist the settings.
        /// </summary>
        private readonly SettingsLoader<ApplicationSettings> _settingsLoader;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Shows a validation message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; }

        /// <summary>
        /// Built over applicationSettings.SecuritySettings, so its Apply changes the same object
        /// that Apply saves.
        /// </summary>
        public SecurityViewModel SecurityViewModel { get; }

        /// <summary>
        /// Item sources for the language, theme and encoding pickers.
        /// </summary>
        public List<ViewLanguage> Languages { get; }
        public List<ThemeType> Themes { get; }
        public List<TextFileEncoding> Encodings { get; }

        /// <summary>
        /// Its setter also raises DoNothingOnStartup's change every time, even when Set found no
        /// change, so both radio buttons refresh together.
        /// </summary>
        public bool OpenDefaultPlaylistOnStartup
        {
            get => openDefaultPlaylistOnStartup;
            set
            {
                Set(ref openDefaultPlaylistOnStartup, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DoNothingOnStartup)));
            }
        }
        private bool openDefaultPlaylistOnStartup;

        /// <summary>
        /// The other choice of the startup radio buttons.
        /// </summary>
        public bool DoNothingOnStartup
        {
            // Has no field of its own, so it is always the opposite of
            // OpenDefaultPlaylistOnStartup.
            get => !OpenDefaultPlaylistOnStartup;
            // For example, setting this to false makes OpenDefaultPlaylistOnStartup true.
            set => OpenDefaultPlaylistOnStartup = !value;
        }

        public string DefaultPlaylist { get => defaultPlaylist; set => Set(ref defaultPlaylist, value); }
        private string defaultPlaylist = string.Empty;

        public ViewLanguage Language { get => language; set => Set(ref language, value); }
        private ViewLanguage language;

        public ThemeType Theme { get => theme; set => Set(ref theme, value); }
        private ThemeType theme;

        public bool EnableFriendlyNamePattern { get => enableFriendlyNamePattern; set => Set(ref enableFriendlyNamePattern, value); }
        private bool enableFriendlyNamePattern;

        public string FriendlyNamePattern { get => friendlyNamePattern; set => Set(ref friendlyNamePattern, value); }
        private string friendlyNamePattern = string.Empty;

        public string TimeFilesPath { get => timeFilesPath; set => Set(ref timeFilesPath, value); }
        private string timeFilesPath = string.Empty;

        public string TemperatureFilesPath { get => temperatureFilesPath; set => Set(ref temperatureFilesPath, value); }
        private string temperatureFilesPath = string.Empty;

        public string HumidityFilesPath { get => humidityFilesPath; set => Set(ref humidityFilesPath, value); }
        private string humidityFilesPath = string.Empty;

        public bool EnableLogging { get => enableLogging; set => Set(ref enableLogging, value); }
        private bool enableLogging;

        public string LogOutputPath { get => logOutputPath; set => Set(ref logOutputPath, value); }
        private string logOutputPath = string.Empty;

        public bool EnableNowPlayingFile { get => enableNowPlayingFile; set => Set(ref enableNowPlayingFile, value); }
        private bool enableNowPlayingFile;

        public string NowPlayingOutputFile { get => nowPlayingOutputFile; set => Set(ref nowPlayingOutputFile, value); }
        private string nowPlayingOutputFile = string.Empty;

        public TextFileEncoding NowPlayingFileEncoding { get => nowPlayingFileEncoding; set => Set(ref nowPlayingFileEncoding, value); }
        private TextFileEncoding nowPlayingFileEncoding;

        public SettingsViewModel(ApplicationSettings applicationSettings, SettingsLoader<ApplicationSettings> settingsLoader)
        {
            _applicationSettings = applicationSettings;
            _settingsLoader = settingsLoader;
            // Can be replaced where no message box should appear; security messages follow the
            // replacement too (see below).
            ShowWarning = text => MessageBox.Show(text, ViewsTexts.SettingsWindow_WindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

            SecurityViewModel = new SecurityViewModel(applicationSettings.SecuritySettings);
            // The lambda reads ShowWarning at call time, so replacing it later also redirects
            // security messages. Assigning the delegate itself would keep the old one.
            SecurityViewModel.ShowWarning = text => ShowWarning(text);

            // Aliases (one value under two names) are listed once.
            Languages = Enum.GetValues<ViewLanguage>().Distinct().ToList();
            Themes = Enum.GetValues<ThemeType>().Distinct().ToList();
            Encodings = Enum.GetValues<TextFileEncoding>().Distinct().ToList();
        }

        /// <summary>
        /// Overwrites any unsaved edits with the stored values; Set raises notifications only for
        /// values that differ.
        /// </summary>
        public void Loading()
        {
            var general = _applicationSettings.GeneralSettings;
            OpenDefaultPlaylistOnStartup = general.OpenDefaultPlaylistOnStartup;
            DefaultPlaylist = general.DefaultPlaylist;
            Language = general.ViewLanguage;
            Theme = _applicationSettings.VisualSettings.Theme;
            EnableFriendlyNamePattern = general.EnableFriendlyNamePattern;
            FriendlyNamePattern = general.FriendlyNamePattern;
            TimeFilesPath = general.TimeAnnouncementFilesPath;
            TemperatureFilesPath = general.TemperatureAnnouncementFilesPath;
            HumidityFilesPath = general.HumidityAnnouncementFilesPath;
            EnableLogging = _applicationSettings.LoggingSettings.EnableLogging;
            LogOutputPath = _applicationSettings.LoggingSettings.LoggingOutputPath;
            EnableNowPlayingFile = _applicationSettings.NowPlayingSettings.EnableNowPlayingFile;
            NowPlayingOutputFile = _applicationSettings.NowPlayingSettings.OutputFile;
            NowPlayingFileEncoding = _applicationSettings.NowPlayingSettings.OutputFileEncoding;

            // Security loads last, resetting its password fields as well.
            SecurityViewModel.Loading();
        }

        /// <summary>
        /// The first failed check shows its message and keeps the window open. When all pass, the
        /// values are applied and the settings file is saved.
        /// </summary>
        public bool Validate()
        {
            // The default playlist is checked only when it is used at startup; otherwise whatever
            // path it holds is saved unchecked.
            if (OpenDefaultPlaylistOnStartup)
            {
                if (string.IsNullOrWhiteSpace(DefaultPlaylist))
                    return Fail(ViewsTexts.SettingsWindow_Validation_DefaultPlaylistEmpty);

                // The name must end with an entry of SupportedPlaylistFormats, in any letter case,
                // and the file must exist. Both failures share one message.
                if (!PlaylistManager.SupportedPlaylistFormats.Any(x => DefaultPlaylist.EndsWith(x, StringComparison.OrdinalIgnoreCase)) || !File.Exists(DefaultPlaylist))
                    return Fail(ViewsTexts.SettingsWindow_Validation_DefaultPlaylistFormat);
            }

            // Catches values that are not named members of the enum, such as an integer cast to
            // it.
            if (!Enum.IsDefined(Language))
                return Fail(ViewsTexts.SettingsWindow_Language);

            if (!Enum.IsDefined(Theme))
                return Fail(ViewsTexts.SettingsWindow_Theme);

            // An empty or whitespace path passes as unused. A non-empty path must be an existing
            // folder, and the message is the label followed by the path.
            foreach (var (path, label) in new[] { (TimeFilesPath, ViewsTexts.SettingsWindow_TimeAnnouncementFilesPath),
                (TemperatureFilesPath, ViewsTexts.SettingsWindow_TextBlock_TemperatureAudiosPath),
                (HumidityFilesPath, ViewsTexts.SettingsWindow_TextBlock_HumidityAudiosPath) })
            {
                if (!string.IsNullOrWhiteSpace(path) && !Directory.Exists(path))
                    return Fail($"{label}: {path}");
            }

            if (EnableLogging)
            {
                // Empty paths and paths with invalid characters are refused before the path is
                // resolved.
                if (string.IsNullOrWhiteSpace(LogOutputPath) || LogOutputPath.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                    return Fail(ViewsTexts.SettingsWindow_Validation_ValidLogFolder);

                // Relative paths resolve against the working directory. Trimming the trailing
                // separator on both sides makes "C:\App\" equal "C:\App". Only the base folder
                // itself is refused; its subfolders pass.
                string logFolder = Path.TrimEndingDirectorySeparator(Path.GetFullPath(LogOutputPath));
                if (string.Equals(logFolder, Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory), StringComparison.OrdinalIgnoreCase))
                    return Fail(ViewsTexts.SettingsWindow_Validation_LogsOnExecutablePath);
            }

            if (EnableNowPlayingFile)
            {
                if (string.IsNullOrWhiteSpace(NowPlayingOutputFile))
                    return Fail(ViewsTexts.SettingsWindow_Validation_EmptyCurrentSongOutput);

                // The file itself need not exist, but its folder must. A root such as "C:\" has no
                // directory name and fails here.
                string? folder = Path.GetDirectoryName(Path.GetFullPath(NowPlayingOutputFile));
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                    return Fail($"{ViewsTexts.SettingsWindow_NowPlayingFile_OutputFile}: {NowPlayingOutputFile}");

                if (!Enum.IsDefined(NowPlayingFileEncoding))
                    return Fail(ViewsTexts.SettingsWindow_NowPlayingFile_OutputFileEncoding);
            }

            // Security runs last, so its messages appear only once every other check has passed,
            // and nothing has been written yet.
            if (!SecurityViewModel.Validate())
                return false;

            // The only place Apply runs, so settings change only after a full successful
            // validation.
            Apply();
            return true;
        }

        /// <summary>
        /// Copies every property back into its section in the same pairing Loading uses.
        /// </summary>
        private void Apply()
        {
            var general = _applicationSettings.GeneralSettings;
            general.OpenDefaultPlaylistOnStartup = OpenDefaultPlaylistOnStartup;
            general.DefaultPlaylist = DefaultPlaylist;
            general.ViewLanguage = Language;
            _applicationSettings.VisualSettings.Theme = Theme;
            general.EnableFriendlyNamePattern = EnableFriendlyNamePattern;
            general.FriendlyNamePattern = FriendlyNamePattern;
            general.TimeAnnouncementFilesPath = TimeFilesPath;
            general.TemperatureAnnouncementFilesPath = TemperatureFilesPath;
            general.HumidityAnnouncementFilesPath = HumidityFilesPath;
            _applicationSettings.LoggingSettings.EnableLogging = EnableLogging;
            _applicationSettings.LoggingSettings.LoggingOutputPath = LogOutputPath;
            _applicationSettings.NowPlayingSettings.EnableNowPlayingFile = EnableNowPlayingFile;
            _applicationSettings.NowPlayingSettings.OutputFile = NowPlayingOutputFile;
            _applicationSettings.NowPlayingSettings.OutputFileEncoding = NowPlayingFileEncoding;
            // Security is applied before saving so the password and action keys go into the same
            // file.
            SecurityViewModel.Apply();

            _settingsLoader.SaveSettings(_applicationSettings);
        }

        /// <summary>
        /// Lets each check show its message and return false in one expression.
        /// </summary>
        private bool Fail(string message)
        {
            ShowWarning(message);
            return false;
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, named after the calling property.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
