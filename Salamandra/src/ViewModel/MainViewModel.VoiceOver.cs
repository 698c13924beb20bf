using Salamandra.Engine.Domain;
using Salamandra.Engine.Services;
using Salamandra.Windows.Commands;
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// The sweepers and the cartwall of the main player: their files, and the voice-overs they play
    /// through PreListenService.
    /// </summary>
    public partial class MainViewModel
    {
        private SweeperManager? sweeperManager;
        private CartwallManager? cartwallManager;
        private ICommand? playCartwallAudioCommand;
        private ICommand? preListenSelectedTrackCommand;
        private Action<VoiceOverAudio, VoiceOverPlayerMode>? playVoiceOverAudio;

        public SweeperManager SweeperManager => sweeperManager ??= new SweeperManager(TrackBuilder);
        public CartwallManager CartwallManager => cartwallManager ??= new CartwallManager();

        /// <summary>
        /// Plays the cart at the index given (0 = first) of the current cartwall group.
        /// </summary>
        public ICommand PlayCartwallAudioCommand => playCartwallAudioCommand ??= new RelayCommand(p => PlayCartwallAudio(Convert.ToInt32(p)));

        /// <summary>
        /// Plays a sweeper's or a cart's voice-over over the main player in its PreListenService
        /// window; replaced where no window may be shown.
        /// </summary>
        public Action<VoiceOverAudio, VoiceOverPlayerMode> PlayVoiceOverAudio
        {
            get => playVoiceOverAudio ??= (audio, mode) => PreListenService.PlayVoiceOverAudio(PlayerViewModel, audio, mode);
            set => playVoiceOverAudio = value;
        }

        /// <summary>
        /// Plays the selected playlist track in the pre-listen window.
        /// </summary>
        public ICommand PreListenSelectedTrackCommand => preListenSelectedTrackCommand ??= new RelayCommand(p => { if (PlayerViewModel.SelectedTrack != null) PreListenService.OpenPreListen(PlayerViewModel.SelectedTrack); });

        /// <summary>
        /// Loads the sweepers and the cartwall (files in the settings folder unless the settings name
        /// others) and joins the sweepers to the main player.
        /// </summary>
        private void InitializeVoiceOvers()
        {
            var sweeperSettings = ApplicationSettings.SweeperSettings;
            var cartwallSettings = ApplicationSettings.CartwallSettings;

            if (string.IsNullOrWhiteSpace(sweeperSettings.SweepersFilename))
                sweeperSettings.SweepersFilename = Path.Combine(ApplicationManager.Instance.SettingsPath, "Sweepers.json");

            if (string.IsNullOrWhiteSpace(cartwallSettings.CartwallFilename))
                cartwallSettings.CartwallFilename = Path.Combine(ApplicationManager.Instance.SettingsPath, $"Cartwall{CartwallManager.SupportedCartwallFormats[0]}");

            try
            {
                if (File.Exists(sweeperSettings.SweepersFilename))
                    SweeperManager.LoadFromFile(sweeperSettings.SweepersFilename);

                if (File.Exists(cartwallSettings.CartwallFilename))
                    CartwallManager.LoadFromFile(cartwallSettings.CartwallFilename);
            }
            catch (Exception ex)
            {
                ApplicationLogManager?.Error("Error loading the sweepers or the cartwall.", "Application", ex);
            }

            var player = PlayerViewModel.CompletePlayer;

            SweeperManager.EnableSweepers = EnableSweepers;
            PropertyChanged += (s, e) => { if (e.PropertyName == nameof(EnableSweepers)) SweeperManager.EnableSweepers = EnableSweepers; };
            player.PlayingToggleSweepersTrack += (s, e) => EnableSweepers = e.TargetState;
            player.PlayingAudio += (s, e) => SweeperManager.CheckSweepers(player.SoundEngine, e);
            SweeperManager.PlayingSweeper += audio => PlayVoiceOverAudio(audio, VoiceOverPlayerMode.VoiceOver);
        }

        private void PlayCartwallAudio(int index)
        {
            var group = CartwallManager.Groups.FirstOrDefault(x => x.Id == ApplicationSettings.CartwallSettings.CurrentGroupId) ?? CartwallManager.Groups.FirstOrDefault();
            var audio = group?.Audios.ElementAtOrDefault(index);

            if (group == null || audio == null)
                return;

            PlayVoiceOverAudio(CartwallManager.CreateVoiceOverAudio(group, audio), VoiceOverPlayerMode.Cartwall);
        }
    }
}
