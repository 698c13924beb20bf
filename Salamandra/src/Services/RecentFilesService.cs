/*
 * Keeps a list of recently opened files for a WPF view, ordered newest first and capped at five
 * entries by updates. Initialize loads a list as given. UpsertFileInfo either refreshes the date
 * of the entry with a matching Filename or adds a new one. Both update paths then re-sort and
 * trim, replacing the whole collection so listeners see RecentFileInfos and HasFiles change.
 */
using Salamandra.Engine.Domain;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Salamandra.Services
{
    public class RecentFilesService : INotifyPropertyChanged
    {
        public const int MaxRecentFilesEntry = 5;

        private WpfObservableRangeCollection<RecentFileInfo> _recentFileInfos;
        public WpfObservableRangeCollection<RecentFileInfo> RecentFileInfos
        {
            get => _recentFileInfos;
            // HasFiles is raised here too because it is computed from the collection, so bound
            // views stay in step.
            private set
            {
                if (Equals(_recentFileInfos, value))
                {
                    return;
                }

                _recentFileInfos = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasFiles)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecentFileInfos)));
            }
        }
        public bool HasFiles => RecentFileInfos.Count > 0;

        public event PropertyChangedEventHandler PropertyChanged;

        public RecentFilesService()
        {
            RecentFileInfos = new WpfObservableRangeCollection<RecentFileInfo>();
        }

        public void Initialize(List<RecentFileInfo> infos)
        {
            RecentFileInfos.Clear();
            RecentFileInfos.AddRange(infos);
            // No sort or cap is applied here, so the list keeps the order and length it was given.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasFiles)));
        }

        public void UpsertFileInfo(RecentFileInfo recentFileInfo)
        {
            // Matching uses exact, case-sensitive Filename equality, so paths differing only in
            // case become separate entries.
            var currentFileInfo = RecentFileInfos.FirstOrDefault(x => x.Filename == recentFileInfo.Filename);

            if (currentFileInfo != null)
            {
                UpdateFileInfo(currentFileInfo, recentFileInfo);
            }
            else
            {
                AddFileInfo(recentFileInfo);
            }
        }

        private void AddFileInfo(RecentFileInfo recentFileInfo)
        {
            RecentFileInfos.Add(recentFileInfo);
            SortAndRemove();
        }

        private void UpdateFileInfo(RecentFileInfo targetItem, RecentFileInfo newItem)
        {
            targetItem.LastOpenedDate = newItem.LastOpenedDate;
            SortAndRemove();
        }

        private void SortAndRemove()
        {
            // A new collection is built rather than sorting in place, so the setter raises change
            // events for the replacement.
            RecentFileInfos = new WpfObservableRangeCollection<RecentFileInfo>(
                RecentFileInfos.OrderByDescending(x => x.LastOpenedDate));

            // For example, with six entries Skip(5) yields the single oldest one, which is
            // removed, leaving five.
            if (RecentFileInfos.Count > MaxRecentFilesEntry)
            {
                RecentFileInfos.RemoveRange(RecentFileInfos.Skip(MaxRecentFilesEntry));
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasFiles)));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
