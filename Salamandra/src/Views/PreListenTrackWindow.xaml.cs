/*
 * Code-behind for a pre-listen dialog: it starts the view model on Loaded, terminates it on
 * Closing, and closes when the view model raises CloseWindowAction.
 */
using Salamandra.ViewModel;
using System.ComponentModel;
using System.Windows;

namespace Salamandra.Views;
public partial class PreListenTrackWindow : Window
{
    private PreListenTrackViewModel _preListenTrackViewModel;

    public PreListenTrackWindow(PreListenTrackViewModel preListenTrackViewModel)
    {
        this.InitializeComponent();

        this._preListenTrackViewModel = preListenTrackViewModel;
        this._preListenTrackViewModel.CloseWindowAction += this.CloseWindowHandler;

        base.DataContext = this._preListenTrackViewModel;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        this._preListenTrackViewModel.Initialize();
    }
    /// <summary>
    /// Closing is raised on every close path, including the view-model-triggered one, so Terminate
    /// runs whichever way the window shuts.
    /// </summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        this._preListenTrackViewModel.Terminate();
    }

    private void CloseWindowHandler()
    {
        base.Close();
    }
}
