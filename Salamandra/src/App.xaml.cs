using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Strings;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Salamandra
{
    public partial class App : Application
    {
        public const string SettingsFileName = "Settings.salamandra";

        private Mutex? _singleInstanceMutex;
        private LogManager? _applicationLogManager;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var applicationManager = ApplicationManager.Instance;

            // Only one copy runs at a time.
            _singleInstanceMutex = new Mutex(true, "Salamandra.SingleInstance", out bool firstInstance);
            applicationManager.RunningAsSecondInstance = !firstInstance;

            // Installed under Program Files: the program folder is not writable, so settings go to
            // the user's application data.
            string programFolder = AppContext.BaseDirectory;
            applicationManager.InstallMode = programFolder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.OrdinalIgnoreCase)
                || programFolder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase);

            if (applicationManager.InstallMode)
            {
                applicationManager.IsSettingsPathAppData = true;
                applicationManager.SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Salamandra");
            }

            Directory.CreateDirectory(applicationManager.SettingsPath);

            // Made before the settings are read, so that an error in them is logged too.
            var applicationLogManager = _applicationLogManager = new LogManager(Path.Combine(applicationManager.SettingsPath, "Logs"), "Salamandra Application Log - ", true);
            applicationLogManager.InitializeLog();

            var settingsLoader = new SettingsLoader<ApplicationSettings>(applicationManager.SettingsPath, SettingsFileName);
            ApplicationSettings applicationSettings = settingsLoader.LoadSettings();

            // The texts are read in the chosen language from here on.
            var culture = new CultureInfo(applicationSettings.GeneralSettings.ViewLanguage.ViewLanguageToCultureName());
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            if (applicationManager.RunningAsSecondInstance)
            {
                MessageBox.Show(ViewsTexts.MainWindow_Info_SecondInstance, ViewsTexts.Misc_ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            var settingsService = new SettingsService(applicationLogManager);
            settingsService.Load();

            MainWindow = new MainWindow(applicationLogManager, settingsLoader, applicationSettings, settingsService, e.Args);
            MainWindow.Show();

            // The contributions window shows at each start until its "don't show again" is ticked.
            if (applicationSettings.GeneralSettings.ShowContributionsWindowOnStartup)
                new Views.ContributionsWindow(applicationSettings.GeneralSettings) { Owner = MainWindow }.ShowDialog();
        }

        /// <summary>
        /// An error that nothing else caught, on the start (a damaged settings file or media library)
        /// or later: it is logged and shown, and the program closes.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            _applicationLogManager?.Fatal("Unexpected error.", "Application", e.Exception);
            MessageBox.Show(ViewModel.MainViewModel.GetUnexpectedErrorMessage(e.Exception), ViewsTexts.Misc_ApplicationTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            Shutdown();
        }
    }
}
