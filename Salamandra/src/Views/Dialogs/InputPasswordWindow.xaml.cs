using System;
using System.Windows;
using Salamandra.Strings;

namespace Salamandra.Views.Dialogs;

/// <summary>
/// Asks for the security password before a guarded window opens; the caller checks it.
/// </summary>
public partial class InputPasswordWindow
{
    public string Password => PasswordInput.Password;

    public InputPasswordWindow()
    {
        InitializeComponent();
    }

    private void Window_ContentRendered(object sender, EventArgs e)
    {
        PasswordInput.Focus();
    }

    /// <summary>
    /// An empty password is refused and the window stays open; Cancel closes it.
    /// </summary>
    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(Password))
        {
            MessageBox.Show(ViewsTexts.InputPasswordWindow_Validation_EmptyPassword, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            PasswordInput.Focus();
            return;
        }

        DialogResult = true;
    }
}
