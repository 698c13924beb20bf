/*
 * Dialog for a SweeperAudioViewModel, which closes the window through its CloseWindow event with
 * the result to return. One shared flag records whether text changed while a text box had focus.
 * On losing focus, the target filename box asks the view model to refresh the target position, and
 * the audio path box asks it to refresh the duration, each only when the flag is set. Loading is
 * called on Loaded, and ContentRendered, which WPF raises after it, clears the flag in edit mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Salamandra.ViewModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for SweeperAudioWindow.xaml
    /// </summary>
    public partial class SweeperAudioWindow : Window
    {
        #region Fields

        private SweeperAudioViewModel _sweeperAudioViewModel;

        /// <summary>
        /// Set by TextChanged and cleared on each LostFocus, so one edit triggers at most one
        /// refresh.
        /// </summary>
        private bool _textChanged = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Window to set up a sweeper audio.
        /// </summary>
        /// <param name="sweeperAudioViewModel">View model of the sweeper audio.</param>
        public SweeperAudioWindow(SweeperAudioViewModel sweeperAudioViewModel)
        {
            InitializeComponent();
            
            _sweeperAudioViewModel = sweeperAudioViewModel;
            _sweeperAudioViewModel.CloseWindow += CloseWindow_Handler;
            DataContext = _sweeperAudioViewModel;
        }

        #endregion

        #region Event handlers

        private void CloseWindow_Handler(bool result)
        {
            // The bool from the view model becomes the value that ShowDialog returns.
            DialogResult = result;
            Close();
        }

        /// <summary>
        /// Starts each focus period clean, so only edits made during it count.
        /// </summary>
        private void TargetFilenameTextBox_GotFocus(object sender, RoutedEventArgs e) => _textChanged = false;

        private void TargetFilenameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_textChanged) { _sweeperAudioViewModel.RefreshTargetAudioPosition(); }
            _textChanged = false;
        }

        private void TargetFilenameTextBox_TextChanged(object sender, TextChangedEventArgs e) => _textChanged = true;

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // In edit mode, text filled in while loading would set the flag, and the first focus
            // loss would then refresh without any user edit.
            if (_sweeperAudioViewModel.EditMode) { _textChanged = false; }
        }

        private void AudioPathTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (_textChanged) { _sweeperAudioViewModel.RefreshSweeperAudioDuration(); }
            _textChanged = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _sweeperAudioViewModel.Loading();
        }

        #endregion
    }
}
