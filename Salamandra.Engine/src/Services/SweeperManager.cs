using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Events;
using Salamandra.Engine.Services.Loaders.Sweepers;
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Enumeration;
using System.Linq;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// The sweeper list, and the sweepers themselves: while EnableSweepers is on, each enabled sweeper
    /// whose target is the playing audio raises PlayingSweeper at its target position, with a voice-over
    /// that carries its audio and talk-over settings.
    /// </summary>
    public class SweeperManager : INotifyPropertyChanged
    {
        public const string SweeperIdPrefix = "sweeper_";

        private readonly TrackBuilder _trackBuilder;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raised at a sweeper's target position; the owner plays the voice-over over the player.
        /// </summary>
        public event Action<VoiceOverAudio>? PlayingSweeper;

        WpfObservableRangeCollection<SweeperAudio> _sweepers;
        public WpfObservableRangeCollection<SweeperAudio> Sweepers { get => _sweepers; set { if (Equals(_sweepers, value)) return; _sweepers = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Sweepers))); } }

        public bool EnableSweepers { get; set; }

        public SweeperManager(TrackBuilder trackBuilder)
        {
            _trackBuilder = trackBuilder;
            _sweepers = new WpfObservableRangeCollection<SweeperAudio>();
        }

        public void LoadFromFile(string filename)
        {
            Sweepers = new WpfObservableRangeCollection<SweeperAudio>(new SweepersJsonLoader().Load(filename));
        }

        public void SaveToFile(string filename)
        {
            new SweepersJsonLoader().Save(filename, Sweepers.ToList());
        }

        /// <summary>
        /// Called when a player starts an audio stream: sets a position sync on that stream for each
        /// enabled sweeper that targets the file.
        /// </summary>
        public void CheckSweepers(SoundEngine soundEngine, PlayingAudioEventArgs e)
        {
            if (!e.CheckForSweepers || string.IsNullOrWhiteSpace(e.Filename))
                return;

            foreach (var sweeper in Sweepers.Where(x => x.IsEnabled && IsTarget(x, e.Filename)).ToList())
            {
                soundEngine.SetupStreamPosSync(e.StreamId, sweeper.TargetPosInSeconds, () =>
                {
                    if (!EnableSweepers)
                        return;

                    var voiceOver = CreateVoiceOver(sweeper);
                    if (voiceOver != null)
                        PlayingSweeper?.Invoke(voiceOver);
                });
            }
        }

        /// <summary>
        /// A file target is a full path or a pattern on the file name ("*.mp3"); SubFolder takes the
        /// folder and all below it; LocalPath only the files directly in the folder.
        /// </summary>
        private static bool IsTarget(SweeperAudio sweeper, string filename)
        {
            if (string.IsNullOrWhiteSpace(sweeper.TargetPath))
                return false;

            var folder = sweeper.TargetPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            switch (sweeper.SweeperTargetType)
            {
                case SweeperTargetType.AudioFile:
                    return Path.IsPathRooted(sweeper.TargetPath)
                        ? string.Equals(Path.GetFullPath(sweeper.TargetPath), Path.GetFullPath(filename), StringComparison.OrdinalIgnoreCase)
                        : FileSystemName.MatchesSimpleExpression(sweeper.TargetPath, Path.GetFileName(filename), true);

                case SweeperTargetType.SubFolder:
                    return Path.GetFullPath(filename).StartsWith(Path.GetFullPath(folder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

                case SweeperTargetType.LocalPath:
                    return string.Equals(Path.GetDirectoryName(Path.GetFullPath(filename)), Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase);

                default:
                    return false;
            }
        }

        /// <summary>
        /// History-based audio types have nothing to play here, so they give none.
        /// </summary>
        private VoiceOverAudio? CreateVoiceOver(SweeperAudio sweeper)
        {
            BaseTrack track;

            switch (sweeper.SweeperAudioType)
            {
                case SweeperAudioType.AudioFile:
                    track = _trackBuilder.CreateAudioFileTrack(sweeper.AudioPath);
                    break;

                case SweeperAudioType.LocalFileRandom:
                    track = _trackBuilder.CreateRandomFileTrack(sweeper.AudioPath);
                    break;

                case SweeperAudioType.TimeAnnouncement:
                    track = _trackBuilder.CreateTimeAnnouncementTrack();
                    break;

                default:
                    return null;
            }

            return new VoiceOverAudio(track, sweeper.Volume)
            {
                Id = $"{SweeperIdPrefix}{sweeper.Id}",
                EnableTalkOver = sweeper.EnableTalkOver,
                WaitTalkOverEndToStart = sweeper.WaitTalkOverEndToStart,
                UseTalkOverEndPos = sweeper.UseTalkOverEndPos,
                TalkOverEndPos = sweeper.TalkOverEndPos
            };
        }
    }
}
