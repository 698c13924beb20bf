/*
 * View model for a window that creates or edits one sweeper audio entry, held in SweeperAudio. The
 * view binds to the entry and to the flags SweeperRequiresPath, CanUseTalkOver and
 * CanUseTalkOverPos, and runs the relay commands, which call the private methods below. File and
 * folder dialogs fill TargetPath or AudioPath, and picking an audio file reads its duration for
 * the talk-over end position. Changing the audio type clears the path, recomputes the flags and
 * resets the talk-over fields the new type cannot use. ValidateAndClose checks the entry step by
 * step, then updates friendly names and calls CloseWindow(true); Loading must run first so the
 * flags match the entry.
 */
using Ookii.Dialogs.Wpf;
using Salamandra.Audio.Services;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services;
using Salamandra.Services;
using Salamandra.Strings;
using Salamandra.Windows.Commands;
using Salamandra.Windows.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// Every setter in this class raises PropertyChanged only when the new value differs from the
    /// stored one.
    /// </summary>
    public class SweeperAudioViewModel : INotifyPropertyChanged
    {
        #region Services

        /// <summary>
        /// Used only by the two pre-listen commands to play the target file or the sweeper audio
        /// file.
        /// </summary>
        public PreListenService PreListenService
        {
            get
            {
                return preListenService;
            }
            set
            {
                if (object.Equals(preListenService, value))
                    return;

                preListenService = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PreListenService)));
            }
        }
        private PreListenService preListenService;


        #endregion

        #region Properties

        /// <summary>
        /// The entry being edited. In edit mode it holds whatever DeepCopy returned, not the
        /// instance passed to the constructor.
        /// </summary>
        public SweeperAudio SweeperAudio
        {
            get
            {
                return sweeperAudio;
            }
            set
            {
                if (object.Equals(sweeperAudio, value))
                    return;

                sweeperAudio = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SweeperAudio)));
            }
        }
        private SweeperAudio sweeperAudio;

        #region General

        /// <summary>
        /// True only for LocalFile and LocalFileRandom. When true, ValidateAndClose rejects an
        /// empty AudioPath.
        /// </summary>
        public bool SweeperRequiresPath
        {
            get
            {
                return sweeperRequiresPath;
            }
            set
            {
                if (sweeperRequiresPath == value)
                    return;

                sweeperRequiresPath = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SweeperRequiresPath)));
            }
        }
        private bool sweeperRequiresPath;

        /// <summary>
        /// Set from the audio type by UpdateSweeperCanUseTalkOver. When it is false,
        /// AudioTypeChanged clears every talk-over setting on the entry.
        /// </summary>
        public bool CanUseTalkOver
        {
            get
            {
                return canUseTalkOver;
            }
            set
            {
                if (canUseTalkOver == value)
                    return;

                canUseTalkOver = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanUseTalkOver)));
            }
        }
        private bool canUseTalkOver;

        /// <summary>
        /// True only for LocalFile. That is the one type whose file duration is read, so it is the
        /// only type where an end position can be checked against a known length.
        /// </summary>
        public bool CanUseTalkOverPos
        {
            get
            {
                return canUseTalkOverPos;
            }
            set
            {
                if (canUseTalkOverPos == value)
                    return;

                canUseTalkOverPos = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CanUseTalkOverPos)));
            }
        }
        private bool canUseTalkOverPos;

        /// <summary>
        /// Set to true only by the constructor that takes an existing entry. Nothing else in this
        /// class reads it.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return editMode;
            }
            set
            {
                if (editMode == value)
                    return;

                editMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EditMode)));
            }
        }
        private bool editMode;

        #endregion

        #region Commands

        public ICommand OpenTargetFileDialogCommand
        {
            get
            {
                return openTargetFileDialogCommand;
            }
            set
            {
                if (object.Equals(openTargetFileDialogCommand, value))
                    return;

                openTargetFileDialogCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenTargetFileDialogCommand)));
            }
        }
        private ICommand openTargetFileDialogCommand;

        public ICommand OpenAudioPathDialogCommand
        {
            get
            {
                return openAudioPathDialogCommand;
            }
            set
            {
                if (object.Equals(openAudioPathDialogCommand, value))
                    return;

                openAudioPathDialogCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenAudioPathDialogCommand)));
            }
        }
        private ICommand openAudioPathDialogCommand;

        /// <summary>
        /// Bound to the target type selector. Clearing the path stops a file path from staying in
        /// place for a folder type, or a folder for a file type.
        /// </summary>
        public ICommand TargetTypeChangedCommand
        {
            get
            {
                return targetTypeChangedCommand;
            }
            set
            {
                if (object.Equals(targetTypeChangedCommand, value))
                    return;

                targetTypeChangedCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TargetTypeChangedCommand)));
            }
        }
        private ICommand targetTypeChangedCommand;

        /// <summary>
        /// Bound to the audio type selector. Runs AudioTypeChanged, which resets the path, the
        /// flags and the talk-over fields.
        /// </summary>
        public ICommand AudioTypeChangedCommand
        {
            get
            {
                return audioTypeChangedCommand;
            }
            set
            {
                if (object.Equals(audioTypeChangedCommand, value))
                    return;

                audioTypeChangedCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AudioTypeChangedCommand)));
            }
        }
        private ICommand audioTypeChangedCommand;

        public ICommand ValidateAndCloseCommand
        {
            get
            {
                return validateAndCloseCommand;
            }
            set
            {
                if (object.Equals(validateAndCloseCommand, value))
                    return;

                validateAndCloseCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValidateAndCloseCommand)));
            }
        }
        private ICommand validateAndCloseCommand;

        public ICommand OpenTargetPreListenCommand
        {
            get
            {
                return openTargetPreListenCommand;
            }
            set
            {
                if (object.Equals(openTargetPreListenCommand, value))
                    return;

                openTargetPreListenCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenTargetPreListenCommand)));
            }
        }
        private ICommand openTargetPreListenCommand;

        public ICommand OpenAudioPreListenCommand
        {
            get
            {
                return openAudioPreListenCommand;
            }
            set
            {
                if (object.Equals(openAudioPreListenCommand, value))
                    return;

                openAudioPreListenCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenAudioPreListenCommand)));
            }
        }
        private ICommand openAudioPreListenCommand;

        #endregion

        #region Actions

        /// <summary>
        /// Supplied by the view. It is called with true only after every check in ValidateAndClose
        /// passes. If it is null, the checks and Closing still run but nothing closes.
        /// </summary>
        public Action<bool> CloseWindow
        {
            get
            {
                return closeWindow;
            }
            set
            {
                if (object.Equals(closeWindow, value))
                    return;

                closeWindow = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CloseWindow)));
            }
        }
        private Action<bool> closeWindow;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Starts with an empty entry. The flags stay false until Loading is called.
        /// </summary>
        public SweeperAudioViewModel(PreListenService preListenService)
        {
            PreListenService = preListenService;

            SweeperAudio = new SweeperAudio();

            OpenTargetFileDialogCommand = new RelayCommand(p => OpenTargetFileDialog());
            OpenAudioPathDialogCommand = new RelayCommand(p => OpenAudioPathDialog());
            TargetTypeChangedCommand = new RelayCommand(p => TargetTypeChanged());
            AudioTypeChangedCommand = new RelayCommand(p => AudioTypeChanged());
            ValidateAndCloseCommand = new RelayCommand(p => ValidateAndClose());

            // This CanExecute predicate matches the guards in OpenTargetPreListen. The button is
            // enabled only for an in-playlist target that has a path.
            OpenTargetPreListenCommand = new RelayCommand(p => OpenTargetPreListen(),
                p => SweeperAudio.SweeperTargetType == SweeperTargetType.InPlaylistPath && !string.IsNullOrEmpty(SweeperAudio.TargetPath));

            // Enabled only for a single local audio file with a path. Folders and history types
            // have no one file to play.
            OpenAudioPreListenCommand = new RelayCommand(p => OpenAudioPreListen(),
                p => SweeperAudio.SweeperAudioType == SweeperAudioType.LocalFile && !string.IsNullOrEmpty(SweeperAudio.AudioPath));
        }

        /// <summary>
        /// Chains to the first constructor, so the commands are built there. The empty entry made
        /// there is then replaced by the copy.
        /// </summary>
        public SweeperAudioViewModel(SweeperAudio sweeperAudio, PreListenService preListenService) : this(preListenService)
        {
            SweeperAudio = sweeperAudio.DeepCopy();
            EditMode = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Call once the view has loaded. It sets the flags from the current audio type and hooks
        /// command refresh to the SweeperAudio instance held at this moment.
        /// </summary>
        public void Loading()
        {
            UpdateSweeperRequiresPath();
            UpdateSweeperCanUseTalkOver();

            // The pre-listen buttons follow the types and paths as they are edited.
            SweeperAudio.PropertyChanged += (s, e) => new[] { OpenTargetPreListenCommand, OpenAudioPreListenCommand }.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs only after validation passes, so the friendly names come from the final paths
        /// before the caller reads the entry.
        /// </summary>
        private void Closing()
        {
            SweeperAudio.UpdateTargetFriendlyName();
            SweeperAudio.UpdateAudioPathFriendlyName();
        }

        /// <summary>
        /// The target type decides the dialog. InPlaylistPath picks one audio file, while SubFolder
        /// and LocalPath pick a folder. Cancelling leaves the entry unchanged, and any other target
        /// type throws NotImplementedException.
        /// </summary>
        private void OpenTargetFileDialog()
        {
            switch (SweeperAudio.SweeperTargetType)
            {
                case SweeperTargetType.InPlaylistPath:
                    // The filter lists the engine's supported formats. Its label is the first
                    // '|'-separated segment of the localized format text.
                    var openFileDialog = new Microsoft.Win32.OpenFileDialog
                    {
                        Filter = SoundEngine.SupportedAudioFormats.GetOpenFilterFromArray(ViewsTexts.FileFormats_Audio.Split('|')[0])
                    };

                    if (openFileDialog.ShowDialog() == true)
                    {
                        SweeperAudio.TargetPath = openFileDialog.FileName;
                        // A new target makes the old start position meaningless, so it is reset to
                        // 0.
                        RefreshTargetAudioPosition();
                    }
                    break;

                case SweeperTargetType.SubFolder:
                case SweeperTargetType.LocalPath:
                    var folderBrowserDialog = new VistaFolderBrowserDialog();

                    if (folderBrowserDialog.ShowDialog() == true)
                    {
                        SweeperAudio.TargetPath = folderBrowserDialog.SelectedPath;
                        RefreshTargetAudioPosition();
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The audio type decides the dialog. LocalFile picks one file and LocalFileRandom picks a
        /// folder. The three history types take no path, so nothing opens, and unknown types throw.
        /// </summary>
        private void OpenAudioPathDialog()
        {
            switch (SweeperAudio.SweeperAudioType)
            {
                case SweeperAudioType.LocalFile:
                    var openFileDialog = new Microsoft.Win32.OpenFileDialog
                    {
                        Filter = SoundEngine.SupportedAudioFormats.GetOpenFilterFromArray(ViewsTexts.FileFormats_Audio.Split('|')[0])
                    };

                    if (openFileDialog.ShowDialog() == true)
                    {
                        SweeperAudio.AudioPath = openFileDialog.FileName;
                        RefreshSweeperAudioDuration();
                    }
                    break;

                case SweeperAudioType.LocalFileRandom:
                    var folderBrowserDialog = new VistaFolderBrowserDialog();

                    if (folderBrowserDialog.ShowDialog() == true)
                    {
                        SweeperAudio.AudioPath = folderBrowserDialog.SelectedPath;
                        // For a folder, RefreshSweeperAudioDuration clears the length, because
                        // only a LocalFile has a readable duration.
                        RefreshSweeperAudioDuration();
                    }
                    break;

                case SweeperAudioType.LocalPlaybackArtistHistory:
                case SweeperAudioType.LocalPlaybackYearHistory:
                case SweeperAudioType.LocalPlaybackStyleHistory:
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void TargetTypeChanged()
        {
            SweeperAudio.TargetPath = string.Empty;
        }

        /// <summary>
        /// The flags are recomputed from the new type before they are read below, so the resets
        /// follow the type just chosen.
        /// </summary>
        private void AudioTypeChanged()
        {
            SweeperAudio.AudioPath = string.Empty;

            UpdateSweeperRequiresPath();
            UpdateSweeperCanUseTalkOver();

            // Clears every talk-over setting, including the stored length, because this type
            // cannot play under talk-over at all.
            if (CanUseTalkOver == false)
            {
                SweeperAudio.EnableTalkOver = false;
                SweeperAudio.WaitTalkOverEndToStart = false;
                SweeperAudio.UseTalkOverEndPos = false;
                SweeperAudio.TalkOverEndPos = 0;
                SweeperAudio.LengthInMilisseconds = 0;
            }

            // Example: switching from LocalFile to LocalFileRandom makes this flag false.
            // UseTalkOverEndPos is cleared and TalkOverEndPos and LengthInMilisseconds go to 0,
            // while EnableTalkOver keeps its value.
            if (CanUseTalkOverPos == false)
            {
                SweeperAudio.UseTalkOverEndPos = false;
                SweeperAudio.TalkOverEndPos = 0;
                SweeperAudio.LengthInMilisseconds = 0;
            }
        }

        /// <summary>
        /// Checks run in this order and stop at the first failure. A warning is shown and the
        /// window stays open, so the user can correct the field and try again.
        /// </summary>
        private void ValidateAndClose()
        {
            if (string.IsNullOrWhiteSpace(SweeperAudio.TargetPath))
            {
                ShowWarning(ViewsTexts.SweeperAudioWindow_Validation_EmptyTargetFile);
                return;
            }

            // Uses a case-insensitive suffix match against each supported format, so an upper-case
            // extension passes as well.
            if (SweeperAudio.SweeperTargetType == SweeperTargetType.InPlaylistPath && SoundEngine.SupportedAudioFormats.Any(x => SweeperAudio.TargetPath.EndsWith(x, StringComparison.OrdinalIgnoreCase)) == false)
            {
                ShowWarning(ViewsTexts.SweeperAudioWindow_Validation_TargetFileFormat);
                return;
            }

            // Only LocalFile and LocalFileRandom need an audio path. The history types pass with
            // an empty one.
            if (SweeperRequiresPath && string.IsNullOrWhiteSpace(SweeperAudio.AudioPath))
            {
                ShowWarning(ViewsTexts.SweeperAudioWindow_Validation_EmptyAudioPath);
                return;
            }

            // The same suffix test applies to a LocalFile sweeper. A LocalFileRandom folder path
            // is not checked for an extension.
            if (SweeperAudio.SweeperAudioType == SweeperAudioType.LocalFile && SoundEngine.SupportedAudioFormats.Any(x => SweeperAudio.AudioPath.EndsWith(x, StringComparison.OrdinalIgnoreCase)) == false)
            {
                ShowWarning(ViewsTexts.SweeperAudioWindow_Validation_AudioPathFormat);
                return;
            }

            if (SweeperAudio.EnableTalkOver && SweeperAudio.UseTalkOverEndPos)
            {
                // The end position must lie strictly inside the audio. Example: with
                // LengthInMilisseconds 30000, values above 0 and below 30000 pass. The default of
                // 30000 set by RefreshSweeperAudioDuration fails until the user lowers it.
                if (SweeperAudio.TalkOverEndPos <= 0 || SweeperAudio.TalkOverEndPos >= SweeperAudio.LengthInMilisseconds)
                {
                    ShowWarning(ViewsTexts.SweeperAudioWindow_Validation_TalkOverEndPosRange);
                    return;
                }
            }

            // Friendly names are updated before CloseWindow, so whoever reads the entry after the
            // window closes sees them.
            Closing();

            if (CloseWindow != null)
                CloseWindow(true);
        }

        /// <summary>
        /// Shows a modal warning box titled with the window title and blocks until the user
        /// dismisses it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowWarning(string message)
        {
            MessageBox.Show(message, ViewsTexts.SweeperAudioWindow_Window_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Repeats the CanExecute checks because Execute can be called without them, and it also
        /// skips whitespace-only paths.
        /// </summary>
        private void OpenTargetPreListen()
        {
            if (SweeperAudio.SweeperTargetType != SweeperTargetType.InPlaylistPath)
                return;

            if (string.IsNullOrWhiteSpace(SweeperAudio.TargetPath))
                return;

            PreListenService.OpenPreListen(SweeperAudio.TargetPath, false);
        }

        /// <summary>
        /// Plays the sweeper file at the entry's own Volume, so the preview matches the configured
        /// level.
        /// </summary>
        private void OpenAudioPreListen()
        {
            if (SweeperAudio.SweeperAudioType != SweeperAudioType.LocalFile)
                return;

            if (string.IsNullOrWhiteSpace(SweeperAudio.AudioPath))
                return;

            PreListenService.OpenPreListen(SweeperAudio.AudioPath, SweeperAudio.Volume);
        }

        /// <summary>
        /// The throw for unknown types means any new SweeperAudioType must be handled here, in
        /// UpdateSweeperCanUseTalkOver and in OpenAudioPathDialog.
        /// </summary>
        private void UpdateSweeperRequiresPath()
        {
            switch (SweeperAudio.SweeperAudioType)
            {
                case SweeperAudioType.LocalFile:
                case SweeperAudioType.LocalFileRandom:
                    SweeperRequiresPath = true;
                    break;

                case SweeperAudioType.LocalPlaybackArtistHistory:
                case SweeperAudioType.LocalPlaybackYearHistory:
                case SweeperAudioType.LocalPlaybackStyleHistory:
                    SweeperRequiresPath = false;
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Every listed type allows talk-over, but only LocalFile allows an end position, since it
        /// is the only type with a single file whose length is known.
        /// </summary>
        private void UpdateSweeperCanUseTalkOver()
        {
            switch (SweeperAudio.SweeperAudioType)
            {
                case SweeperAudioType.LocalFile:
                    CanUseTalkOver = true;
                    CanUseTalkOverPos = true;
                    break;

                case SweeperAudioType.LocalFileRandom:
                    CanUseTalkOver = true;
                    CanUseTalkOverPos = false;
                    break;

                case SweeperAudioType.LocalPlaybackArtistHistory:
                case SweeperAudioType.LocalPlaybackYearHistory:
                case SweeperAudioType.LocalPlaybackStyleHistory:
                    CanUseTalkOver = true;
                    CanUseTalkOverPos = false;
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Resets the target start position to 0 whenever a new target is chosen.
        /// </summary>
        public void RefreshTargetAudioPosition()
        {
            SweeperAudio.TargetPosInSeconds = 0;
        }

        /// <summary>
        /// Puts the entry back to having no known length and no end position. Used when no single
        /// readable file is selected.
        /// </summary>
        private void ClearSweeperAudioDuration()
        {
            SweeperAudio.UseTalkOverEndPos = false;
            SweeperAudio.LengthInMilisseconds = 0;
            SweeperAudio.TalkOverEndPos = 0;
        }

        /// <summary>
        /// Example: a LocalFile whose duration is 2 minutes 30 seconds gives 150000 for both
        /// LengthInMilisseconds and TalkOverEndPos, so the end position starts at the very end. On
        /// success UseTalkOverEndPos keeps its value.
        /// </summary>
        public void RefreshSweeperAudioDuration()
        {
            if (string.IsNullOrWhiteSpace(SweeperAudio.AudioPath) || SweeperAudio.SweeperAudioType != SweeperAudioType.LocalFile)
            {
                ClearSweeperAudioDuration();
                return;
            }

            var duration = PlaylistManager.GetAudioFileDuration(SweeperAudio.AudioPath);
            // A null duration means the file's length could not be read. In that case the fields
            // are cleared rather than left holding the previous file's values.
            if (duration != null)
            {
                SweeperAudio.LengthInMilisseconds = ((TimeSpan)duration).TotalMilliseconds;
                SweeperAudio.TalkOverEndPos = SweeperAudio.LengthInMilisseconds;
                return;
            }

            ClearSweeperAudioDuration();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called by every property setter above, only after the backing field has changed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion

        #endregion
    }
}
