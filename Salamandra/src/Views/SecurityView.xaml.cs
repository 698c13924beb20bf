/*
 * Keeps the view subscribed to the FocusPasswordInput event of whichever SecurityViewModel is its
 * current DataContext, detaching from the previous one each time the context changes. When that
 * event fires, the view calls SetFocus on CurrentPasswordTextBox.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Salamandra.ViewModel;

namespace Salamandra.Views
{
    /// <summary>
    /// Interaction logic for SecurityView.xaml
    /// </summary>
    public partial class SecurityView : UserControl
    {
        #region Fields

        /// <summary>
        /// Null whenever no view model is attached; it holds the instance whose event must be
        /// unsubscribed on the next context change.
        /// </summary>
        private SecurityViewModel? _securityViewModel = null;

        #endregion
        
        #region Constructors

        public SecurityView()
        {
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        private void SecurityView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches first so a replaced view model never keeps calling into this view.
            if (_securityViewModel != null)
            {
                _securityViewModel.FocusPasswordInput -= FocusPasswordInputHandler;
                _securityViewModel = null;
            }
            // A context cleared to null leaves the view detached and raises no error.
            if ((e.NewValue == null)) { return; }

            if (DataContext is SecurityViewModel viewModel)
            {
                _securityViewModel = viewModel;
                _securityViewModel.FocusPasswordInput += FocusPasswordInputHandler;
            }
            else
            {
                // Any non-null context of another type fails here instead of silently losing the
                // focus request.
                throw new InvalidOperationException("SecurityView should only be used with SecurityViewModel.");
            }
        }

        private void FocusPasswordInputHandler()
        {
            CurrentPasswordTextBox.SetFocus();
        }

        #endregion
    }
}
