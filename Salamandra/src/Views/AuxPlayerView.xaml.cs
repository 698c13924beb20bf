/*
 * Keeps the pause toggle button in step with whichever player view model is the data context. On
 * each data context change it detaches from the previous model's SyncToggleButtons event and
 * attaches to the new one. Each raise of that event copies CompletePlayer.IsPaused onto
 * PauseToggleButton.
 */
using System;
using System.Windows;
using Salamandra.ViewModel;
using Salamandra.Services.Players;

namespace Salamandra.Views;

/// <summary>
/// Display an audio player bound to a <see cref="PlayerViewModel"/>.
/// </summary>
public partial class AuxPlayerView
{
    private PlayerViewModel? _playerViewModel;

    private System.Windows.Controls.GridViewColumnHeader? listViewSortCol;

    private Controls.SortAdorner? listViewSortAdorner;

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching first stops a replaced model from still updating this view through its event.
        if (_playerViewModel != null)
        {
            UnloadHandlers(_playerViewModel);
            _playerViewModel = null;
        }

        if (e.NewValue is null)
        {
            return;
        }

        if (e.NewValue is PlayerViewModel playerViewModel)
        {
            _playerViewModel = playerViewModel;
            _playerViewModel.CompletePlayer.SyncToggleButtons += CompletePlayer_SyncToggleButtonsHandler;
        }
        else
        {
            // A non-null data context of any other type is rejected.
            throw new InvalidOperationException("AuxPlayerView should only be used with PlayerViewModel.");
        }
    }

    private void UnloadHandlers(PlayerViewModel viewModel)
    {
        viewModel.CompletePlayer.SyncToggleButtons -= CompletePlayer_SyncToggleButtonsHandler;
    }

    public AuxPlayerView()
    {
        InitializeComponent();
    }

    private void CompletePlayer_SyncToggleButtonsHandler()
    {
        // The event can still arrive after the data context is cleared, which leaves the field
        // null.
        if ((_playerViewModel is null))
        {
            return;
        }

        PauseToggleButton.IsChecked = _playerViewModel.CompletePlayer.IsPaused;
    }
}
