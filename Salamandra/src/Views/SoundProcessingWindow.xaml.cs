/*
 * Shows a SoundProcessingViewModel as a dialog: the constructor stores it and binds it as
 * DataContext, and the confirm button reports acceptance through DialogResult.
 */
using System.Windows;
using System.Windows.Threading;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for SoundProcessingWindow.xaml
    /// </summary>
    public partial class SoundProcessingWindow : Window
    {
        #region Fields

        private SoundProcessingViewModel _soundProcessingViewModel;

        #endregion

        #region Constructors

        public SoundProcessingWindow(SoundProcessingViewModel soundProcessingViewModel)
        {
            InitializeComponent();
            _soundProcessingViewModel = soundProcessingViewModel;
            DataContext = _soundProcessingViewModel;
        }

        #endregion

        #region Event handlers

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog, and ShowDialog
            // returns true to the caller.
            DialogResult = true;
        }

        #endregion
    }
}
