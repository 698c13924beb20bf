/*
 * Stages the security options for the settings window. Loading copies the enable flag and the
 * selected action keys from the shared SecuritySettings and clears the three password fields.
 * Validate compares the staged values with the stored ones, and Apply writes them back.
 * SettingsViewModel calls these in that order, and calls Apply only after Validate returned true.
 * FocusPasswordInput lets the view put the cursor on the current-password box when that check
 * fails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Strings;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// One action of the security list: its key (kept in SecuritySettings) and whether it needs the
    /// password.
    /// </summary>
    public class SecurityActionOption
    {
        /// <summary>
        /// The string stored in SecuritySettings.Actions; Loading and Apply match options to
        /// settings by this key alone.
        /// </summary>
        public string Key { get; }
        public string Name { get; }
        /// <summary>
        /// Has no change notification of its own; Loading sets it directly.
        /// </summary>
        public bool IsSelected { get; set; }

        public SecurityActionOption(string key, string name)
        {
            Key = key;
            Name = name;
        }
    }

    /// <summary>
    /// Password change, removal and the actions it guards, edited inside the settings window. The
    /// settings are written only by Apply, after Validate passed.
    /// </summary>
    public class SecurityViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The live settings object; only Apply writes to it.
        /// </summary>
        private readonly SecuritySettings _securitySettings;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raised only by Validate, when the current-password check fails.
        /// </summary>
        public event Action? FocusPasswordInput;

        /// <summary>
        /// Shows a validation message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; }

        public bool EnableSecurity { get => enableSecurity; set => Set(ref enableSecurity, value); }
        private bool enableSecurity;

        public string CurrentPassword { get => currentPassword; set => Set(ref currentPassword, value); }
        private string currentPassword = string.Empty;

        public string NewPassword { get => newPassword; set => Set(ref newPassword, value); }
        private string newPassword = string.Empty;

        public string ConfirmPassword { get => confirmPassword; set => Set(ref confirmPassword, value); }
        private string confirmPassword = string.Empty;

        public List<SecurityActionOption> Actions { get; }

        public SecurityViewModel(SecuritySettings securitySettings)
        {
            _securitySettings = securitySettings;
            // SettingsViewModel replaces this so its own ShowWarning shows the message.
            ShowWarning = text => MessageBox.Show(text, ViewsTexts.SettingsWindow_Security, MessageBoxButton.OK, MessageBoxImage.Warning);

            // The order of this list matters: Validate compares keys in this order, and Apply
            // stores them in this order. For example, stored ["SweeperList","Settings"] with both
            // selected here gives ["Settings","SweeperList"], which Validate counts as a change.
            Actions = new List<SecurityActionOption>
            {
                new SecurityActionOption("Settings", ViewsTexts.SettingsWindow_WindowTitle),
                new SecurityActionOption("FileTypes", ViewsTexts.MainWindow_Menu_FileTypes),
                new SecurityActionOption("SoundProcessing", ViewsTexts.MainWindow_Menu_SoundProcessing),
                new SecurityActionOption("SweeperList", ViewsTexts.MainWindow_Menu_SweeperList),
                new SecurityActionOption("CartwallSettings", ViewsTexts.MainWindow_Menu_CartwallSettings),
            };
        }

        public void Loading()
        {
            EnableSecurity = _securitySettings.EnableSecurity;
            // Nothing typed before survives a reload; each property raises PropertyChanged only if
            // it was not already empty.
            CurrentPassword = NewPassword = ConfirmPassword = string.Empty;
            // Stored keys not in Actions are ignored here; an option whose key isn't stored starts
            // unselected.
            foreach (var action in Actions)
                action.IsSelected = _securitySettings.Actions.Contains(action.Key);
        }

        /// <summary>
        /// With a password set, any change needs the current one. A new password must be confirmed;
        /// enabled security needs a password and at least one action.
        /// </summary>
        public bool Validate()
        {
            // A change is a typed new password, a flipped enable flag, or a different selected key
            // sequence. Stored keys are first filtered to those known in Actions.
            bool changed = !string.IsNullOrEmpty(NewPassword) || EnableSecurity != _securitySettings.EnableSecurity ||
                !Actions.Where(x => x.IsSelected).Select(x => x.Key).SequenceEqual(_securitySettings.Actions.Where(x => Actions.Any(a => a.Key == x)));

            // The current password is asked for only when something changed and a password is
            // already stored; with no stored password, any change passes this check.
            if (changed && !string.IsNullOrEmpty(_securitySettings.Password) && CurrentPassword != _securitySettings.Password)
            {
                // An empty entry gets the "required" message; a non-empty wrong one gets the
                // wrong-password message.
                ShowWarning(string.IsNullOrEmpty(CurrentPassword) ? ViewsTexts.SecurityView_Validation_PasswordRequired : ViewsTexts.Misc_WrongPassword);
                FocusPasswordInput?.Invoke();
                return false;
            }

            // Runs even when no new password was typed, so New "" with Confirm "a" fails.
            if (NewPassword != ConfirmPassword)
            {
                ShowWarning(ViewsTexts.SecurityView_Validation_ConfirmationDoesntMatch);
                return false;
            }

            // Turning security on needs either a new password or one already stored.
            if (EnableSecurity && string.IsNullOrEmpty(NewPassword) && string.IsNullOrEmpty(_securitySettings.Password))
            {
                ShowWarning(ViewsTexts.SecurityView_Validation_PasswordRequired);
                return false;
            }

            if (EnableSecurity && !Actions.Any(x => x.IsSelected))
            {
                ShowWarning(ViewsTexts.SecurityView_Validation_ActionsRequired);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disabled security clears the password.
        /// </summary>
        public void Apply()
        {
            _securitySettings.EnableSecurity = EnableSecurity;
            if (!EnableSecurity)
                _securitySettings.Password = string.Empty;
            else if (!string.IsNullOrEmpty(NewPassword))
                _securitySettings.Password = NewPassword;

            // Replaces the stored list, so keys not present in Actions are dropped.
            _securitySettings.Actions = Actions.Where(x => x.IsSelected).Select(x => x.Key).ToList();
            CurrentPassword = NewPassword = ConfirmPassword = string.Empty;
        }

        /// <summary>
        /// Raises PropertyChanged only when the value really differs; the name is that of the
        /// calling property.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
