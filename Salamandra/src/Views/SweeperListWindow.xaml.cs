/*
 * Shows the sweeper list from its view model, filters rows by the text box, and draws a sort arrow
 * on the header of the column the view model reports as sorted. The view model asks for the arrow
 * to be redrawn through an event hooked in the constructor, and it handles editing and sorting
 * through its commands. On load the window restores its saved placement, fits itself on screen and
 * attaches the filter. On closing it records its placement again and lets the view model cancel
 * the close.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Salamandra.Controls;
using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Extensions;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for SweeperListWindow
    /// </summary>
    public partial class SweeperListWindow : Window
    {
        /// <summary>
        /// Placement to restore on load; it is replaced with the current placement every time the
        /// window starts closing.
        /// </summary>
        public WindowLocationInfo WindowLocation { get; set; }

        private SweeperListViewModel _sweeperListViewModel;
        private bool _hasLoaded;

        private GridViewColumnHeader listViewSortCol;
        private SortAdorner listViewSortAdorner;

        public SweeperListWindow(SweeperListViewModel sweeperListViewModel)
        {
            InitializeComponent();

            this._sweeperListViewModel = sweeperListViewModel;
            // The view model raises this whenever its sort state changes, so the arrow follows
            // sorts started from headers or elsewhere.
            this._sweeperListViewModel.RefreshListAdorners += this.RefreshListAdorners;

            DataContext = sweeperListViewModel;
        }
        
        private void RefreshListAdorners()
        {
            if (_sweeperListViewModel == null)
                return;
            
            #region Sort Adorner
            // The old arrow is removed first so that switching columns never leaves two arrows
            // drawn.
            if (listViewSortCol != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(listViewSortCol);
                
                if (layer != null && listViewSortAdorner != null)
                    layer.Remove(listViewSortAdorner);
                
                listViewSortAdorner = null;
            }
            
            // With no sort criterion set, the list is shown unsorted and no new arrow is drawn.
            if (!_sweeperListViewModel.SweeperSortCriteria.HasValue)
                return;
            
            switch (_sweeperListViewModel.SweeperSortCriteria)
            {
                case SweeperSortCriteria.TargetFile:
                    listViewSortCol = SweeperTargetFileListHeader;
                    break;
                case SweeperSortCriteria.AudioTrack:
                    listViewSortCol = SweeperAudioPathListHeader;
                    break;
                case SweeperSortCriteria.TargetPosition:
                    listViewSortCol = SweeperTargetPositionListHeader;
                    break;
                // Any other criterion leaves listViewSortCol on the previously used header.
                default:
                    break;
            }
            
            if (listViewSortCol == null)
                return;
            
            AdornerLayer newLayer = AdornerLayer.GetAdornerLayer(listViewSortCol);
            
            // The adorner layer can be missing before the header is in the visual tree, so the
            // arrow is skipped rather than failing.
            if (newLayer == null)
                return;
            
            // Maps the view model's own SortDirection onto the ListSortDirection that SortAdorner
            // takes.
            listViewSortAdorner =
                new SortAdorner(listViewSortCol,
                    _sweeperListViewModel.SweeperSortDirection == SortDirection.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending);
            newLayer.Add(listViewSortAdorner);
            #endregion
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _sweeperListViewModel.Loading();
            
            // The saved placement is applied first, then the window is resized and moved so it
            // stays fully on a visible screen.
            if (WindowLocation != null)
                this.ApplyLocationInfo(WindowLocation, true);
            
            this.SizeWindowToFit();
            this.MoveIntoView();
            
            // The filter is attached to the shared default view of the bound collection, after
            // Loading has run.
            CollectionViewSource.GetDefaultView(SweepersListView.ItemsSource).Filter = SweeperFilter;

            // Text changes that arrive before this point are ignored, because the filter may not
            // be attached yet.
            _hasLoaded = true;
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double-click opens the selected sweeper for editing.
            if (e.ChangedButton != MouseButton.Left)
                return;
            
            _sweeperListViewModel.EditSweeperCommand?.Execute(null);
        }

        #region Freaking Accessibility Stuff
        /// <summary>
        /// Column headers are command-driven, so Enter and Space run the same sort command a click
        /// would for keyboard users. The key is marked handled so the header doesn't click as well.
        /// </summary>
        private void GridViewColumnHeader_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                GridViewColumnHeader header = sender as GridViewColumnHeader;
                
                if (header == null)
                    return;
                
                // The header's own parameter is passed, so the key runs the same sort as a click
                // on that column.
                if (header.Command.CanExecute(null))
                    header.Command.Execute(header.CommandParameter);
                e.Handled = true;
            }
        }
        #endregion
        
        private void SweepersListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        #region Location Saving
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WindowLocation = new WindowLocationInfo();
            // The placement is saved before the view model is asked, so it is recorded even if the
            // close is then cancelled.
            this.SaveLocationInfo(WindowLocation, true);

            // The view model is told whether the user confirmed, and its false answer keeps the
            // window open.
            e.Cancel = !_sweeperListViewModel.Closing(DialogResult == true);
        }
        #endregion
        
        private void ListFilterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_hasLoaded)
                return;
            
            // Refresh re-runs SweeperFilter over every item with the new text.
            CollectionViewSource.GetDefaultView(SweepersListView.ItemsSource).Refresh();
        }

        private bool SweeperFilter(object item)
        {
            // Every item in the list is expected to be a SweeperAudio, and any other item throws.
            if (!(item is SweeperAudio currentItem))
                throw new NullReferenceException("Item is not of type SweeperAudio.");
            
            // An empty filter shows every sweeper.
            if (string.IsNullOrEmpty(ListFilterTextBox.Text))
                return true;
            
            // The match is a case-insensitive substring test on either name, so "jingle" matches a
            // TargetPath ending in "Jingle_01.mp3".
            if (currentItem.TargetPath.IndexOf(ListFilterTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                currentItem.TargetPathFriendlyName.IndexOf(ListFilterTextBox.Text, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            
            return false;
        }
    }
}
