/*
 * Lets the user edit the sweeper list on copies. Loading fills Sweepers with deep copies of the
 * manager's sweepers. EditSweeper replaces the selected item after a confirmed dialog, and
 * SortSweepers reorders the collection in place. Closing either hands the edited list to
 * SweeperManager and saves it to the file named in SweeperSettings, or asks before discarding
 * edits. The dialog and question methods are protected virtual, so a subclass can answer them
 * without windows.
 */
using Salamandra.Common.Extensions;
using Salamandra.Engine.Comparer;
using Salamandra.Engine.Domain.Settings;
using Salamandra.Engine.Domain.Sweepers;
using Salamandra.Engine.Services;
using Salamandra.Services;
using Salamandra.Strings;
using Salamandra.Views;
using Salamandra.Windows.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace Salamandra.ViewModel
{
    /// <summary>
    /// The sweeper list window: a copy of the sweepers is edited, sorted by the three columns, and
    /// on confirm handed to the SweeperManager and saved to the sweepers file.
    /// </summary>
    public class SweeperListViewModel
    {
        #region Fields, Properties

        /// <summary>
        /// Set only by EditSweeper and cleared by Loading and a successful save; sorting alone does
        /// not set it.
        /// </summary>
        private bool _changed;

        public SweeperManager SweeperManager { get; }
        public ApplicationSettings ApplicationSettings { get; }
        public PreListenService PreListenService { get; }

        /// <summary>
        /// The edited copies that the view binds to.
        /// </summary>
        public WpfObservableRangeCollection<SweeperAudio> Sweepers { get; } = new();
        public SweeperAudio? SelectedSweeper { get; set; }

        /// <summary>
        /// Null until the first sort; SortSweepers compares it with the new criteria to decide the
        /// direction.
        /// </summary>
        public SweeperSortCriteria? SweeperSortCriteria { get; private set; }
        public SortDirection SweeperSortDirection { get; private set; }

        public ICommand EditSweeperCommand { get; }
        public ICommand SortSweepersCommand { get; }

        #endregion

        /// <summary>
        /// Raised after each sort, once the collection holds the new order.
        /// </summary>
        public event Action? RefreshListAdorners;

        public SweeperListViewModel(SweeperManager sweeperManager, ApplicationSettings applicationSettings, PreListenService preListenService)
        {
            SweeperManager = sweeperManager;
            ApplicationSettings = applicationSettings;
            PreListenService = preListenService;

            EditSweeperCommand = new RelayCommand(p => EditSweeper());
            // The command parameter must be a SweeperSortCriteria value, because it is cast
            // directly.
            SortSweepersCommand = new RelayCommand(p => SortSweepers((SweeperSortCriteria)p!));
        }

        #region Methods

        /// <summary>
        /// The window edits copies, so a cancelled window leaves the sweepers as they were.
        /// </summary>
        public void Loading()
        {
            // Deep copies mean dialog edits never reach the manager's objects until Closing
            // commits them.
            Sweepers.Clear();
            Sweepers.AddRange(SweeperManager.Sweepers.Select(x => x.DeepCopy()));
            _changed = false;
        }

        /// <summary>
        /// Confirmed: the list goes to the manager and is saved (false keeps the window open when
        /// saving fails). Not confirmed: unsaved edits are discarded only if the user agrees.
        /// </summary>
        public bool Closing(bool confirmed)
        {
            // Returning true lets the window close. With no edits it closes without asking;
            // otherwise AskDiscardChanges decides.
            if (!confirmed)
                return !_changed || AskDiscardChanges();

            // A new collection is built from the edited list, so the window's collection and the
            // manager's are separate objects afterwards.
            SweeperManager.Sweepers = new WpfObservableRangeCollection<SweeperAudio>(Sweepers);

            try
            {
                SweeperManager.SaveToFile(ApplicationSettings.SweeperSettings.SweepersFilename);
            }
            catch (Exception ex)
            {
                // Returning false keeps the window open; the manager already holds the new list at
                // this point.
                ShowError($"{ViewsTexts.SweeperListWindow_Error_SavingList} {ex.Message}");
                return false;
            }

            _changed = false;
            return true;
        }

        private void EditSweeper()
        {
            // With nothing selected, the command does nothing.
            var sweeper = SelectedSweeper;
            if (sweeper == null)
                return;

            var sweeperAudioViewModel = new SweeperAudioViewModel(sweeper, PreListenService);

            // Anything other than true, including null from closing the dialog, leaves the list
            // unchanged.
            if (ShowSweeperAudioDialog(sweeperAudioViewModel) != true)
                return;

            // The item's current position, which sorting may have changed since Loading.
            var index = Sweepers.IndexOf(sweeper);
            Sweepers[index] = sweeperAudioViewModel.SweeperAudio;
            SelectedSweeper = sweeperAudioViewModel.SweeperAudio;
            _changed = true;
        }

        /// <summary>
        /// The same column again reverses the order; another column sorts ascending.
        /// </summary>
        private void SortSweepers(SweeperSortCriteria criteria)
        {
            // The same column while ascending flips to descending; every other case sorts
            // ascending. For example, AudioTrack, AudioTrack, AudioTrack, then TargetPosition
            // gives ascending, descending, ascending, ascending.
            SweeperSortDirection = SweeperSortCriteria == criteria && SweeperSortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
            SweeperSortCriteria = criteria;

            // TargetPosition sorts by its number; TargetPath and any other value sort by the
            // target's friendly name.
            Func<SweeperAudio, object> key = criteria switch
            {
                Engine.Comparer.SweeperSortCriteria.AudioTrack => x => x.AudioPathFriendlyName,
                Engine.Comparer.SweeperSortCriteria.TargetPosition => x => x.TargetPosInSeconds,
                _ => x => x.TargetPathFriendlyName
            };

            // ToList is needed because OrderBy is lazy and would otherwise read the collection
            // after Clear has emptied it. OrderBy is stable, so equal keys keep their current
            // order.
            var sorted = (SweeperSortDirection == SortDirection.Ascending ? Sweepers.OrderBy(key) : Sweepers.OrderByDescending(key)).ToList();

            // Sorted in place: the window's filter is set on this collection's view.
            Sweepers.Clear();
            Sweepers.AddRange(sorted);

            RefreshListAdorners?.Invoke();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool? ShowSweeperAudioDialog(SweeperAudioViewModel sweeperAudioViewModel)
        {
            // The owner is the active window, or null when none is active.
            var window = new SweeperAudioWindow(sweeperAudioViewModel)
            {
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
            };

            return window.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool AskDiscardChanges()
        {
            // Only Yes discards; No keeps the window open.
            return MessageBox.Show(ViewsTexts.SweeperListWindow_Question_AreYouSureToDiscard, ViewsTexts.SweeperListWindow_Window_Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowError(string message)
        {
            // Shown when saving fails, with the exception's message appended.
            MessageBox.Show(message, ViewsTexts.SweeperListWindow_Window_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion
    }
}
