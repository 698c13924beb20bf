/*
 * Shows the preview track list from its view model and hands the view model a callback that
 * scrolls a given track into view. Loading and closing are forwarded to the view model. The name
 * column grows with the list's width while the duration column stays fixed. Moves and resizes that
 * happen after the first render set UpdateLocation and stamp its time.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Salamandra.Engine.Domain;
using Salamandra.ViewModel;
using Salamandra.Windows.Extensions;
using Salamandra.Windows.Utils;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for TrackListPreviewWindow
    /// </summary>
    public partial class TrackListPreviewWindow : Window
    {
        #region Automation Flags
        public bool ClosingProgramatically { get; set; }
        /// <summary>
        /// Set together with UpdateLocationDateTime on each move or resize after first render;
        /// nothing in this window clears it.
        /// </summary>
        public bool UpdateLocation { get; set; }
        public DateTime UpdateLocationDateTime { get; set; }
        #endregion
        
        private bool _hasRendered;

        private TrackListPreviewViewModel _trackListPreviewViewModel;

        public TrackListPreviewWindow(TrackListPreviewViewModel trackListPreviewViewModel)
        {
            InitializeComponent();

            _trackListPreviewViewModel = trackListPreviewViewModel;
            // The view model calls this delegate whenever it wants its current track brought into
            // view.
            _trackListPreviewViewModel.FocusOnCurrentTrack = TrackListPreviewViewModel_FocusOnCurrentTrack;
            
            DataContext = _trackListPreviewViewModel;

            ClosingProgramatically = false;
            UpdateLocation = false;
            UpdateLocationDateTime = DateTime.MinValue;
        }

        private void TrackListPreviewViewModel_FocusOnCurrentTrack(BaseTrack track)
        {
            ListViewUtils.ScrollIntoView(PreviewTracksListView, track, false);
        }

        #region Window Events
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler awaits loading, so the view model's work runs without blocking the
            // window from showing.
            await _trackListPreviewViewModel.Loading();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _trackListPreviewViewModel.Closing();
        }

        #region Resizing Stuff
        private void PreviewTracksListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes can arrive during InitializeComponent, before the view model has been
            // assigned.
            if (_trackListPreviewViewModel == null)
                return;
            
            ScrollViewer scrollViewer = PreviewTracksListView.GetChildOfType<ScrollViewer>();
            
            if (scrollViewer == null)
                return;
            
            // The scroll bar width is subtracted twice as spare room; for example, with a viewer
            // 500 wide and a 17-wide bar, the working width is 466 and the name column gets 406.
            // The name column never drops below 120.
            double workingWidth = scrollViewer.ActualWidth - (SystemParameters.VerticalScrollBarWidth * 2);
            PreviewTracksFriendlyNameColumn.Width = Math.Max(120, workingWidth - 60);
            PreviewTracksDurationColumn.Width = 60;
        }
        #endregion

        #region Location and Size
        private void UpdateLocationProperties()
        {
            // Before the first render, placement changes come from the window being sized and
            // placed on show, not from the user.
            if (!_hasRendered)
                return;

            UpdateLocation = true;
            UpdateLocationDateTime = DateTime.Now;
        }
        
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            UpdateLocationProperties();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateLocationProperties();
        }
        #endregion
        
        // This prevents the Location field triggering an update upon showing...
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            _hasRendered = true;
        }
        #endregion
    }
}
