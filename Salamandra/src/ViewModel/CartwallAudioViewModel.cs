/*
 * Edits one cart's audio data for the cart window. Loading measures the file only when no length
 * is stored. RefreshAudioDuration sets the length, resets the talk-over end to that length and may
 * fill in the name. ValidateAndCloseCommand runs its checks in a fixed order and stops at the
 * first failure. CloseWindow is raised with true only when every check passes.
 */
using Salamandra.Audio.Services;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Services;
using Salamandra.Strings;
using Salamandra.Windows.Commands;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// One cart's audio, edited on a copy: the caller takes CartwallAudio once the window closes
    /// with true.
    /// </summary>
    public class CartwallAudioViewModel
    {
        public CartwallAudio CartwallAudio { get; }

        public ICommand ValidateAndCloseCommand { get; }

        public event Action<bool>? CloseWindow;

        /// <summary>
        /// Shows a validation message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; } = message => MessageBox.Show(message, ViewsTexts.CartwallAudioWindow_WindowTitle, MessageBoxButton.OK, MessageBoxImage.Warning);

        public CartwallAudioViewModel(CartwallAudio cartwallAudio)
        {
            CartwallAudio = cartwallAudio.DeepCopy();

            ValidateAndCloseCommand = new RelayCommand(p => ValidateAndClose());
        }

        public void Loading()
        {
            // A length of zero or less counts as unknown, as for a new cart. A stored length is
            // kept, so a saved talk-over end is not reset on opening.
            if (CartwallAudio.LengthInMilisseconds <= 0)
                RefreshAudioDuration();
        }

        /// <summary>
        /// Reads the length of the file (none when it can't be read); the end position follows it,
        /// and a cart without a name takes the file's.
        /// </summary>
        public void RefreshAudioDuration()
        {
            // A blank filename skips the lookup, and a null duration from the lookup is handled
            // the same way.
            var duration = string.IsNullOrWhiteSpace(CartwallAudio.Filename) ? null : PlaylistManager.GetAudioFileDuration(CartwallAudio.Filename);

            CartwallAudio.LengthInMilisseconds = duration?.TotalMilliseconds ?? 0;
            // The end is reset to the full length, which validation rejects, so an enabled
            // talk-over end must be moved below the length before the cart is accepted.
            CartwallAudio.TalkOverEndPos = CartwallAudio.LengthInMilisseconds;

            // Without a length no end position can pass the range check, so the talk-over end is
            // switched off.
            if (duration == null)
                CartwallAudio.UseTalkOverEndPos = false;

            if (string.IsNullOrWhiteSpace(CartwallAudio.Name) && !string.IsNullOrWhiteSpace(CartwallAudio.Filename))
                CartwallAudio.Name = Path.GetFileNameWithoutExtension(CartwallAudio.Filename);
        }

        private void ValidateAndClose()
        {
            if (string.IsNullOrWhiteSpace(CartwallAudio.Filename))
            {
                ShowWarning(ViewsTexts.CartwallAudioWindow_Validation_Filename);
                return;
            }

            // The extension must match a SupportedAudioFormats entry as a case-insensitive suffix,
            // and the file must also exist on disk.
            if (!SoundEngine.SupportedAudioFormats.Any(x => CartwallAudio.Filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)) || !File.Exists(CartwallAudio.Filename))
            {
                ShowWarning(ViewsTexts.CartwallAudioWindow_Validation_SupportedFile);
                return;
            }

            if (string.IsNullOrWhiteSpace(CartwallAudio.Name))
            {
                ShowWarning(ViewsTexts.CartwallAudioWindow_Validation_Name);
                return;
            }

            // The end must lie strictly inside the track: for a 180000 ms track, 1 to 179999
            // passes, and the message shows the length as 180 seconds.
            if (CartwallAudio.UseTalkOverEndPos && (CartwallAudio.TalkOverEndPos <= 0 || CartwallAudio.TalkOverEndPos >= CartwallAudio.LengthInMilisseconds))
            {
                ShowWarning(string.Format(ViewsTexts.CartwallAudioWindow_Validation_TalkOverEndPosMinMax, CartwallAudio.LengthInMilisseconds / 1000));
                return;
            }

            // This is reached only when every check above passes; any failure returns earlier with
            // the window still open.
            CloseWindow?.Invoke(true);
        }
    }
}
