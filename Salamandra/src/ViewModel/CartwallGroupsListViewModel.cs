/*
 * Backs the cartwall groups window. Loading fills Groups with deep copies of the manager's groups
 * and selects the group stored in the settings. The commands change only these copies and mark
 * them as changed. A confirmed Closing swaps the copies into the manager, writes the cartwall file
 * and records the selected group. An unconfirmed Closing asks first only when something changed.
 * Message boxes and the cart dialog sit in separate non-inlined methods, and
 * ShowCartwallAudioDialog and AskDiscardChanges are virtual.
 */
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain.Cartwall;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Services;
using Salamandra.Strings;
using Salamandra.Views;
using Salamandra.Windows.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// The cartwall groups (tabs) and their carts, edited on copies; a confirmed close hands them to
    /// the CartwallManager and saves the cartwall file.
    /// </summary>
    public class CartwallGroupsListViewModel : INotifyPropertyChanged
    {
        #region Fields, Properties

        /// <summary>
        /// Set by each command that edits groups or carts, and cleared by Loading and by a
        /// successful confirmed Closing. An unconfirmed Closing reads it to decide whether to ask
        /// before discarding.
        /// </summary>
        private bool _changed;
        private CartwallGroup? selectedGroup;

        public CartwallManager CartwallManager { get; }
        public ApplicationSettings ApplicationSettings { get; }

        public WpfObservableRangeCollection<CartwallGroup> Groups { get; } = new();

        public CartwallGroup? SelectedGroup
        {
            get { return selectedGroup; }
            // An equal value returns early, so no change notification is raised.
            set { if (Equals(selectedGroup, value)) return; selectedGroup = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedGroup))); }
        }

        /// <summary>
        /// Raises no notification; the edit and delete commands read it.
        /// </summary>
        public CartwallAudio? SelectedAudio { get; set; }

        public ICommand NewGroupCommand { get; }
        public ICommand DeleteGroupCommand { get; }
        public ICommand NewCartwallAudioCommand { get; }
        public ICommand EditCartwallAudioCommand { get; }
        public ICommand DeleteCartwallAudioCommand { get; }

        #endregion

        #region Events

        public event Action? FocusNameTextBox;
        public event Action? HideWindow;
        public event Action<bool?>? CloseWindow;
        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        public CartwallGroupsListViewModel(CartwallManager cartwallManager, ApplicationSettings applicationSettings)
        {
            CartwallManager = cartwallManager;
            ApplicationSettings = applicationSettings;

            NewGroupCommand = new RelayCommand(p => NewGroup());
            DeleteGroupCommand = new RelayCommand(p => DeleteGroup());
            NewCartwallAudioCommand = new RelayCommand(p => NewCartwallAudio());
            // Edit does nothing while no cart is selected.
            EditCartwallAudioCommand = new RelayCommand(p => { if (SelectedAudio != null) EditCartwallAudio(SelectedAudio); });
            DeleteCartwallAudioCommand = new RelayCommand(p => DeleteCartwallAudio());
        }

        #region Methods

        public void Loading()
        {
            Groups.Clear();
            // The manager's own groups stay untouched until a confirmed Closing hands these copies
            // over.
            Groups.AddRange(CartwallManager.Groups.Select(x => x.DeepCopy()));
            // When the stored id matches no group, the first group is used; with no groups the
            // selection is null.
            SelectedGroup = Groups.FirstOrDefault(x => x.Id == ApplicationSettings.CartwallSettings.CurrentGroupId) ?? Groups.FirstOrDefault();
            // Freshly loaded copies count as unchanged.
            _changed = false;
        }

        /// <summary>
        /// Confirmed: the groups go to the manager and are saved to the cartwall file (false keeps
        /// the window open when that fails), and the selected group becomes the one the cart keys
        /// play (kept with the settings). Not confirmed: changes are dropped if the user agrees.
        /// </summary>
        public bool Closing(bool confirmed)
        {
            if (!confirmed)
                return !_changed || AskDiscardChanges();

            // The swap happens before the save, so the manager already holds the edited groups
            // when the save throws.
            CartwallManager.SwapGroups(Groups.ToList());

            try
            {
                CartwallManager.SaveToFile(ApplicationSettings.CartwallSettings.CartwallFilename);
            }
            catch (Exception ex)
            {
                ShowError($"{ViewsTexts.CartwallGroupsListWindow_Error_SaveCartwall} {ex.Message}");
                return false;
            }

            // With no group selected, the stored current group id stays as it was.
            if (SelectedGroup != null)
                ApplicationSettings.CartwallSettings.CurrentGroupId = SelectedGroup.Id;

            _changed = false;
            return true;
        }

        private void NewGroup()
        {
            // The new id is one past the highest id, not the count: groups 1, 2 and 5 give 6, and
            // an empty list starts at 1.
            var group = new CartwallGroup { Id = Groups.Count == 0 ? 1 : Groups.Max(x => x.Id) + 1, Name = ViewsTexts.CartwallGroupsListWindow_CartwallTab };
            Groups.Add(group);
            SelectedGroup = group;
            _changed = true;

            // Lets the view move the focus to the name box, so the default tab name can be typed
            // over.
            FocusNameTextBox?.Invoke();
        }

        private void DeleteGroup()
        {
            if (SelectedGroup == null || !Confirm(ViewsTexts.CartwallGroupsListWindow_AreYouSureDeleteGroup))
                return;

            Groups.Remove(SelectedGroup);
            // The selection moves to the first remaining group, or to null when none remain.
            SelectedGroup = Groups.FirstOrDefault();
            _changed = true;
        }

        private void NewCartwallAudio()
        {
            // Nothing happens while no group is selected or once the group holds MaxAudiosInGroup
            // carts.
            if (SelectedGroup != null && SelectedGroup.Audios.Count < CartwallManager.MaxAudiosInGroup)
                EditCartwallAudio(null);
        }

        /// <summary>
        /// A new cart (null) or a copy of the selected one is edited; confirmed, it takes its place in
        /// the group. The group gets a new list so the view shows the change.
        /// </summary>
        private void EditCartwallAudio(CartwallAudio? cartwallAudio)
        {
            var group = SelectedGroup;
            if (group == null)
                return;

            var isNew = cartwallAudio == null;
            // A new cart takes one past the group's highest cart id, so carts 1 and 3 give 4. An
            // existing cart is passed as is, and CartwallAudioViewModel edits a deep copy of it.
            var cartwallAudioViewModel = new CartwallAudioViewModel(cartwallAudio ?? new CartwallAudio { Id = group.Audios.Count == 0 ? 1 : group.Audios.Max(x => x.Id) + 1 });

            // A dialog that returns false or null leaves the group as it was.
            if (ShowCartwallAudioDialog(cartwallAudioViewModel) != true)
                return;

            // The group's current list is not modified; a new list holds the result.
            var audios = new List<CartwallAudio>(group.Audios);
            // A new cart is appended at the end, and an edited copy replaces the original at the
            // index IndexOf finds.
            if (isNew)
                audios.Add(cartwallAudioViewModel.CartwallAudio);
            else
                audios[audios.IndexOf(cartwallAudio!)] = cartwallAudioViewModel.CartwallAudio;

            group.Audios = audios;
            _changed = true;
        }

        private void DeleteCartwallAudio()
        {
            if (SelectedGroup == null || SelectedAudio == null)
                return;

            // Builds a filtered list without the selected cart and assigns it, instead of removing
            // from the existing list.
            SelectedGroup.Audios = SelectedGroup.Audios.Where(x => x != SelectedAudio).ToList();
            _changed = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool? ShowCartwallAudioDialog(CartwallAudioViewModel cartwallAudioViewModel)
        {
            // The dialog is owned by the currently active window, or by none when no window is
            // active. ShowDialog blocks until the cart window closes and returns its result.
            var window = new CartwallAudioWindow(cartwallAudioViewModel)
            {
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
            };

            return window.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool AskDiscardChanges() => Confirm(ViewsTexts.CartwallGroupsListWindow_Question_AreYouSureToDiscard);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool Confirm(string question)
        {
            // Only Yes counts as agreement; No gives false.
            return MessageBox.Show(question, ViewsTexts.CartwallGroupsListWindow_WindowTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowError(string message)
        {
            MessageBox.Show(message, ViewsTexts.CartwallGroupsListWindow_WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
