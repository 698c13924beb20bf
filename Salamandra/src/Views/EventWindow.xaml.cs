/*
 * Code-behind for a dialog that edits a scheduled event: the supplied view model becomes the
 * DataContext, and the window closes with a DialogResult when the view model raises CloseWindow.
 * After load, a special-day menu choice or an any-month/any-year toggle, it re-reads both date
 * pickers' format strings from the view model. Once rendered, it places keyboard focus.
 */
using Salamandra.Engine.Domain.Enums;
using Salamandra.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Salamandra.Views;
public partial class EventWindow : Window
{
    private EventViewModel eventViewModel;

    public EventWindow(EventViewModel eventViewModel)
    {
        this.InitializeComponent();

        this.eventViewModel = eventViewModel;
        // This subscription is how the window closes with a result.
        this.eventViewModel.CloseWindow += new Action<bool>(this.CloseWindow_Handler);

        base.DataContext = this.eventViewModel;
    }

    private void CloseWindow_Handler(bool result)
    {
        // DialogResult becomes the return value of ShowDialog for the caller.
        base.DialogResult = result;
        base.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Loading runs before the formats are read, so the pickers reflect the loaded state.
        this.eventViewModel.Loading();
        this.UpdatePickerFormats();
    }
    private void StartingMonthSpecialDay_Click(object sender, RoutedEventArgs e)
    {
        // Each menu item's DataContext holds the day-type enum value it represents.
        ScheduledEventDayType dayType = (ScheduledEventDayType)((MenuItem)sender).DataContext;
        this.eventViewModel.SetAnyStartingMonthDayType(dayType);
        this.UpdatePickerFormats();
    }
    private void ExpiringMonthSpecialDay_Click(object sender, RoutedEventArgs e)
    {
        ScheduledEventDayType dayType = (ScheduledEventDayType)((MenuItem)sender).DataContext;
        this.eventViewModel.SetAnyExpiringMonthDayType(dayType);
        this.UpdatePickerFormats();
    }
    private void UseAnyMonth_CheckedChanged(object sender, RoutedEventArgs e)
    {
        this.eventViewModel.UpdateUseAnyMonth();
        this.UpdatePickerFormats();
    }
    private void UseAnyYear_CheckedChanged(object sender, RoutedEventArgs e)
    {
        // No view-model call here, unlike the month toggle; only the picker formats are re-read.
        this.UpdatePickerFormats();
    }
    /// <summary>
    /// Formats are pushed by code rather than bound, so every handler that changes date options
    /// must call this.
    /// </summary>
    private void UpdatePickerFormats()
    {
        this.StartingDatePicker.FormatString = this.eventViewModel.StartingDateFormatString();
        this.ExpiringDatePicker.FormatString = this.eventViewModel.ExpiringDateFormatString();
    }

    /// <summary>
    /// When editing with the filename box enabled, focus goes there; otherwise it goes to the
    /// starting date picker.
    /// </summary>
    private void Window_ContentRendered(object sender, EventArgs e)
    {
        if (this.eventViewModel.IsEditing && this.FilenameTextBox.IsEnabled)
        {
            this.FilenameTextBox.Focus();
            this.FilenameTextBox.SelectAll();
        }
        else
        {
            this.StartingDatePicker.Focus();
            this.StartingDatePicker.SelectAll();
        }
    }
}
