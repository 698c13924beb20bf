/*
 * Hosts the voice-over player view model. The constructor subscribes handlers so the view model
 * can read the window's top and left position and ask the window to close, then binds it as the
 * data context. The view model is initialized when the window has loaded and terminated while it
 * is closing.
 */
using System.ComponentModel;
using System.Windows;

namespace Salamandra.Views;

public partial class VoiceOverPlayerWindow
{
    private ViewModel.VoiceOverPlayerViewModel _voiceOverPlayerViewModel;

    public VoiceOverPlayerWindow(ViewModel.VoiceOverPlayerViewModel voiceOverPlayerViewModel)
    {
        InitializeComponent();
        _voiceOverPlayerViewModel = voiceOverPlayerViewModel;
        _voiceOverPlayerViewModel.GetWindowTopAction += GetWindowTopHandler;
        _voiceOverPlayerViewModel.GetWindowLeftAction += GetWindowLeftHandler;
        _voiceOverPlayerViewModel.CloseWindowAction += CloseWindowHandler;
        DataContext = _voiceOverPlayerViewModel;
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _voiceOverPlayerViewModel.Initialize();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
        _voiceOverPlayerViewModel.Terminate();
    }

    private double GetWindowTopHandler()
    {
        return Top;
    }

    private double GetWindowLeftHandler()
    {
        return Left;
    }
    
    /// <summary>
    /// Close still raises Closing, so Terminate also runs when the view model closes the window.
    /// </summary>
    private void CloseWindowHandler()
    {
        Close();
    }
}
