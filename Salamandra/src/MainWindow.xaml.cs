/*
 * Code-behind for the main WPF window: it turns view-model events into layout, focus and
 * toggle-button changes, saves the window layout into VisualSettings and restores it, and turns
 * the window-wide key bindings on or off depending on which control has focus. The constructor
 * subscribes the handlers and then sets the DataContext. Window_Loaded awaits the view model's
 * Loading before restoring the layout, and Window_Closing saves the layout before asking the view
 * model to terminate. Three fields are shared by several handlers: playerHistoryHeight,
 * appliedVisualSettings and _windowHotkeysActive.
 */
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Explorer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Extensions;
using Salamandra.Services.Players;
using Salamandra.Views;
using Salamandra.ViewModel;
using Salamandra.Windows.Extensions;
using Salamandra.Windows.Utils;
using Salamandra.Engine.Services.Loaders;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Salamandra
{
    public partial class MainWindow : Window
    {
        private MainViewModel mainViewModel;
        /// <summary>
        /// False until ApplyVisualSettings finishes; PlayerHistoryToggledHandler checks it so that
        /// collapsing the history during restore does not overwrite the restored height with the
        /// grid's current height.
        /// </summary>
        private bool appliedVisualSettings;
        /// <summary>
        /// True while InputBindings holds the view model's key bindings; only ApplyKeyBindings and
        /// ClearKeyBindings change it, and callers test it so bindings are never added twice.
        /// </summary>
        private bool _windowHotkeysActive;
        /// <summary>
        /// Last pixel height of the history row; it is kept while the history is collapsed so that
        /// showing the history again, or saving settings, can use it.
        /// </summary>
        private double playerHistoryHeight;
        /// <summary>
        /// Tab most recently selected by AuxPlayerHeaderTabGrid_DragOver, used to skip repeat
        /// selections while the pointer hovers.
        /// </summary>
        private TabItem _lastDraggedOverTabItem;

        public MainWindow(LogManager applicationLogManager, SettingsLoader<ApplicationSettings> settingsLoader, ApplicationSettings applicationSettings, SettingsService settingsService, string[] args)
        {
            this.InitializeComponent();

            this.mainViewModel = new MainViewModel(applicationLogManager, settingsLoader, applicationSettings, settingsService, args);
            // Handlers are attached before DataContext is set, so events the view model raises
            // once bound already reach the window.
            this.mainViewModel.SyncToggleButtons += MainView_SyncToggleButtonsHandler;
            this.mainViewModel.FocusOnShellItem += FocusOnShellItemHandler;
            this.mainViewModel.RefreshWindowInputBindings += RefreshWindowInputBindingsHandler;
            this.mainViewModel.OpeningFirstAuxPlayer += MainViewModel_OpeningFirstAuxPlayer;
            this.mainViewModel.ClosingLastAuxPlayer += MainViewModel_ClosingLastAuxPlayer;
            this.mainViewModel.ClosedAuxPlayer += MainViewModel_ClosedAuxPlayer;
            this.mainViewModel.RefreshingSettings += MainViewModel_RefreshingSettings;
            this.mainViewModel.PlayerViewModel.FocusOnHistoryEntry += FocusOnHistoryEntryHandler;
            this.mainViewModel.PlayerViewModel.FocusSearchTextBox += FocusSearchTextBoxHandler;
            this.mainViewModel.PlayerViewModel.CompletePlayer.SyncToggleButtons += CompletePlayer_SyncToggleButtonsHandler;
            this.mainViewModel.PlayerViewModel.PlayerHistoryToggled += PlayerHistoryToggledHandler;

            this.DataContext = this.mainViewModel;

            this.appliedVisualSettings = false;
        }

        /// <summary>
        /// The layout is written into the settings object before Terminate runs, so it is saved
        /// even when Terminate returns false and the close is cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.SaveVisualSettings(this.mainViewModel.ApplicationSettings.VisualSettings);
            e.Cancel = !this.mainViewModel.Terminate();
        }

        /// <summary>
        /// Loading is awaited first so the settings it prepares are in place before
        /// ApplyVisualSettings reads them; key bindings are added only if a focus change has not
        /// already added them.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await this.mainViewModel.Loading();
            this.ApplyVisualSettings(this.mainViewModel.ApplicationSettings.VisualSettings);

            if (!_windowHotkeysActive)
                this.ApplyKeyBindings();
        }

        private void UpcomingEventsListView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ListViewUtils.UnselectItemsOnClick(sender as ListView, this, e.GetPosition(this));
        }

        private void FocusOnHistoryEntryHandler(PlayerHistoryEntry entry)
        {
            ListViewUtils.ScrollIntoView(PlayerHistoryListView, entry, false);
        }

        private void FocusOnShellItemHandler(ShellExplorerItem item)
        {
            ListViewUtils.ScrollIntoView(ShellExplorerListView, item, true);
        }

        /// <summary>
        /// Copies the current layout into the settings object in place; the window bounds and
        /// maximized flag are left unchanged while minimized, so the earlier values survive.
        /// </summary>
        private void SaveVisualSettings(VisualSettings visualSettings)
        {
            visualSettings.UpcomingEventsWidth = LeftMainGridColumn.Width.Value;

            // When the history is hidden its grid does not have a useful height, so the remembered
            // playerHistoryHeight is saved in its place.
            if (this.mainViewModel.PlayerViewModel.PlayerHistoryVisible)
            {
                visualSettings.PlayerHistoryHeight = PlayerHistoryGrid.ActualHeight;
            }
            else
            {
                visualSettings.PlayerHistoryHeight = this.playerHistoryHeight;
            }

            if (this.WindowState != WindowState.Minimized)
            {
                visualSettings.IsMaximized = this.WindowState == WindowState.Maximized;

                visualSettings.WindowTop = this.Top;
                visualSettings.WindowLeft = this.Left;
                visualSettings.WindowWidth = this.Width;
                visualSettings.WindowHeight = this.Height;
            }

            visualSettings.LeftTopTabIndex = this.LeftTopTabControl.SelectedIndex;
        }

        /// <summary>
        /// For a maximized window the saved bounds are not applied and WindowState is left
        /// unchanged; otherwise the window is set to Normal, given the saved bounds, and then
        /// passed through SizeWindowToFit and MoveIntoView.
        /// </summary>
        private void ApplyVisualSettings(VisualSettings visualSettings)
        {
            if (!visualSettings.IsMaximized)
            {
                this.WindowState = WindowState.Normal;

                this.Top = visualSettings.WindowTop;
                this.Left = visualSettings.WindowLeft;
                this.Width = visualSettings.WindowWidth;
                this.Height = visualSettings.WindowHeight;

                this.SizeWindowToFit();
                this.MoveIntoView();
            }

            this.ApplyUpcomingEventsWidth(visualSettings.UpcomingEventsWidth);
            this.ApplyPlayerHistoryHeight(visualSettings.PlayerHistoryHeight);

            // PlayerHistoryToggledHandler reads the view model's visibility flag. Because
            // appliedVisualSettings is still false here, collapsing keeps the height just set by
            // ApplyPlayerHistoryHeight.
            if (!visualSettings.PlayerHistoryVisible)
                this.PlayerHistoryToggledHandler();

            // Keeps the saved index within the existing tabs; for example, a saved 5 with three
            // tabs selects index 2, and a saved -1 selects 0.
            this.LeftTopTabControl.SelectedIndex = Math.Clamp(visualSettings.LeftTopTabIndex, 0, this.LeftTopTabControl.Items.Count - 1);

            this.appliedVisualSettings = true;
        }

        private void ApplyUpcomingEventsWidth(double width)
        {
            // A width of zero or less is ignored, so the column keeps the width it already has.
            if (width <= 0.0)
            {
                return;
            }

            // Leaves the right side its MinWidth plus the splitter, e.g. 1000 - 300 - 5 = 695 px
            // at most for the left column; a narrower window still gives it its MinWidth.
            double maximumWidth = this.ListsGrid.ActualWidth - this.RightMainGrid.MinWidth - this.SplitterMainGrid.ActualWidth;
            // The Math.Max keeps the upper bound at least MinWidth, because Math.Clamp requires
            // the maximum to be no smaller than the minimum.
            this.LeftMainGridColumn.Width = new GridLength(Math.Clamp(width, this.LeftMainGridColumn.MinWidth, Math.Max(this.LeftMainGridColumn.MinWidth, maximumWidth)), GridUnitType.Pixel);
        }

        private void ApplyPlayerHistoryHeight(double height)
        {
            // Heights of 100 px or less are ignored, so both the row and playerHistoryHeight keep
            // their current values.
            if (height <= 100.0)
            {
                return;
            }

            // Leaves the events list its MinHeight, the splitter and 8 px, e.g. 600 - 200 - 5 - 8
            // = 387 px at most; a shorter window still gives the history its MinHeight.
            double maximumHeight = this.LeftMainGrid.ActualHeight - this.UpcomingEventsGrid.MinHeight - this.SplitterLeftGrid.ActualHeight - 8.0;
            this.playerHistoryHeight = Math.Clamp(height, this.PlayerHistoryListViewGrid.MinHeight, Math.Max(this.PlayerHistoryListViewGrid.MinHeight, maximumHeight));
            this.PlayerHistoryGridRow.Height = new GridLength(this.playerHistoryHeight, GridUnitType.Pixel);
        }

        /// <summary>
        /// The column widths are recomputed on every resize of the list; nothing is done when no
        /// ScrollViewer is found inside it.
        /// </summary>
        private void UpcomingEventsListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer scrollViewer = UpcomingEventsListView.GetChildOfType<ScrollViewer>();

            if (scrollViewer == null)
            {
                return;
            }

            // Two scroll bar widths are taken off the viewer; with a 500 px viewer and 17 px bars
            // this gives 466, and the name column gets 466 - 160 = 306 px.
            double maximumWidth = scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth * 2.0;

            this.UpcomingEventModeHeader.Width = 80;
            this.UpcomingEventTimeHeader.Width = 80;
            this.UpcomingEventNameHeader.Width = maximumWidth - (this.UpcomingEventModeHeader.Width + this.UpcomingEventTimeHeader.Width);
        }

        /// <summary>
        /// GotFocus bubbles up to the window with the newly focused element as OriginalSource. Text
        /// boxes and the shell explorer get keystrokes without the window's hotkeys, and every
        /// other control gets the hotkeys back.
        /// </summary>
        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsTextKeysControl(e.OriginalSource))
            {
                if (_windowHotkeysActive)
                {
                    ClearKeyBindings();
                }
            }
            else
            {
                if (!_windowHotkeysActive)
                {
                    ApplyKeyBindings();
                }
            }
        }

        /// <summary>
        /// True for any TextBox, for the shell explorer list itself, and for any ListViewItem whose
        /// parent ListView is that list.
        /// </summary>
        private bool IsTextKeysControl(object source)
        {
            if (source is TextBox)
            {
                return true;
            }

            if (source == this.ShellExplorerListView)
            {
                return true;
            }

            if (source is ListViewItem item && item.FindParent<ListView>() == this.ShellExplorerListView)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds every binding the view model currently holds without checking for duplicates, which
        /// is why callers test _windowHotkeysActive first.
        /// </summary>
        private void ApplyKeyBindings()
        {
            foreach (var keyBinding in this.mainViewModel.KeyBindings.Values)
            {
                this.InputBindings.Add(keyBinding);
            }

            _windowHotkeysActive = true;
        }

        private void ClearKeyBindings()
        {
            // Removes every input binding on the window, not only the ones added by
            // ApplyKeyBindings.
            this.InputBindings.Clear();

            _windowHotkeysActive = false;
        }

        /// <summary>
        /// Rebuilds the bindings only while they are active; when they are inactive, the next
        /// ApplyKeyBindings reads the current values anyway.
        /// </summary>
        private void RefreshWindowInputBindingsHandler()
        {
            if (_windowHotkeysActive)
            {
                ClearKeyBindings();
                ApplyKeyBindings();
            }
        }

        private void FocusSearchTextBoxHandler()
        {
            // The text is selected before focusing, so the first key typed replaces the previous
            // search.
            this.SearchTextBox.SelectAll();
            this.SearchTextBox.Focus();
        }

        /// <summary>
        /// Restores the saved auxiliary player width when the first auxiliary player opens, clamped
        /// between the tab control's MinWidth and the space the window leaves.
        /// </summary>
        private void MainViewModel_OpeningFirstAuxPlayer()
        {
            double width = this.mainViewModel.ApplicationSettings.VisualSettings.AuxiliaryPlayerWidth;
            // Keeps 256 px for the playlist side, e.g. 1400 - 400 - 256 = 744 px at most for the
            // auxiliary players; a narrower window still gives them their MinWidth.
            double availableWidth = this.ActualWidth - this.LeftMainGridColumn.ActualWidth - 256.0;
            this.AuxPlayerGridColumn.Width = new GridLength(Math.Clamp(width, this.AuxPlayersTabControl.MinWidth, Math.Max(this.AuxPlayersTabControl.MinWidth, availableWidth)), GridUnitType.Pixel);
        }

        private void MainViewModel_ClosingLastAuxPlayer()
        {
            // The width is saved only while the auxiliary players are shown, so a column that has
            // already collapsed to Auto does not replace the saved width.
            if (this.mainViewModel.ShowAuxiliaryPlayers)
                this.mainViewModel.ApplicationSettings.VisualSettings.AuxiliaryPlayerWidth = this.AuxPlayerGridColumn.Width.Value;
        }

        private void MainViewModel_ClosedAuxPlayer()
        {
            if (!this.mainViewModel.ShowAuxiliaryPlayers)
            {
                // Auto sizing collapses the column to its content once no auxiliary player is
                // shown.
                this.AuxPlayerGridColumn.Width = new GridLength(1, GridUnitType.Auto);
            }
        }

        private void MainViewModel_RefreshingSettings()
        {
            string path = this.mainViewModel.ApplicationSettings.VisualSettings.RadioLogoPath;

            // A custom logo is used only if the path names an existing file that loads; any
            // exception while loading falls through to the built-in logo.
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                try
                {
                    this.RadioLogoImage.Source = new BitmapImage(new Uri(path));
                    return;
                }
                catch (Exception)
                {
                }
            }

            // The built-in logo is chosen to contrast with the theme: black on Light, white on any
            // other theme.
            if (this.mainViewModel.ApplicationSettings.VisualSettings.Theme == Engine.Domain.Enums.ThemeType.Light)
                path = @"Images/Logos/Salamandra_logo_black.png";
            else
                path = @"Images/Logos/Salamandra_logo_white.png";

            // Pack URI syntax resolves the image from the application's own resources.
            this.RadioLogoImage.Source = new BitmapImage(new Uri($"/Salamandra;component/{path}", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Pushes view-model state into the toggle buttons, so changes made outside the buttons
        /// stay in step with what they show.
        /// </summary>
        private void MainView_SyncToggleButtonsHandler()
        {
            this.EnableEventsToggleButton.IsChecked = this.mainViewModel.EnableEvents;
            this.ShellFavoriteToggleButton.IsChecked = this.mainViewModel.ShellIsFavoritePath;
            this.EnableSweepersToggleButton.IsChecked = this.mainViewModel.EnableSweepers;
        }

        private void CompletePlayer_SyncToggleButtonsHandler()
        {
            this.PauseToggleButton.IsChecked = this.mainViewModel.PlayerViewModel.CompletePlayer.IsPaused;
        }

        /// <summary>
        /// The defaults are reset on every resize and then widened at 1200 px or more. For example,
        /// at 1199 px the columns are 5:4 with fonts 20 and 16, and at 1200 px they are 6:4 with
        /// fonts 24 and 18.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.PlayingNowGridColumn.Width = new GridLength(5, GridUnitType.Star);
            this.NextTrackGridColumn.Width = new GridLength(4, GridUnitType.Star);
            this.TrackDisplayNameTextBlock.FontSize = 20;
            this.NextTrackTextBlock.FontSize = 16;

            if (e.NewSize.Width >= 1200)
            {
                this.PlayingNowGridColumn.Width = new GridLength(6, GridUnitType.Star);
                this.NextTrackGridColumn.Width = new GridLength(4, GridUnitType.Star);
                this.TrackDisplayNameTextBlock.FontSize = 24;
                this.NextTrackTextBlock.FontSize = 18;
            }

            this.mainViewModel.WindowSizeChanged(e.NewSize.Width, e.NewSize.Height);
        }

        private void PlayerHistoryListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer scrollViewer = PlayerHistoryListView.GetChildOfType<ScrollViewer>();

            if (scrollViewer == null)
            {
                return;
            }

            // The name column gets what is left after two 60 px columns; a 400 px viewer with 17
            // px bars gives 400 - 34 - 120 = 246 px.
            double maximumWidth = scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth * 2.0;

            this.PlayerHistoryTimeHeader.Width = 60;
            this.PlayerHistoryFriendlyNameHeader.Width = maximumWidth - 120;
            this.PlayerHistoryDurationHeader.Width = 60;
        }

        /// <summary>
        /// Showing the history restores the remembered row height. Hiding it first records the
        /// current height, but only once the layout has been restored, and then collapses the row
        /// to Auto.
        /// </summary>
        private void PlayerHistoryToggledHandler()
        {
            if (this.mainViewModel.PlayerViewModel.PlayerHistoryVisible)
            {
                this.PlayerHistoryListViewGrid.Visibility = Visibility.Visible;
                this.PlayerHistoryGridRow.Height = new GridLength(this.playerHistoryHeight, GridUnitType.Pixel);
            }
            else
            {
                if (this.appliedVisualSettings)
                {
                    this.playerHistoryHeight = PlayerHistoryGrid.ActualHeight;
                }

                this.PlayerHistoryListViewGrid.Visibility = Visibility.Collapsed;
                this.PlayerHistoryGridRow.Height = new GridLength(1, GridUnitType.Auto);
            }
        }

        private void ShellExplorerListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ShellExplorerListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScrollViewer scrollViewer = this.ShellExplorerListView.GetChildOfType<ScrollViewer>();

            if (scrollViewer == null)
            {
                return;
            }

            // The single name column fills the viewer minus two scroll bar widths.
            double maximumWidth = scrollViewer.ActualWidth - SystemParameters.VerticalScrollBarWidth * 2.0;

            this.ShellExplorerNameHeader.Width = maximumWidth;
        }

        private void ClosedAuxPlayerHandler()
        {
            if (!this.mainViewModel.ShowAuxiliaryPlayers)
                this.AuxPlayerGridColumn.Width = new GridLength(1, GridUnitType.Auto);
        }

        /// <summary>
        /// While something is dragged over the auxiliary player tab headers, the tab under the
        /// pointer is selected, so its content becomes visible for the drop.
        /// </summary>
        private void AuxPlayerHeaderTabGrid_DragOver(object sender, DragEventArgs e)
        {
            TabItem tabItem = (e.OriginalSource as DependencyObject).FindParent<TabItem>();

            if (tabItem == null)
                return;

            // DragOver fires repeatedly while hovering, so the same tab is not reselected each
            // time; a tab left by a click since then is selected again.
            if (_lastDraggedOverTabItem == tabItem && tabItem.IsSelected)
                return;

            // The index is found by matching the tab's DataContext against the control's items,
            // each of which is cast to PlayerViewModel.
            TabControl tabControl = (e.OriginalSource as DependencyObject).FindParent<TabControl>();

            if (tabControl == null)
                return;

            int index = 0;

            foreach (PlayerViewModel item in tabControl.Items)
            {
                if (item == tabItem.DataContext)
                {
                    if (tabControl.SelectedIndex != index)
                    {
                        tabControl.SelectedIndex = index;

                        // Recorded only when the selection actually changes, so the early return
                        // above applies while the pointer stays on that tab.
                        _lastDraggedOverTabItem = tabItem;
                    }

                    break;
                }

                index++;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.mainViewModel.ApplicationLogManager?.Verbose($"MainWindow rendered.", "Application");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.mainViewModel.ApplicationLogManager?.Verbose($"MainWindow closed.", "Application");
        }

        private void ShellExplorerItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only left double-clicks act. With several items selected, all of them are added to
            // the playlist; otherwise the view model's double-click command runs. A null command
            // is skipped.
            if (e.ChangedButton == MouseButton.Left)
            {
                if (this.ShellExplorerListView.SelectedItems.Count > 1)
                {
                    this.mainViewModel.AddToPlaylistFromShellCommand?.Execute(this.ShellExplorerListView.SelectedItems);
                }
                else
                {
                    this.mainViewModel.ShellItemDoubleClickCommand?.Execute(null);
                }
            }
        }
    }
}
