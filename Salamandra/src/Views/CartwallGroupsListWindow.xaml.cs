/*
 * Dialog code-behind for a caller-supplied view model that lists cartwall groups and their audios.
 * The view model drives text focus and closing through events wired in the constructor, and it can
 * veto a close. The window restores its position on load and saves it back into WindowLocationInfo
 * on closing. The audio list's columns are resized whenever the list itself resizes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Salamandra.Engine;
using Salamandra.Engine.Domain;
using Salamandra.Extensions;
using Salamandra.Strings;
using Salamandra.ViewModel;
using Salamandra.Windows.Extensions;

namespace Salamandra.Views
{
    public partial class CartwallGroupsListWindow : Window
    {
        private CartwallGroupsListViewModel _cartwallGroupsListViewModel;

        /// <summary>
        /// Set by the caller before showing. It is replaced with a fresh snapshot on every close
        /// attempt, so a caller can hand it to the next window.
        /// </summary>
        public WindowLocationInfo WindowLocationInfo { get; set; }

        public CartwallGroupsListWindow(CartwallGroupsListViewModel cartwallGroupsListViewModel)
        {
            InitializeComponent();

            _cartwallGroupsListViewModel = cartwallGroupsListViewModel;
            _cartwallGroupsListViewModel.FocusNameTextBox += FocusNameTextBoxHandler;
            _cartwallGroupsListViewModel.HideWindow += HideWindowHandler;
            _cartwallGroupsListViewModel.CloseWindow += CloseWindowHandler;

            DataContext = _cartwallGroupsListViewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _cartwallGroupsListViewModel.Loading();

            if (WindowLocationInfo != null)
            {
                this.ApplyLocationInfo(WindowLocationInfo, true);
            }

            // Sizing and moving come after the restore, so they act on the restored bounds rather
            // than being overwritten by them.
            this.SizeWindowToFit();
            this.MoveIntoView();
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;

            Close();
        }

        private void FocusNameTextBoxHandler()
        {
            CartwallGroupNameTextBox.Focus();
            CartwallGroupNameTextBox.SelectAll();
        }

        private void HideWindowHandler() { }

        private void CloseWindowHandler(bool? result)
        {
            DialogResult = result;
            Close();
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                _cartwallGroupsListViewModel.EditCartwallAudioCommand?.Execute(null);
            }
        }

        private void AudiosListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAudiosColumnsSize();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            WindowLocationInfo = new WindowLocationInfo();
            this.SaveLocationInfo(WindowLocationInfo, true);

            // The location is saved even if the close is then cancelled. A title-bar close leaves
            // DialogResult null, so the view model receives false.
            e.Cancel = !_cartwallGroupsListViewModel.Closing(DialogResult == true);
        }

        private void UpdateAudiosColumnsSize()
        {
            if (_cartwallGroupsListViewModel == null)
            {
                return;
            }

            var scrollViewer = AudiosListView.GetChildOfType<System.Windows.Controls.ScrollViewer>();

            if (scrollViewer == null)
            {
                return;
            }

            // Two scroll-bar widths are kept as margin. For example, a 600 px viewer with 17 px
            // bars leaves 566, so the name column gets 446 next to the fixed 120, but never less
            // than 240.
            var listViewActualWidth = scrollViewer.ActualWidth - (SystemParameters.VerticalScrollBarWidth * 2);

            var audioButtonModeColumnWidth = 120;
            var audioNameColumnWidth = Math.Max(240, listViewActualWidth - audioButtonModeColumnWidth);

            AudiosListViewNameColumn.Width = audioNameColumnWidth;
            AudiosListViewButtonModeColumn.Width = audioButtonModeColumnWidth;
        }
    }
}
