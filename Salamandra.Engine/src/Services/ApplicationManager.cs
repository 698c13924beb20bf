/*
 * Holds process-wide startup state behind a lazily created shared instance: flags for install
 * mode, for a second running instance and for settings stored under AppData, plus the settings
 * path.
 */
using Salamandra.Common.Utils;

namespace Salamandra.Engine.Services
{
    public class ApplicationManager
    {
        private static ApplicationManager _instance;
        public static ApplicationManager Instance {
            get
            {
                // The first read of Instance creates the object, and later reads return that same
                // one.
                if (_instance == null)
                    _instance = new ApplicationManager();

                return _instance;
            }
        }
        
        public bool InstallMode { get; set; }
        public bool IsSettingsPathAppData { get; set; }
        public string SettingsPath { get; set; }
        public bool RunningAsSecondInstance { get; set; }


        public ApplicationManager()
        {
            RunningAsSecondInstance = false;
            InstallMode = false;
            IsSettingsPathAppData = false;
            // The settings path starts as the one FileSystemUtils builds from the application
            // path, while IsSettingsPathAppData stays false until set.
            SettingsPath = FileSystemUtils.GetAppPathSettingsPath();
        }
    }
}
