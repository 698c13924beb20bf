/*
 * Shows a player's playlist in a ListView and keeps it in step with the PlayerViewModel set as its
 * data context. When the data context changes, the view removes its handlers from the old model
 * and subscribes to the new one. Through these events the model asks the view to scroll to a
 * track, focus the list, resize the columns, redraw the sort arrow, and read or apply the list
 * font. Mouse, keyboard, drop and selection events are passed on to the current model, and
 * handlers that need the model return early while none is attached.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Salamandra.Controls;
using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Extensions;
using Salamandra.ViewModel;
using Salamandra.Windows.Extensions;
using Salamandra.Windows.Utils;

namespace Salamandra.Views
{
    public partial class PlaylistView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Minimum column widths in device-independent pixels, used by UpdatePlaylistColumnsSize.
        /// </summary>
        public int MinFriendlyNameSize { get; set; } = 240;
        public int MinDurationSize { get; set; } = 120;
        public int MinIndexSize { get; set; } = 40;

        /// <summary>
        /// Set and cleared only in UserControl_DataContextChanged, so it is the model this view is
        /// currently subscribed to.
        /// </summary>
        private PlayerViewModel? _playerViewModel;
        /// <summary>
        /// The header that carries the sort arrow and the arrow itself, kept so the next refresh
        /// can remove the old arrow before drawing a new one.
        /// </summary>
        private GridViewColumnHeader? listViewSortCol = null;
        private SortAdorner? listViewSortAdorner = null;

        /// <summary>
        /// Gives outside code access to the inner ListView.
        /// </summary>
        public ListView TracksList => Playlist;

        public PlaylistView()
        {
            InitializeComponent();
        }

        private void Playlist_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clear SelectedItem if clicking outside of ListViewItem Container
            ListViewUtils.UnselectItemsOnClick(sender as ListView, this, e.GetPosition(this));
        }

        private void Playlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_playerViewModel == null)
            {
                return;
            }

            // A change of selection refreshes the tag display and totals the duration of all
            // selected items.
            _playerViewModel.UpdateSelectedTrackTags();
            _playerViewModel.CalculateSelectedDuration(Playlist.SelectedItems);
        }

        /// <summary>
        /// Files and folders dropped on the list (for an auxiliary player, on its tab first) are
        /// added to this player's playlist.
        /// </summary>
        private void Playlist_Drop(object sender, DragEventArgs e)
        {
            // Only FileDrop data arrives as a string array of paths; any other dropped format
            // fails the pattern and is ignored.
            if (_playerViewModel != null && e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                _playerViewModel.CompletePlayer.PlaylistManager.AddFiles(files);
            }
        }

        private void Playlist_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePlaylistColumnsSize();
        }

        private void UpdatePlaylistColumnsSize()
        {
            if (_playerViewModel == null)
            {
                return;
            }

            // The ScrollViewer comes from the ListView's template, so before the template is
            // applied there is nothing to measure and no resize happens.
            ScrollViewer? playlistScrollViewer = Playlist.GetChildOfType<ScrollViewer>();

            if (playlistScrollViewer == null)
            {
                return;
            }

            // Worked example: with an 800-wide viewer and 17-wide scroll bars the area is 766;
            // with the index shown, the name column gets max(240, 766-120-40) = 606, while a
            // 300-wide viewer gives max(240, 106) = 240.
            double playlistAreaWidth = playlistScrollViewer.ActualWidth - (SystemParameters.VerticalScrollBarWidth * 2);
            int minIndexSize = _playerViewModel.PlaylistIndexVisible ? MinIndexSize : 0;

            // Name & Duration
            PlaylistFriendlyNameColumn.Width = Math.Max(MinFriendlyNameSize, playlistAreaWidth - MinDurationSize - minIndexSize);
            PlaylistDurationColumn.Width = MinDurationSize;
            // A hidden index column gets width 0, so its space goes to the name column.
            PlaylistIndexColumn.Width = minIndexSize;
        }

        private FontInfo GetPlaylistControlFontHandler()
        {
            return Playlist.GetControlFont();
        }

        private void SetPlaylistControlFontHandler(FontInfo fontInfo)
        {
            // Any failure while applying the font is swallowed, so the list may keep its earlier
            // font or be left with part of the change.
            try
            {
                if (fontInfo != null)
                {
                    Playlist.ApplyControlFont(fontInfo);
                    return;
                }

                // A null FontInfo resets the list to the system message font.
                Playlist.FontFamily = SystemFonts.MessageFontFamily;
                Playlist.FontWeight = SystemFonts.MessageFontWeight;
                Playlist.FontSize = SystemFonts.MessageFontSize;
            }
            catch (Exception)
            {
                // continue regardless of error
            }
        }

        private void PlaylistItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (_playerViewModel == null)
            {
                return;
            }

            // Only a left double-click runs the command, the same one that Enter runs in
            // PlaylistItem_PreviewKeyDown; if the command is null, nothing happens.
            if (e.ChangedButton == MouseButton.Left)
            {
                _playerViewModel.SelectedTrackDoubleClickCommand?.Execute(null);
            }
        }

        private void PlaylistItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_playerViewModel == null)
            {
                return;
            }

            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                _playerViewModel.SelectedTrackDoubleClickCommand?.Execute(null);
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are removed from the old model first, so it can no longer call back into
            // this view after a switch.
            if (_playerViewModel != null)
            {
                UnloadHandlers(_playerViewModel);
                _playerViewModel = null;
            }

            if (e.NewValue == null)
            {
                return;
            }

            // A null data context just leaves the view detached, while any other type than
            // PlayerViewModel throws below.
            if (e.NewValue is PlayerViewModel newValue)
            {
                _playerViewModel = newValue;

                _playerViewModel.FocusOnTrack += FocusOnTrackHandler;
                _playerViewModel.RefreshPlaylistAdorners += RefreshPlaylistAdorners;
                _playerViewModel.FocusOnPlaylist += FocusOnPlaylistHandler;
                _playerViewModel.ResizePlaylist += UpdatePlaylistColumnsSize;

                _playerViewModel.GetPlaylistControlFont += GetPlaylistControlFontHandler;
                _playerViewModel.SetPlaylistControlFont += SetPlaylistControlFontHandler;

                // Columns are sized at once, because a SizeChanged that fired while no model was
                // attached returned early.
                UpdatePlaylistColumnsSize();
                return;
            }

            throw new InvalidOperationException("PlaylistView should only be used with PlayerViewModel.");
        }

        private void UnloadHandlers(PlayerViewModel playerViewModel)
        {
            playerViewModel.FocusOnTrack -= FocusOnTrackHandler;
            playerViewModel.RefreshPlaylistAdorners -= RefreshPlaylistAdorners;
            playerViewModel.FocusOnPlaylist -= FocusOnPlaylistHandler;
            playerViewModel.ResizePlaylist -= UpdatePlaylistColumnsSize;

            playerViewModel.GetPlaylistControlFont -= GetPlaylistControlFontHandler;
            playerViewModel.SetPlaylistControlFont -= SetPlaylistControlFontHandler;
        }

        private void RefreshPlaylistAdorners()
        {
            if (_playerViewModel == null)
            {
                return;
            }

            // The arrow from the last sort is removed before a new one is drawn, so at most one
            // header shows an arrow.
            if (listViewSortCol != null)
            {
                // get the adorner layer and remove the SortAdorner
                AdornerLayer? prevAdornerLayer = AdornerLayer.GetAdornerLayer(listViewSortCol);
                if (prevAdornerLayer != null && listViewSortAdorner != null)
                {
                    prevAdornerLayer.Remove(listViewSortAdorner);
                }

                listViewSortAdorner = null;
            }

            // With no sort criteria set, the old arrow is gone and no new one is added.
            if (_playerViewModel.PlaylistSortCriteria == null)
            {
                return;
            }

            switch (_playerViewModel.PlaylistSortCriteria)
            {
                // Only Name and Duration are mapped to a column header here.
                case PlaylistSortCriteria.Name:
                    listViewSortCol = PlaylistFriendlyNameColumn.Header as GridViewColumnHeader;
                    break;
                case PlaylistSortCriteria.Duration:
                    listViewSortCol = PlaylistDurationColumn.Header as GridViewColumnHeader;
                    break;
                default:
                    break;
            }

            if (listViewSortCol == null)
            {
                return;
            }

            AdornerLayer? adornerLayer = AdornerLayer.GetAdornerLayer(listViewSortCol);

            if (adornerLayer == null)
            {
                return;
            }

            // The player's SortDirection is mapped to ListSortDirection: Ascending stays
            // ascending, and any other value becomes Descending.
            listViewSortAdorner = new SortAdorner(
                listViewSortCol,
                _playerViewModel.PlaylistSortDirection == SortDirection.Ascending ?
                    ListSortDirection.Ascending :
                    ListSortDirection.Descending
            );
            
            adornerLayer.Add(listViewSortAdorner);
        }

        private void FocusOnTrackHandler(BaseTrack track)
        {
            ListViewUtils.ScrollIntoView(Playlist, track, true);
        }

        private void FocusOnPlaylistHandler()
        {
            Playlist.Focus();
        }

        /// <summary>
        /// Enter on a focused header runs its sort command the way a click would, so sorting works
        /// from the keyboard. The key is marked handled so the header doesn't click as well.
        /// </summary>
        private void GridViewColumnHeader_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Enter)
            {
                GridViewColumnHeader? header = sender as GridViewColumnHeader;
                if (header != null && header.Command != null && header.Command.CanExecute(null))
                {
                    header.Command.Execute(header.CommandParameter);
                }
                e.Handled = true;
            }
        }
    }
}
