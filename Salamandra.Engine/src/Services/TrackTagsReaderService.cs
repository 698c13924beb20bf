/*
 * Reads song tags for queued file paths in the background and reports them in pages through
 * TagsReaded. Callers queue paths with AddTracksToRead and call StartWorking. A run drains the
 * queue in batches of 1000, first trying MediaLibraryScanner.ImportFiles and reading each file's
 * tags directly when the import returns nothing. After each run, a one-shot 500 ms timer starts
 * another run if more paths were queued. Events go to the SynchronizationContext captured at
 * construction, when there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Events;
using Salamandra.Engine.Extensions;
using Salamandra.Engine.Services.Loaders;
using Salamandra.Engine.Utils;
using Timer = System.Timers.Timer;

namespace Salamandra.Engine.Services
{
    public class TrackTagsReaderService
    {
        private const int FileBatchSize = 1000;

        /// <summary>
        /// Captured in the constructor, so building the service on a UI thread routes its events
        /// there. If it is null, events are raised on worker threads.
        /// </summary>
        private SynchronizationContext _syncContext;
        private readonly object _queueLock;
        private Timer _timer;

        public bool IsWorking { get; private set; }

        private MediaLibraryScanner MediaLibraryScanner { get; set; }
        private List<string> Queue { get; set; }

        public TrackTagsReaderService(MediaLibraryScanner mediaLibraryScanner)
        {
            _syncContext = SynchronizationContext.Current;
            _queueLock = new object();
            _timer = new Timer();
            _timer.Enabled = false;
            // The timer fires once per Start. When it finds the queue empty it is not restarted,
            // so polling stops until the next StartWorking call.
            _timer.AutoReset = false;
            _timer.Interval = 500;
            _timer.Elapsed += _timer_Elapsed;

            IsWorking = false;
            MediaLibraryScanner = mediaLibraryScanner;
            Queue = new List<string>();
        }

        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (GetTracksToReadCount() > 0)
            {
                StartWorking();
            }
        }

        public void StartWorking()
        {
            // Only one run at a time. A call during a run returns at once, and the restarted timer
            // picks up what is still queued. The lock keeps the timer and another caller from both
            // passing the check.
            lock (_queueLock)
            {
                if (IsWorking) { return; }

                IsWorking = true;
            }
            // The continuation runs whether WorkOnQueue completes or faults, so IsWorking is
            // always cleared and the timer restarted.
            Task.Run(async () => { await WorkOnQueue().ConfigureAwait(false); }).ContinueWith(
                (t) => { IsWorking = false; _timer.Start(); }, 
                SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default
            );
        }

        private async Task WorkOnQueue()
        {
            EventsUtils.InvokeEvent(this, _syncContext, StartedWorking, EventArgs.Empty);

            var filesToRead = TakeTracksToRead(FileBatchSize);
            // Tags from all batches collect here under case-insensitive keys. TryAdd keeps the
            // first result for a path.
            var tags = new Dictionary<string, SongTagsInfo>(StringComparer.OrdinalIgnoreCase);
            while (filesToRead.Count > 0)
            {
                var importedSongs = new Dictionary<string, Salamandra.DataAccess.Models.SongModel>();
                // Exceptions from ImportFiles are swallowed, leaving importedSongs empty so the
                // batch falls back to direct reading.
                try
                {
                    importedSongs = new(MediaLibraryScanner.ImportFiles(filesToRead));
                }
                catch (Exception)
                {
                }

                // The fallback runs only when the import yields no songs at all. If it returns
                // some of the batch, the remaining files are not read.
                if (importedSongs.Count > 0)
                {
                    foreach (var importedSong in importedSongs)
                    {
                        tags.TryAdd(importedSong.Key, importedSong.Value.ConvertToSongTagsInfo());
                    }
                }
                else
                {
                    foreach (var file in filesToRead)
                    {
                        if (!tags.ContainsKey(file))
                        {
                            try
                            {
                                var newTags = await Task.Run(() =>
                                {
                                    return SongTagsReader.ReadTagsWithPattern(file, false);
                                }).ConfigureAwait(false);

                                tags.TryAdd(file, newTags);
                            }
                            catch (Exception)
                            { /* the file seems to be corrupted or something, we'll skip it */ }
                        }
                    }
                }

                await Task.Delay(TimeSpan.FromMilliseconds(500));
                filesToRead = TakeTracksToRead(FileBatchSize);
            }

            var recordsPerPage = 50;
            var recordsCount = tags.Count;
            // Ceiling division. For example, 120 tags give 2 full pages plus 1 for the remainder
            // of 20, so 3 pages of 50, 50 and 20. 100 tags give 2 pages, and 0 tags raise no
            // TagsReaded.
            var pageCount = recordsCount % recordsPerPage <= 0 ? recordsCount / recordsPerPage : (recordsCount / recordsPerPage) + 1;
            for (var page = 0; page < pageCount; page++)
            {
                var pagedValues = tags.Skip(page * recordsPerPage).Take(recordsPerPage).ToDictionary(
                    t => t.Key,
                    t => t.Value, 
                    StringComparer.OrdinalIgnoreCase
                );
                OnTagsReaded(pagedValues);
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }

            EventsUtils.InvokeEvent(this, _syncContext, StoppedWorking, EventArgs.Empty);
        }

        public void AddTracksToRead(List<string> files)
        {
            lock(_queueLock)
            {
                Queue.AddRange(files);
            }
        }

        public void RemoveTracksToRead(List<string> files)
        {
            lock(_queueLock)
            {
                // Except works as a set difference, so it also collapses any remaining duplicate
                // paths. It compares case-sensitively.
                Queue = Queue.Except(files).ToList();
            }   
        }

        // its better to copy the paths to a different container and avoid blocking the main thread
        private List<string> TakeTracksToRead(int quantity)
        {
            var result = new List<string>();
            lock (_queueLock)
            {
                result.AddRange(Queue.Take(quantity));
                // Removing with Except drops every occurrence of the taken paths, so a path queued
                // twice is read only once.
                Queue = Queue.Except(result).ToList();
            }
            return result;
        }

        private int GetTracksToReadCount()
        {
            lock(_queueLock)
            {
                return Queue.Count;
            }
        }

        private void OnTagsReaded(Dictionary<string, SongTagsInfo> tags)
        {
            if (TagsReaded == null) { return; }

            // With no captured context, or when already on it, handlers run synchronously on this
            // thread. Otherwise the call is posted.
            if (_syncContext == null || _syncContext == SynchronizationContext.Current)
            {
                TagsReaded(this, new TrackTagsReadedEventArgs(tags));
            }
            else
            {
                _syncContext.Post((s) =>
                {
                    // Checked for null again because handlers may detach before the posted
                    // callback runs.
                    TagsReaded?.Invoke(this, new TrackTagsReadedEventArgs(tags));
                }, null);
            }
        }

        public event EventHandler<TrackTagsReadedEventArgs> TagsReaded;
        public event EventHandler StartedWorking;
        public event EventHandler StoppedWorking;
    }
}
