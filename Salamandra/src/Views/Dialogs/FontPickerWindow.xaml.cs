/*
 * Runs a font picker dialog. The constructor builds a view model, seeds it with the given FontInfo
 * when one is passed, and binds it as the data context. Confirming copies the chosen font into
 * FontInfo, sets DialogResult to true and closes the window.
 */
using System;
using System.Windows;
using Salamandra.Engine.Domain;
using Salamandra.ViewModel.Dialogs;

namespace Salamandra.Views.Dialogs;

public partial class FontPickerWindow
{
    private FontPickerViewModel _fontPickerViewModel;

    /// <summary>
    /// Stays null until the user confirms, so read it only after ShowDialog returns true.
    /// </summary>
    public FontInfo FontInfo { get; private set; }

    public FontPickerWindow(FontInfo fontInfo)
    {
        InitializeComponent();
        _fontPickerViewModel = new FontPickerViewModel();
        if (fontInfo != null)
        {
            _fontPickerViewModel.SetFontInfo(fontInfo);
        }
        DataContext = _fontPickerViewModel;
    }

    private void ConfirmButton_Click(object sender, RoutedEventArgs e)
    {
        this.FontInfo = _fontPickerViewModel.GetFontInfo();
        this.DialogResult = true;
        this.Close();
    }

    /// <summary>
    /// This runs after content is rendered, so the list boxes are populated and ScrollIntoView can
    /// find the selected items.
    /// </summary>
    private void Window_ContentRendered(Object sender, EventArgs e)
    {
        if (_fontPickerViewModel.SelectedFont != null)
        {
            this.InstalledFontsListBox.ScrollIntoView(_fontPickerViewModel.SelectedFont);
        }
        if (_fontPickerViewModel.SelectedTypeFace != null)
        {
            this.FamilyTypeFacesListBox.ScrollIntoView(_fontPickerViewModel.SelectedTypeFace);
        }
        this.FontSizesListBox.ScrollIntoView(_fontPickerViewModel.SelectedSize);
    }
}
