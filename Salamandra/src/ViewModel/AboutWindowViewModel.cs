using System.ComponentModel;
using System.Reflection;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the about window: the running version, read when the window loads.
    /// </summary>
    public class AboutWindowViewModel : INotifyPropertyChanged
    {
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                // An equal value returns early, so no change is raised.
                if (version == value)
                    return;

                version = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Version)));
            }
        }
        private string version;

        public event PropertyChangedEventHandler? PropertyChanged;

        public AboutWindowViewModel()
        {
            version = string.Empty;
        }

        public void Loading()
        {
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
            Version = assemblyVersion != null ? assemblyVersion.ToString(3) : string.Empty;
        }
    }
}
