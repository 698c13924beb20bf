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

namespace Salamandra
{
    public partial class App : Application
    {
        public const string SettingsFileName = "Settings.salamandra";

        private Mutex? _singleInstanceMutex;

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

            var applicationLogManager = new LogManager(Path.Combine(applicationManager.SettingsPath, "Logs"), "Salamandra Application Log - ", true);
            applicationLogManager.InitializeLog();

            var settingsService = new SettingsService(applicationLogManager);
            settingsService.Load();

            MainWindow = new MainWindow(applicationLogManager, settingsLoader, applicationSettings, settingsService, e.Args);
            MainWindow.Show();
        }
    }
}
