/*
 * Wraps one CompletePlayer for the views and holds the view state of its playlist: volume,
 * selection, search text, sort state and column visibility. The constructor subscribes to the
 * player and its playlist manager. Their changes come back here as property notifications
 * (CurrentTimeText, NextTrack), as renumbered TrackIds, or as view events such as
 * FocusOnHistoryEntry and FocusOnPlaylist. Commands either call the player directly or raise
 * events that the view handles for focus, scrolling and layout. The playlist font is read and
 * written only through GetPlaylistControlFont and SetPlaylistControlFont, so without a view
 * handler those calls do nothing or return null.
 */
using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Tracks;
using Salamandra.Services.Players;
using Salamandra.Windows.Commands;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// One player (the main one or an auxiliary one) and its playlist as the views show them.
    /// </summary>
    public class PlayerViewModel : INotifyPropertyChanged
    {
        #region Fields

        private BaseTrack? selectedTrack;
        private SongTagsInfo? selectedTrackTags;
        private TimeSpan selectedDuration;
        private BaseTrack? nextTrack;
        private bool playerHistoryVisible;
        private bool playlistIndexVisible;
        private PlaylistSortCriteria? playlistSortCriteria;
        private SortDirection playlistSortDirection;
        private string searchText;
        private double volume;

        #endregion

        #region Properties

        public CompletePlayer CompletePlayer { get; }

        /// <summary>
        /// The player's volume (0 to 1), applied at once to the playing track and kept for the
        /// tracks that follow.
        /// </summary>
        public double Volume
        {
            get { return volume; }
            set
            {
                // The equality check keeps a binding that writes back the same value from raising
                // another notification or starting another volume slide.
                if (volume == value) return;
                volume = value;
                CompletePlayer.Volume = volume;
                CompletePlayer.SoundEngine.SlideStreamVolume(CompletePlayer.SoundStreamIndex, volume, 0.05);
                OnPropertyChanged(nameof(Volume));
            }
        }

        /// <summary>
        /// Position and length of the playing track, e.g. "01:05 / 03:20".
        /// </summary>
        public string CurrentTimeText => $"{TimeSpan.FromSeconds(CompletePlayer.Position):mm\\:ss} / {TimeSpan.FromSeconds(CompletePlayer.Length):mm\\:ss}";

        /// <summary>
        /// Setting the selection does not refresh SelectedTrackTags; that happens only when
        /// UpdateSelectedTrackTags is called.
        /// </summary>
        public BaseTrack? SelectedTrack
        {
            get { return selectedTrack; }
            set { if (Equals(selectedTrack, value)) return; selectedTrack = value; OnPropertyChanged(nameof(SelectedTrack)); }
        }

        public SongTagsInfo? SelectedTrackTags
        {
            get { return selectedTrackTags; }
            private set { if (Equals(selectedTrackTags, value)) return; selectedTrackTags = value; OnPropertyChanged(nameof(SelectedTrackTags)); }
        }

        public TimeSpan SelectedDuration
        {
            get { return selectedDuration; }
            private set { if (selectedDuration == value) return; selectedDuration = value; OnPropertyChanged(nameof(SelectedDuration)); }
        }

        /// <summary>
        /// Mirrors PlaylistManager.NextTrack only through NextTrackChanged, so it stays null until
        /// the manager first raises that event.
        /// </summary>
        public BaseTrack? NextTrack
        {
            get { return nextTrack; }
            private set { if (Equals(nextTrack, value)) return; nextTrack = value; OnPropertyChanged(nameof(NextTrack)); }
        }

        public bool PlayerHistoryVisible
        {
            get { return playerHistoryVisible; }
            set { if (playerHistoryVisible == value) return; playerHistoryVisible = value; OnPropertyChanged(nameof(PlayerHistoryVisible)); }
        }

        public bool PlaylistIndexVisible
        {
            get { return playlistIndexVisible; }
            // ResizePlaylist fires after the notification, so the view lays out the playlist with
            // the index column already shown or hidden.
            set { if (playlistIndexVisible == value) return; playlistIndexVisible = value; OnPropertyChanged(nameof(PlaylistIndexVisible)); ResizePlaylist?.Invoke(); }
        }

        /// <summary>
        /// Null while the playlist is in its own order.
        /// </summary>
        public PlaylistSortCriteria? PlaylistSortCriteria
        {
            get { return playlistSortCriteria; }
            private set { if (playlistSortCriteria == value) return; playlistSortCriteria = value; OnPropertyChanged(nameof(PlaylistSortCriteria)); }
        }

        public SortDirection PlaylistSortDirection
        {
            get { return playlistSortDirection; }
            private set { if (playlistSortDirection == value) return; playlistSortDirection = value; OnPropertyChanged(nameof(PlaylistSortDirection)); }
        }

        /// <summary>
        /// Searching trims asterisks from both ends, so "*love*" looks for "love".
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set { if (searchText == value) return; searchText = value; OnPropertyChanged(nameof(SearchText)); }
        }

        #endregion

        #region Commands

        public ICommand SelectedTrackDoubleClickCommand { get; }
        public ICommand PauseCommand { get; }
        public ICommand TalkOverCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand FocusSearchCommand { get; }
        public ICommand SortPlaylistCommand { get; }
        public ICommand TogglePlayerHistoryCommand { get; }
        public ICommand TogglePlaylistIndexCommand { get; }

        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;

        public event Action<PlayerHistoryEntry>? FocusOnHistoryEntry;
        public event Action? FocusSearchTextBox;
        public event Action? PlayerHistoryToggled;
        public event Action<BaseTrack>? FocusOnTrack;
        public event Action? RefreshPlaylistAdorners;
        public event Action? FocusOnPlaylist;
        public event Action? ResizePlaylist;
        /// <summary>
        /// Invoking a Func event with several handlers returns only the last handler's result.
        /// </summary>
        public event Func<FontInfo>? GetPlaylistControlFont;
        public event Action<FontInfo>? SetPlaylistControlFont;

        #endregion

        public PlayerViewModel(CompletePlayer completePlayer)
        {
            CompletePlayer = completePlayer;
            searchText = string.Empty;
            volume = 1;
            playerHistoryVisible = true;
            playlistSortDirection = SortDirection.Ascending;

            CompletePlayer.PlaylistManager.NextTrackChanged += PlaylistManager_NextTrackChanged;
            CompletePlayer.PropertyChanged += CompletePlayer_PropertyChanged;
            CompletePlayer.PlayerHistory.CollectionChanged += PlayerHistory_CollectionChanged;
            CompletePlayer.PlaylistManager.Tracks.CollectionChanged += Tracks_CollectionChanged;
            CompletePlayer.PlaylistManager.PlaylistLoaded += (s, e) => FocusOnPlaylist?.Invoke();

            SelectedTrackDoubleClickCommand = new RelayCommand(p => PlaySelectedTrack(), p => SelectedTrack != null);
            // This is the player's own command object rather than a wrapper, so its CanExecute
            // state comes from the player.
            PauseCommand = CompletePlayer.TogglePauseCommand;
            // The Default talk-over parameters are looked up in the settings each time the command
            // runs, so a settings change applies to the next toggle.
            TalkOverCommand = new RelayCommand(p => CompletePlayer.ToggleTalkOver(CompletePlayer.ApplicationSettings.SoundSettings.TalkOverParameters[TalkOverParameterType.Default]));
            SearchCommand = new RelayCommand(p => SearchTrack());
            FocusSearchCommand = new RelayCommand(p => FocusSearchTextBox?.Invoke());
            // Any parameter that is not a PlaylistSortCriteria is ignored.
            SortPlaylistCommand = new RelayCommand(p => { if (p is PlaylistSortCriteria criteria) SortPlaylist(criteria); });
            TogglePlayerHistoryCommand = new RelayCommand(p => TogglePlayerHistory());
            TogglePlaylistIndexCommand = new RelayCommand(p => PlaylistIndexVisible = !PlaylistIndexVisible);
        }

        #region Methods

        /// <summary>
        /// The tags box shows the tags read for the selected track (audio files only).
        /// </summary>
        public void UpdateSelectedTrackTags()
        {
            // The "as" cast yields null for non-audio tracks, so the tags box clears, just as it
            // does when nothing is selected.
            SelectedTrackTags = (SelectedTrack as AudioFileTrack)?.SongTags;
        }

        /// <summary>
        /// The total duration of the selected tracks; tracks without a known duration add nothing.
        /// </summary>
        public void CalculateSelectedDuration(IList selectedItems)
        {
            // Items that are not BaseTrack are skipped by OfType; for example, a 3:00 track plus a
            // track with no duration gives 3:00.
            SelectedDuration = new TimeSpan(selectedItems.OfType<BaseTrack>().Sum(x => x.Duration?.Ticks ?? 0));
        }

        /// <summary>
        /// Tags read in the background reach the playlist's audio tracks of those files (and their
        /// names, when the names follow the tags).
        /// </summary>
        public void ApplyTags(Dictionary<string, SongTagsInfo> fileTags)
        {
            // A track is matched only when its Filename is a key in fileTags under that
            // dictionary's own key comparer.
            foreach (var track in CompletePlayer.PlaylistManager.Tracks.OfType<AudioFileTrack>())
            {
                if (fileTags.TryGetValue(track.Filename, out SongTagsInfo? tags))
                {
                    track.SongTags = tags;

                    // The name pattern of the settings needs the tags, which come only now.
                    if (CompletePlayer.TrackBuilder.TagsAsFriendlyName)
                        CompletePlayer.TrackBuilder.SetTrackFriendlyName(track);
                }
            }

            // The selected track may be one of those just updated, so the tags box is refreshed.
            UpdateSelectedTrackTags();
        }

        public FontInfo? GetPlaylistFont()
        {
            return GetPlaylistControlFont?.Invoke();
        }

        public void SetPlaylistFont(FontInfo fontInfo)
        {
            SetPlaylistControlFont?.Invoke(fontInfo);
        }

        /// <summary>
        /// Stopped: playback starts from the selected track. Playing: the selected track plays now.
        /// </summary>
        private void PlaySelectedTrack()
        {
            // Guards the method itself, because the command can run on a CanExecute result that
            // was evaluated before the selection changed.
            if (SelectedTrack == null)
                return;

            if (CompletePlayer.IsPlaying)
                CompletePlayer.PlayTrackExternal(SelectedTrack);
            else
                CompletePlayer.StartPlayback(SelectedTrack, true);
        }

        private void TogglePlayerHistory()
        {
            PlayerHistoryVisible = !PlayerHistoryVisible;
            // The event is raised after the flag changes, so handlers read the new visibility.
            PlayerHistoryToggled?.Invoke();
        }

        /// <summary>
        /// Finds the next track after the selection whose name contains the text (ignoring case),
        /// wrapping to the start, and selects it.
        /// </summary>
        private void SearchTrack()
        {
            if (string.IsNullOrWhiteSpace(SearchText))
                return;

            // A track that is not in the list gives IndexOf -1, so the search starts at 0. A
            // selected last track gives start = Count, which the modulo wraps to 0.
            var tracks = CompletePlayer.PlaylistManager.Tracks.ToList();
            int start = SelectedTrack == null ? 0 : tracks.IndexOf(SelectedTrack) + 1;

            // The search visits each track once. With 5 tracks and the selection at index 2, it
            // checks 3, 4, 0, 1 and 2, so the selected track is checked last. An empty playlist
            // finds nothing.
            for (int i = 0; i < tracks.Count; i++)
            {
                BaseTrack track = tracks[(start + i) % tracks.Count];

                // Text made only of asterisks trims to an empty string, which every name contains,
                // so the first track checked is selected.
                if (track.FriendlyName.Contains(SearchText.Trim('*'), StringComparison.OrdinalIgnoreCase))
                {
                    SelectedTrack = track;
                    FocusOnTrack?.Invoke(track);
                    return;
                }
            }
        }

        /// <summary>
        /// A second sort on the same criteria reverses the direction.
        /// </summary>
        private void SortPlaylist(PlaylistSortCriteria criteria)
        {
            // The direction is computed before the criteria is stored, so it compares against the
            // previous sort. For example, Title then Title gives Descending, a third Title gives
            // Ascending, and any new criteria starts at Ascending.
            PlaylistSortDirection = PlaylistSortCriteria == criteria && PlaylistSortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
            PlaylistSortCriteria = criteria;

            CompletePlayer.PlaylistManager.Sort(criteria, PlaylistSortDirection);

            // Adorners are refreshed after the reorder so that the sort marker matches the new
            // criteria and direction.
            RefreshPlaylistAdorners?.Invoke();
        }

        /// <summary>
        /// The history list scrolls to each entry added.
        /// </summary>
        private void PlayerHistory_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first new item counts, so a batch add scrolls to its first entry only.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems?[0] is PlayerHistoryEntry entry)
                FocusOnHistoryEntry?.Invoke(entry);
        }

        /// <summary>
        /// TrackId is the track's place in the list (1 = first), shown in the index column.
        /// </summary>
        private void Tracks_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Every change, whether add, remove, move or reset, renumbers the whole list from 1.
            // For example, removing the second of three tracks turns the third track's TrackId
            // into 2.
            int index = 1;

            foreach (var track in CompletePlayer.PlaylistManager.Tracks)
                track.TrackId = index++;
        }

        private void CompletePlayer_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // CurrentTimeText has no field, so views re-read it only when this notification fires.
            // Its mm:ss format drops hours: 3900 seconds shows as 05:00.
            if (e.PropertyName == nameof(CompletePlayer.Position) || e.PropertyName == nameof(CompletePlayer.Length))
                OnPropertyChanged(nameof(CurrentTimeText));
        }

        private void PlaylistManager_NextTrackChanged(object? sender, EventArgs e)
        {
            // The value is read from the manager, since the event arguments carry nothing.
            NextTrack = CompletePlayer.PlaylistManager.NextTrack;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
