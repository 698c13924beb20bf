/*
 * Dialog whose view model closes it by raising CloseWindow with the dialog result, and whose
 * loading is handed to the view model once the window loads. The audio duration is refreshed only
 * when the filename box loses focus after its text changed during that focus.
 */
using System.Windows;

using Salamandra.ViewModel;

namespace Salamandra.Views;

public partial class CartwallAudioWindow
{
    private CartwallAudioViewModel _cartwallAudioViewModel;
    private bool _textChanged;

    public CartwallAudioWindow(CartwallAudioViewModel cartwallAudioViewModel)
    {
        InitializeComponent();

        _cartwallAudioViewModel = cartwallAudioViewModel;
        _cartwallAudioViewModel.CloseWindow += CloseWindow_Handler;
        DataContext = _cartwallAudioViewModel;
    }

    private void CloseWindow_Handler(bool result)
    {
        DialogResult = result;
        Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _cartwallAudioViewModel.Loading();
    }

    private void FilenameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        _textChanged = true;
    }

    private void FilenameTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Resetting on focus means only edits made during this focus lead to a refresh.
        _textChanged = false;
    }

    private void FilenameTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (_textChanged)
        {
            _cartwallAudioViewModel.RefreshAudioDuration();
        }
        _textChanged = false;
    }

    private void Window_ContentRendered(object sender, System.EventArgs e)
    {
        // Text changes raised before the first render are discarded, so they do not trigger a
        // refresh.
        _textChanged = false;
    }
}
