/*
 * Backs the file types window. The constructor deep-copies the settings' types into FileTypes and
 * selects the first one. The commands then add and remove types and folders on these copies, and
 * their enabled state follows the selected type and folder. Validate checks each type in list
 * order, stops at the first problem, and only then hands the list to the settings. Focus, warnings
 * and folder picking go through delegates that can be replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Strings;
using Salamandra.Windows.Commands;
using Salamandra.Windows.Extensions;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// View model for the file types window. It edits copies of the file types of FileTypeSettings;
    /// only a successful Validate writes them back.
    /// </summary>
    public class FileTypesViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The settings whose FileTypes list Validate replaces; nothing else in this class writes
        /// to it.
        /// </summary>
        private readonly FileTypeSettings _fileTypeSettings;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Set by the window: puts the focus on the name box.
        /// </summary>
        public Action FocusOnTypeName { get; set; }

        /// <summary>
        /// Shows a validation message; replaced where no window may be shown.
        /// </summary>
        public Action<string> ShowWarning { get; set; }

        /// <summary>
        /// Picks a folder to add; null when cancelled.
        /// </summary>
        public Func<string?> PickFolder { get; set; }

        public ObservableCollection<AudioFileType> FileTypes { get; }

        public List<IdentifierType> IdentifierTypes { get; }
        public List<IdentifierSearchType> IdentifierSearchTypes { get; }

        public AudioFileType? SelectedFileType
        {
            get
            {
                return selectedFileType;
            }
            set
            {
                if (object.Equals(selectedFileType, value))
                    return;

                selectedFileType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedFileType)));
                // The three commands guarded by the selection are told to re-check whether they
                // can run.
                new[] { DeleteTypeCommand, AddFolderCommand, DeleteFolderCommand }.RaiseCanExecuteChanged();
            }
        }
        private AudioFileType? selectedFileType;

        public string? SelectedFolder
        {
            get { return selectedFolder; }
            // Raises no PropertyChanged; only the delete-folder command's enabled state is
            // refreshed.
            set { selectedFolder = value; (DeleteFolderCommand as RelayCommand)?.RaiseCanExecuteChanged(); }
        }
        private string? selectedFolder;

        public ICommand NewTypeCommand { get; }
        public ICommand DeleteTypeCommand { get; }
        public ICommand AddFolderCommand { get; }
        public ICommand DeleteFolderCommand { get; }

        public FileTypesViewModel(FileTypeSettings fileTypeSettings)
        {
            _fileTypeSettings = fileTypeSettings;
            // Does nothing until the window assigns it.
            FocusOnTypeName = () => { };
            ShowWarning = text => MessageBox.Show(text, ViewsTexts.FileTypesWindow_Window_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            // The default picker returns the chosen folder, or null when the dialog is cancelled.
            PickFolder = () =>
            {
                var dialog = new Microsoft.Win32.OpenFolderDialog();
                return dialog.ShowDialog() == true ? dialog.FolderName : null;
            };

            // Deep copies leave the settings' own types unchanged unless Validate passes.
            FileTypes = new ObservableCollection<AudioFileType>(fileTypeSettings.FileTypes.Select(x => x.DeepCopy()));
            SelectedFileType = FileTypes.FirstOrDefault();

            // Aliases (one value under two names) are listed once.
            IdentifierTypes = Enum.GetValues<IdentifierType>().Distinct().ToList();
            IdentifierSearchTypes = Enum.GetValues<IdentifierSearchType>().Distinct().ToList();

            NewTypeCommand = new RelayCommand(p => NewType());
            // Delete and add-folder need a selected type; delete-folder also needs a selected
            // folder.
            DeleteTypeCommand = new RelayCommand(p => DeleteType(), p => SelectedFileType != null);
            AddFolderCommand = new RelayCommand(p => AddFolder(), p => SelectedFileType != null);
            DeleteFolderCommand = new RelayCommand(p => DeleteFolder(), p => SelectedFileType != null && SelectedFolder != null);
        }

        private void NewType()
        {
            // A new type starts without a name, so Validate stops on it until a name is typed.
            var fileType = new AudioFileType();
            FileTypes.Add(fileType);
            SelectedFileType = fileType;
            FocusOnTypeName();
        }

        private void DeleteType()
        {
            if (SelectedFileType == null)
                return;

            // A special type gets a question that names it, while other types get the plain
            // question. Any answer other than Yes cancels.
            if (MessageBox.Show(SelectedFileType.SpecialType ? string.Format(ViewsTexts.FileTypesView_DeleteSpecialType, SelectedFileType.Name) : ViewsTexts.FileTypesView_AreYouSureDelete, ViewsTexts.FileTypesWindow_Window_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            FileTypes.Remove(SelectedFileType);
            // The selection moves to the first remaining type, or to null when none remain.
            SelectedFileType = FileTypes.FirstOrDefault();
        }

        private void AddFolder()
        {
            // The picker opens before the selection is checked; a cancelled pick or no selection
            // adds nothing.
            var folder = PickFolder();
            if (SelectedFileType == null || string.IsNullOrEmpty(folder))
                return;

            // Folders are compared without case, so "Music" and "MUSIC" count as the same folder.
            if (SelectedFileType.Folders.Contains(folder, StringComparer.OrdinalIgnoreCase))
            {
                ShowWarning(ViewsTexts.FileTypesView_Validation_FolderAlreadyUsed);
                return;
            }

            // The folder is added in place to the selected type's copy.
            SelectedFileType.Folders.Add(folder);
        }

        private void DeleteFolder()
        {
            if (SelectedFileType != null && SelectedFolder != null)
                SelectedFileType.Folders.Remove(SelectedFolder);
        }

        /// <summary>
        /// The first failing type is selected and its message shown; an empty name also takes the
        /// focus. When every type passes, the edited list replaces the settings' list.
        /// </summary>
        public bool Validate()
        {
            foreach (var fileType in FileTypes)
            {
                // Stays null when the type passes every check below.
                string? message = null;

                // The window's custom template is a template file.
                if (fileType.UseCustomNowPlayingTemplate && fileType.NowPlayingTemplateType == NowPlayingTemplateType.Default)
                    fileType.NowPlayingTemplateType = NowPlayingTemplateType.TextFile;

                // Only the first failing check is reported, in this order: name, identifier or
                // folders, folders for an identifier-and-folder search, duplicate folders ignoring
                // case, then the template file. For example, a custom template whose type was
                // Default was turned into TextFile above, so it fails here when no template file
                // is set.
                if (string.IsNullOrWhiteSpace(fileType.Name))
                    message = ViewsTexts.CartwallAudioWindow_Validation_Name;
                else if (string.IsNullOrWhiteSpace(fileType.Identifier) && fileType.Folders.Count == 0)
                    message = string.Format(ViewsTexts.FileTypesView_Validation_IdentifierWithoutString, fileType.Name);
                else if (fileType.IdentifierSearchType == IdentifierSearchType.IdentifierAndFolder && fileType.Folders.Count == 0)
                    message = string.Format(ViewsTexts.FileTypesView_Validation_IdentifierWithoutFolders, fileType.Name);
                else if (fileType.Folders.Distinct(StringComparer.OrdinalIgnoreCase).Count() != fileType.Folders.Count)
                    message = ViewsTexts.FileTypesView_Validation_FolderAlreadyUsed;
                else if (fileType.UseCustomNowPlayingTemplate && fileType.NowPlayingTemplateType == NowPlayingTemplateType.TextFile &&
                    string.IsNullOrWhiteSpace(fileType.NowPlayingTemplateFile))
                    message = string.Format(ViewsTexts.FileTypesView_Validation_IdentifierWithoutNowPlayingTemplate, fileType.Name);

                if (message != null)
                {
                    // Selecting the failing type shows it in the editor before the warning
                    // appears.
                    SelectedFileType = fileType;
                    ShowWarning(message);
                    if (string.IsNullOrWhiteSpace(fileType.Name))
                        FocusOnTypeName();
                    return false;
                }
            }

            // Reached only when every type passed. The settings get a new list holding the edited
            // copies.
            _fileTypeSettings.FileTypes = FileTypes.ToList();
            return true;
        }
    }
}
