using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Engine.Services;
using Salamandra.Engine.Services.Loaders.Playlists;
using Salamandra.Strings;
using System.Windows;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the track list preview: the entries of a rotation or sequential playlist as
    /// tracks, with the current one selected and followed while the window is open.
    /// </summary>
    public class TrackListPreviewViewModel : INotifyPropertyChanged
    {
        private readonly RotationTrack _rotationTrack;
        private readonly TrackBuilder _trackBuilder;
        private readonly MultiTrackManager _multiTrackManager;
        private Timer? _followTimer;
        private SynchronizationContext? _context;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Set by the window: scrolls the list to the given track.
        /// </summary>
        public Action<BaseTrack>? FocusOnCurrentTrack { get; set; }

        /// <summary>
        /// Shows why the entries couldn't be read; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; }

        public ObservableCollection<BaseTrack> Tracks { get; }

        public string Title => _rotationTrack.FriendlyName;

        public BaseTrack? CurrentTrack
        {
            get
            {
                return currentTrack;
            }
            set
            {
                if (object.Equals(currentTrack, value))
                    return;

                currentTrack = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentTrack)));
            }
        }
        private BaseTrack? currentTrack;

        public TrackListPreviewViewModel(RotationTrack rotationTrack, TrackBuilder trackBuilder, MultiTrackManager multiTrackManager)
        {
            _rotationTrack = rotationTrack;
            _trackBuilder = trackBuilder;
            _multiTrackManager = multiTrackManager;
            Tracks = new ObservableCollection<BaseTrack>();
            ShowWarning = text => MessageBox.Show(text, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// The entries come from the track when it holds them, else from its file. Then the current
        /// entry is checked once a second. A file that can't be read shows the loader's message.
        /// </summary>
        public async Task Loading()
        {
            _context = SynchronizationContext.Current;

            List<BaseTrack> tracks;

            try
            {
                tracks = await Task.Run(() =>
                {
                    List<PlaylistEntryInfo> entries = _rotationTrack.Filenames;
                    if (entries == null || entries.Count == 0)
                        entries = new RotPlaylistLoader().Load(_rotationTrack.Filename);

                    return entries.Select(x => _trackBuilder.CreateTrackFromPlaylistEntry(x)).ToList();
                });
            }
            catch (Exception ex)
            {
                ShowWarning(string.Format(ViewsTexts.MainWindow_Error_PlaylistParsing, ex.Message));
                return;
            }

            foreach (var track in tracks)
                Tracks.Add(track);

            UpdateCurrentTrack();
            _followTimer = new Timer(_ => Post(UpdateCurrentTrack), null, 1000, 1000);
        }

        public void Closing()
        {
            _followTimer?.Dispose();
            _followTimer = null;
        }

        /// <summary>
        /// A sequential track keeps its own position (the entry handed out last). A rotation shares
        /// the cached position of its file, which points at the next entry, so the current one is
        /// the entry before it.
        /// </summary>
        public int GetCurrentIndex()
        {
            int count = Tracks.Count;
            if (count == 0)
                return -1;

            if (_rotationTrack is not SequentialTrack && _multiTrackManager.Playlists.TryGetValue(_rotationTrack.Filename, out var data))
                return ((data.CurrentEntryIndex - 1) % count + count) % count;

            return _rotationTrack.CurrentFileIndex >= 0 && _rotationTrack.CurrentFileIndex < count ? _rotationTrack.CurrentFileIndex : -1;
        }

        private void UpdateCurrentTrack()
        {
            int index = GetCurrentIndex();
            var track = index >= 0 ? Tracks[index] : null;

            if (track == null || track == CurrentTrack)
                return;

            CurrentTrack = track;
            FocusOnCurrentTrack?.Invoke(track);
        }

        private void Post(Action action)
        {
            if (_context != null)
                _context.Post(_ => action(), null);
            else
                action();
        }
    }
}
