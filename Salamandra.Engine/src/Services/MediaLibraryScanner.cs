using System.Threading;
using Newtonsoft.Json;
using Salamandra.Audio.Services;
using Salamandra.DataAccess.Connections;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using Salamandra.DataAccess.Services;
using Salamandra.Common.Extensions;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Services
{
    /// <summary>
    /// Service that scans folders and stores the audio files on the database.
    /// </summary>
    public class MediaLibraryScanner
    {
        /// <summary>
        /// Minimum seconds since last scan date to do an initial scan when the program starts.
        /// </summary>
        private const int MinSecondsInitialScan = 3600;

        /// <summary>
        /// Minimum seconds since last scan date to do a new scan.
        /// </summary>
        private const int MinSecondsSinceLastScan = 300;

        /// <summary>
        /// Minimum seconds since a folder was last scanned to rescan it.
        /// </summary>
        private const int MinSecondsSinceFolderLastScan = 90;

        /// <summary>
        /// Minimum seconds since a folder was last picked because a file couldn't be located at the moment to scan it.
        /// </summary>
        private const int MinSecondsSinceFolderLastInvalidPick = 15;

        /// <summary>
        /// Maximum items to remember last picked files.
        /// </summary>
        private const int LastPickedFilesMaxItems = 50;

        /// <summary>
        /// Flag to avoid running the initial scan more than once.
        /// </summary>
        private bool _didInitialScan;

        /// <summary>
        /// The connection manager.
        /// </summary>
        private ConnectionManager ConnectionManager { get; set; }

        /// <summary>
        /// The queue of folders to be scanned. <see cref="StartScan"/>
        /// </summary>
        private HashSet<string> Queue { get; set; }

        /// <summary>
        /// True if a scan is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// The last scan date.
        /// </summary>
        public DateTime LastScanDate { get; private set; }

        /// <summary>
        /// The cancellation token source used for the cancellation of async library scans.
        /// </summary>
        private CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// The cancellation token used for the cancellation of async library scans.
        /// </summary>
        private CancellationToken? CancellationToken { get; set; }

        /// <summary>
        /// The instance of <see cref="Random" />.
        /// </summary>
        private Random Random { get; set; }

        /// <summary>
        /// The last picked files queue.
        /// </summary>
        private List<string> LastPickedFiles { get; set; }

        /// <summary>
        /// Keep track of last picked file for an item count of 1.
        /// </summary>
        private string LastPickedFile { get; set; }

        /// <summary>
        /// The log manager.
        /// </summary>
        public LogManager LogManager { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="MediaLibraryScanner"/>.
        /// </summary>
        /// <param name="connectionManager">The <see cref="ConnectionManager"/>.</param>
        public MediaLibraryScanner(ConnectionManager connectionManager, LogManager logManager)
        {
            ConnectionManager = connectionManager;
            LogManager = logManager;
            Queue = new HashSet<string>();
            IsRunning = false;
            LastScanDate = DateTime.MinValue;
            Random = new();
            LastPickedFiles = new();
            LastPickedFile = string.Empty;
        }

        /// <summary>
        /// Enqueues a folder in the scanning queue.
        /// </summary>
        /// <param name="folder">The folder to be scanned.</param>
        public void EnqueueFolder(string folder)
        {
            Queue.Add(folder);
        }

        public void EnqueueFolderRange(IEnumerable<string> folders)
        {
            Queue.UnionWith(folders);
        }

        /// <summary>
        /// Executes an async scan of the library.
        /// </summary>
        public void StartScan()
        {
            // A scan can only start after InitialScan has run. Folders queued before then wait in
            // Queue. An empty queue or a scan already running also makes this a no-op, as does a
            // stopped scan whose task hasn't ended yet (its source is released when it ends).
            if (IsRunning || CancellationTokenSource != null || !Queue.Any() || !_didInitialScan)
            {
                return;
            }

            IsRunning = true;
            List<string> folders = new();
            // The queue is copied and then cleared, so folders queued while this scan runs wait
            // for the next scan instead of changing the list that is being walked.
            folders.AddRange(Queue);
            Queue.Clear();
            CancellationTokenSource = new();
            CancellationToken = CancellationTokenSource.Token;
            // The continuation runs on the caller's synchronization context, so IsRunning and
            // LastScanDate are reset on that thread. FromCurrentSynchronizationContext throws if
            // the caller has no context.
            Task.Run(() => { ScanFolders(folders); }, CancellationTokenSource.Token).ContinueWith(x =>
            {
                if (x.IsFaulted)
                {
                    LogManager?.Error("Unhandled error when scanning folder.", "MediaLib",
                        x.Exception);
                }

                ReleaseCancellationTokenSource();
                IsRunning = false;
                LastScanDate = DateTime.Now;
            }, SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default);
        }

        /// <summary>
        /// Stops the current async scan.
        /// </summary>
        public void StopScan()
        {
            if (!IsRunning)
            {
                return;
            }

            CancellationTokenSource?.Cancel();
            // IsRunning is set to false straight away, even though the background task may still
            // be running until it reaches its next cancellation check. The continuation then sets
            // IsRunning false again and stamps LastScanDate; no new scan starts before that.
            IsRunning = false;
        }

        /// <summary>
        /// Releases the cancellation token source.
        /// </summary>
        private void ReleaseCancellationTokenSource()
        {
            CancellationTokenSource?.Dispose();
            CancellationToken = null;
            CancellationTokenSource = null;
        }

        /// <summary>
        /// Scans a library for the files.
        /// </summary>
        private void ScanFolders(List<string> initialFolders)
        {
            DateTime scanStartDate = DateTime.Now;
            List<FolderModel> lookupFolders = new();
            List<string> deleteFolders = new();
            LogManager?.Information("Starting media library scan...", "MediaLib");
            Queue<string> folders = new(initialFolders);
            try
            {
                lookupFolders.AddRange(GetRegisteredFolders());
            }
            catch (Exception e)
            {
                LogManager?.Error("Error when reading folders from database. The scan will stop.",
                    "MediaLib", e);
                return;
            }

            while (folders.Count > 0)
            {
                string folder = folders.Dequeue();
                // Blank entries are skipped without being scheduled for deletion.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    continue;
                }

                // Paths end in a separator so they compare equal to the stored folder paths, and
                // so that prefix matches such as StartsWith cannot hit a sibling folder whose name
                // starts the same way.
                folder = folder.EnsureHasDirectorySeparatorChar();
                LogManager?.Information($"Scanning {folder}...", "MediaLib");
                FolderModel folderModel =
                    lookupFolders.FirstOrDefault(x => x.Path.Equals(folder, StringComparison.OrdinalIgnoreCase));
                DirectoryInfo directory = null;
                try
                {
                    directory = new(folder);
                    if (!directory.Exists)
                    {
                        LogManager?.Information($"{folder} doesn't exist. Folder will be deleted from library.",
                            "MediaLib");
                        // A missing folder, or one that cannot be listed, is only collected here.
                        // All of them are deleted together with their songs once the walk is over,
                        // even if the scan stopped early with break.
                        deleteFolders.Add(folder);
                        continue;
                    }

                    foreach (DirectoryInfo subdirectory in directory.EnumerateDirectories())
                    {
                        // Subfolders are enqueued before the recent-scan check below, so a folder
                        // that is skipped as fresh still has its subfolders walked.
                        folders.Enqueue(subdirectory.FullName.EnsureHasDirectorySeparatorChar());
                    }
                }
                catch (Exception e)
                {
                    LogManager?.Error($"Error scanning {folder}: {e.Message}. Folder will be deleted from library.",
                        "MediaLib", e);
                    deleteFolders.Add(folder);
                    continue;
                }

                // A folder with no stored row is always scanned. For a stored folder,
                // ShouldScanFolder decides from its last scan time.
                if (folderModel != null && !ShouldScanFolder(folderModel, scanStartDate))
                {
                    LogManager?.Information($"{folder} was scanned recently. Skipping.", "MediaLib");
                    continue;
                }

                // A cancellation throws out of ScanFolders, so DeleteInvalidFolders is never
                // reached for folders collected so far. The faulted task is logged by the
                // continuation in StartScan.
                CancellationToken?.ThrowIfCancellationRequested();
                try
                {
                    ScanFolder(folder, folderModel);
                }
                catch (Exception e)
                {
                    LogManager?.Error($"There was an unhandled error when scanning {folder}: {e.Message}.",
                        "MediaLib", e);
                    // An unexpected error in one folder ends the whole walk. Folders still in the
                    // queue are not scanned in this pass.
                    break;
                }
            }

            DeleteInvalidFolders(deleteFolders);
            LogManager?.Information("Finished media library scan.", "MediaLib");
        }

        /// <summary>
        /// Scans a specific folder.
        /// </summary>
        /// <param name="path">The path of the folder.</param>
        /// <param name="folderModel">The <see cref="FolderModel"/> that corresponds to the folder.</param>
        private void ScanFolder(string path, FolderModel folderModel)
        {
            List<string> foundFiles = Directory
                .EnumerateFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                .Where(f => SoundEngine.SupportedAudioFormats.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            List<SongModel> lookupSongs = new();
            try
            {
                lookupSongs.AddRange(GetRegisteredSongs(path));
            }
            catch (Exception e)
            {
                LogManager?.Fatal($"Error reading songs from {path} in database. This folder will be skipped.",
                    "MediaLib", e);
                return;
            }

            // The cancellation token is null outside an async scan, for example during
            // ImportFiles, and then no cancellation check is made.
            ScanFiles(foundFiles, lookupSongs, out List<SongModel> insertSongs, out List<SongModel> updateSongs,
                out List<SongModel> deleteSongs,
                CancellationToken);

            // A folder without a stored row is created, and one with a row is updated. The flag
            // records which case applies. LastScanDate is stamped whether or not any songs
            // changed.
            bool updateFolder = true;
            if (folderModel == null)
            {
                folderModel = new()
                {
                    Path = path
                };
                updateFolder = false;
            }

            folderModel.LastScanDate = DateTime.Now;
            LogManager?.Information(
                $"Scanned {folderModel.Path}: {insertSongs.Count} added. {updateSongs.Count} updated. {deleteSongs.Count} deleted.",
                "MediaLib");
            try
            {
                PersistSongsAndFolder(folderModel, updateFolder, insertSongs, updateSongs, deleteSongs);
            }
            catch (Exception e)
            {
                LogManager?.Error($"There was an error saving {folderModel.Path} in the database: {e.Message}.",
                    "MediaLib", e);
            }
        }

        private void ScanFiles(List<string> files, List<SongModel> lookupSongs, out List<SongModel> insertSongs, out List<SongModel> updateSongs,
            out List<SongModel> deleteSongs, CancellationToken? cancellationToken)
        {
            // This starts as a copy of every stored song for the folder. Each file found on disk
            // removes its own entry from it. If files is empty, every stored song is marked for
            // deletion.
            deleteSongs = new(lookupSongs);
            insertSongs = new();
            updateSongs = new();
            foreach (string file in files)
            {
                SongModel foundSong = new();
                try
                {
                    if (!FillSongFileInfo(foundSong, file))
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    LogManager?.Error($"Error reading data from {file}: {e.Message}", "MediaLib", e);
                    continue;
                }

                // Matching is case-insensitive, and a match is taken out of deleteSongs, so
                // whatever is still in that list after the loop is a database row with no file on
                // disk any more.
                SongModel dbSong = deleteSongs.FirstOrDefault(x => x.Path.Equals(file, StringComparison.OrdinalIgnoreCase));
                if (dbSong != null)
                {
                    deleteSongs.Remove(dbSong);
                    // An unchanged size and write time mean the tags have not changed, so the file
                    // is neither reread nor rewritten. A file that was edited but kept both values
                    // will keep its old tags.
                    if (foundSong.LastWriteTime == dbSong.LastWriteTime && foundSong.FileSize == dbSong.FileSize)
                    {
                        continue;
                    }
                }

                FillSongMetadata(foundSong);
                foundSong.IsActive = true;
                if (dbSong == null)
                {
                    insertSongs.Add(foundSong);
                }
                else
                {
                    // An update replaces the whole row, so the Id and the play history
                    // (LastPlayed, PlayCount, RandomPicked) are carried over from the stored row.
                    // Without this a retagged file would lose its id, its play counts and its
                    // place in the random rotation.
                    foundSong.Id = dbSong.Id;
                    foundSong.LastPlayed = dbSong.LastPlayed;
                    foundSong.PlayCount = dbSong.PlayCount;
                    foundSong.RandomPicked = dbSong.RandomPicked;
                    updateSongs.Add(foundSong);
                }

                // Cancellation is only checked after a file has been handled, so a stop request
                // lets the current file finish first. The exception then leaves ScanFolder before
                // anything is persisted, so the folder's changes from this pass are not saved.
                cancellationToken?.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Determines if a folder should be scanned.
        /// </summary>
        /// <param name="model">The <see cref="FolderModel"/> of the folder.</param>
        /// <param name="scanStartDate">The start of the current library scan.</param>
        /// <returns>True if the folder needs to be scanned.</returns>
        private bool ShouldScanFolder(FolderModel model, DateTime scanStartDate)
        {
            //Computes the difference between the scan start time and the last scan time
            double lastScanTimeDifferenceSeconds = (scanStartDate - model.LastScanDate).TotalSeconds;
            //It is parsed if the folder hasn't been scanned in a while
            if (lastScanTimeDifferenceSeconds >= MinSecondsSinceFolderLastScan)
            {
                return true;
            }

            //It is parsed if there is no last picked date and the folder was last scanned 15 seconds ago or more
            if (model.LastPickedDate == null && lastScanTimeDifferenceSeconds >= MinSecondsSinceFolderLastInvalidPick)
            {
                return true;
            }

            //Else it isn't scanned
            return false;
        }

        /// <summary>
        /// Executes the first scan that starts when the program is initialized.
        /// </summary>
        public void InitialScan()
        {
            List<FolderModel> folders = GetRegisteredFolders();
            DateTime currentDate = DateTime.Now;
            foreach (FolderModel folder in folders)
            {
                // Only folders scanned more than an hour ago are queued at startup. If none
                // qualify, StartScan returns because the queue is empty.
                if ((currentDate - folder.LastScanDate).TotalSeconds > MinSecondsInitialScan)
                {
                    EnqueueFolder(folder.Path);
                }
            }

            _didInitialScan = true;
            StartScan();
        }

        /// <summary>
        /// Imports file by file to the database
        /// </summary>
        /// <param name="files">The list of files.</param>
        public Dictionary<string, SongModel> ImportFiles(List<string> files)
        {
            // OfType<string>() drops the null that GetDirectoryName returns for root paths.
            // Example: two files in one folder and one in another give two folders.
            List<string> folders = files
                .Select(x => Path.GetDirectoryName(x))
                .Distinct()
                .OrderBy(x => x)
                .OfType<string>()
                .ToList();
            Dictionary<string, SongModel> result = new();
            if (!folders.Any())
            {
                return result;
            }

            List<SongModel> currentSongs = new();

            try
            {
                currentSongs.AddRange(GetRegisteredSongs(folders));
                // The folder query returns every song in each folder. Only the songs that were
                // named in files are kept, so songs in the same folders that were not imported are
                // not marked for deletion.
                currentSongs = currentSongs.Where(x => files.Any(y => x.Path.Equals(y, StringComparison.OrdinalIgnoreCase))).ToList();
            }
            catch (Exception e)
            {
                LogManager?.Fatal(
                    $"Error reading songs from {string.Join("; ", folders)} in database. These folders will be skipped.",
                    "MediaLib", e);
                return result;
            }

            ScanFiles(files, currentSongs, out List<SongModel> insertSongs, out List<SongModel> updateSongs,
                out List<SongModel> deleteSongs, null);
            try
            {
                PersistSongs(insertSongs, updateSongs, deleteSongs);
                LogManager?.Information(
                    $"Imported songs: {insertSongs.Count} added. {updateSongs.Count} updated. {deleteSongs.Count} deleted.",
                    "MediaLib");
            }
            catch (Exception e)
            {
                LogManager?.Error($"Error when persisting imported songs in the database: {e.Message}.",
                    "MediaLib", e);
            }

            // Songs whose ids are in deleteSongs are left out. The songs to insert are added after
            // them. They have not been read back from the database, so their Id may still be the
            // model's default.
            List<SongModel> songList = currentSongs.Except(currentSongs.Where(x => deleteSongs.Select(y => y.Id).Contains(x.Id))).ToList();
            songList.AddRange(insertSongs);

            foreach (SongModel updatedSong in updateSongs)
            {
                SongModel originalSong = songList.FirstOrDefault(x => x.Id == updatedSong.Id);
                if (originalSong == null)
                {
                    // Every updated song came from currentSongs through ScanFiles, so its Id
                    // should already be in songList. Reaching this point means the two lists have
                    // fallen out of step.
                    throw new InvalidOperationException("UpdateSong is not included in CurrentSongs list.");
                }

                songList.Remove(originalSong);
                // A new object is built from a deep copy of the stored song, with the freshly read
                // tags copied onto it. The old row's identity and play history stay, and the
                // objects in updateSongs are not shared with the caller.
                SongModel other = originalSong.DeepCopy();
                CopyTagsAndMeta(updatedSong, other);
                songList.Add(other);
            }

            foreach (SongModel song in songList)
            {
                // Dictionary.Add throws on a duplicate key. Two songs with the same path in
                // songList would make this import throw.
                result.Add(song.Path, song);
            }

            return result;
        }

        private static void CopyTagsAndMeta(SongModel sourceSong, SongModel destSong)
        {
            destSong.Artist = sourceSong.Artist;
            destSong.Title = sourceSong.Title;
            destSong.LastWriteTime = sourceSong.LastWriteTime;
            destSong.FileSize = sourceSong.FileSize;
            destSong.Length = sourceSong.Length;
            destSong.Album = sourceSong.Album;
            destSong.Track = sourceSong.Track;
            destSong.Year = sourceSong.Year;
            destSong.Genre = sourceSong.Genre;
            destSong.Composer = sourceSong.Composer;
            destSong.Comment = sourceSong.Comment;
        }

        /// <summary>
        /// Fills the required file info for a song.
        /// </summary>
        /// <param name="song">The song.</param>
        /// <param name="file">The path of the file.</param>
        /// <returns>True if the info was obtained successfully, else false.</returns>
        private bool FillSongFileInfo(SongModel song, string file)
        {
            FileInfo info = new(file);
            if (info.DirectoryName == null)
            {
                return false;
            }

            song.FolderPath = info.DirectoryName.EnsureHasDirectorySeparatorChar();
            song.Path = file;
            song.LastWriteTime = info.LastWriteTime;
            song.FileSize = info.Length;
            return true;
        }

        /// <summary>
        /// Fills the required metadata for a song.
        /// </summary>
        /// <param name="song">The song.</param>
        private void FillSongMetadata(SongModel song)
        {
            try
            {
                FillSongWithTags(song);
            }
            catch (Exception e)
            {
                // A tag-read failure is logged, and the song is still saved with whatever file
                // info was read, but its tag fields stay empty.
                LogManager?.Error($"Couldn't read tags from file {song.Path}: {e.Message}", "MediaLib", null);
            }
        }

        /// <summary>
        /// Fills the required data for a song from the tags file.
        /// </summary>
        /// <param name="song">The song.</param>
        private void FillSongWithTags(SongModel song)
        {
            SongTagsInfo info = SongTagsReader.ReadTagsWithPattern(song.Path, false);
            song.Artist = info.Artist;
            song.Title = info.Title;
            // Length is rounded to whole seconds, for example 213.6 becomes 214.
            song.Length = (int)Math.Round(info.Length);
            song.Album = info.Album;
            song.Track = info.Track;
            song.Year = info.Year;
            song.Genre = info.Genre;
            song.Composer = info.Composer;
            song.Comment = info.Comment;
        }

        /// <summary>
        /// Updates the list of last picked files.
        /// </summary>
        /// <param name="file">The last picked file.</param>
        private void UpdateLastPickedFiles(string file)
        {
            // Single last pick, kept apart from the list so the next pick can avoid an immediate
            // repeat even after a pick that was not blacklisted.
            LastPickedFile = file;
            if (LastPickedFiles.Contains(file))
            {
                LastPickedFiles.Remove(file);
            }

            LastPickedFiles.Add(file);
            if (LastPickedFiles.Count > LastPickedFilesMaxItems)
            {
                // Only the newest 50 entries are kept, with the oldest at index 0. A file picked
                // again is moved to the end, so it is never listed twice.
                LastPickedFiles.RemoveRange(0, LastPickedFiles.Count - LastPickedFilesMaxItems);
            }
        }

        /// <summary>
        /// Gets a random file from a library folder.
        /// </summary>
        /// <param name="folderPath">The path of the library folder.</param>
        /// <param name="blacklist">True to blacklist the chosen file in the case that the folder is in the library.</param>
        /// <returns>A path to the file if found, else null.</returns>
        public string GetRandomFileFromLibraryFolder(string folderPath, bool blacklist = true)
        {
            folderPath = folderPath.EnsureHasDirectorySeparatorChar();
            try
            {
                // An empty folder clears its last-picked info so that ShouldScanFolder applies the
                // shorter rescan wait to it.
                if (GetSongsCountByFolder(folderPath) == 0)
                {
                    CleanFolderLastPicked(folderPath);
                    return null;
                }

                List<SongModel> randomSongs = GetRandomSongs(folderPath, blacklist);
                if (randomSongs.Count == 0)
                {
                    // When every song in the folder is already flagged as picked, the flags are
                    // reset and the query runs once more, so the rotation starts over instead of
                    // coming back empty.
                    CleanRandomPickedForFolder(folderPath);
                    randomSongs = GetRandomSongs(folderPath, blacklist);
                    if (randomSongs.Count == 0)
                    {
                        return null;
                    }
                }

                //Avoid repeating the last song
                if (randomSongs.Count > 1 && !string.IsNullOrWhiteSpace(LastPickedFile))
                {
                    randomSongs = randomSongs.Except(randomSongs.Where(x => x.Path == LastPickedFile)).ToList();
                }

                SongModel pickedSong = randomSongs[Random.Next(randomSongs.Count)];
                if (blacklist)
                {
                    MarkSongAsPicked(pickedSong);
                }

                UpdateLastPickedFiles(pickedSong.Path);
                return pickedSong.Path;
            }
            catch (DataAccessException e)
            {
                LogManager?.Error($"There was a database error when picking a random file from {folderPath}.",
                    "MediaLib", e);
                return null;
            }
        }

        /// <summary>
        /// Gets a random file from a system folder.
        /// </summary>
        /// <param name="folderPath">The path of the system folder.</param>
        /// <param name="blacklist">True to blacklist the chosen file.</param>
        /// <returns>A path to the file if found, else null.</returns>
        public string GetRandomFileFromSystemFolder(string folderPath, bool blacklist = true)
        {
            folderPath = folderPath.EnsureHasDirectorySeparatorChar();
            if (!Directory.Exists(folderPath))
            {
                return null;
            }

            List<string> files = Directory
                .EnumerateFiles(folderPath, "*.*", SearchOption.TopDirectoryOnly)
                .Where(f => SoundEngine.SupportedAudioFormats.Any(e => f.EndsWith(e, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            if (files.Count == 0)
            {
                return null;
            }

            List<string> availableFiles = files;
            if (blacklist)
            {
                // The recent-pick memory is shared with the library picks. When every file here is
                // recent, only this folder's entries are forgotten, and the rotation starts over
                // from all of its files.
                availableFiles = availableFiles.Except(LastPickedFiles).ToList();
                if (availableFiles.Count == 0)
                {
                    LastPickedFiles = LastPickedFiles.Where(x => !x.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
                        .ToList();
                    // Before this point, availableFiles is the same list object as files. Removing
                    // the last pick below therefore also removes it from files.
                    availableFiles = files;
                }
            }

            // Path comparison here is case-sensitive, unlike the folder prefix match above.
            if (availableFiles.Count > 1 && !string.IsNullOrWhiteSpace(LastPickedFile))
            {
                availableFiles.Remove(LastPickedFile);
            }

            string pickedFile = availableFiles[Random.Next(availableFiles.Count)];
            if (blacklist)
            {
                UpdateLastPickedFiles(pickedFile);
            }

            return pickedFile;
        }

        /// <summary>
        /// Performs a flow tick update on the library scanner.
        /// </summary>
        public void UpdateTick()
        {
            //Ends here if there isn't anything the scan for
            if (!Queue.Any())
            {
                return;
            }

            //If there is anything to scan, but there is a scan going on, ends here
            if (IsRunning)
            {
                return;
            }

            //If five minutes or more have elapsed since the last scan, calls the scan operation
            if ((DateTime.Now - LastScanDate).TotalSeconds >= MinSecondsSinceLastScan)
            {
                StartScan();
            }
        }

        private List<FolderModel> GetRegisteredFolders()
        {
            using DbSession dbSession = ConnectionManager.Connect();
            return new FoldersRepository(dbSession).GetAll();
        }

        private List<SongModel> GetRegisteredSongs(string folderPath)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            return new SongsRepository(dbSession).GetAllByFolder(folderPath.EnsureHasDirectorySeparatorChar());
        }

        private List<SongModel> GetRegisteredSongs(List<string> folders)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            // This query returns all songs in the given folders.
            return new SongsRepository(dbSession).GetAllByFolders(folders, -1, -1);
        }

        private List<SongModel> GetRandomSongs(string folderPath, bool blacklist)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            // The query gets the folder path with a trailing separator so it matches how folders
            // are stored.
            return new SongsRepository(dbSession).GetRandomSongsByFolder(folderPath.EnsureHasDirectorySeparatorChar(), blacklist, true);
        }

        private int GetSongsCountByFolder(string folderPath)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            return new SongsRepository(dbSession).GetSongsCountByFolder(folderPath, true);
        }

        private void PersistImportedFromJson(List<FolderModel> folderModels, List<SongModel> songModels)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                FoldersRepository foldersRepository = new(dbSession);
                SongsRepository songsRepository = new(dbSession);
                foldersRepository.CreateRange(folderModels);
                songsRepository.CreateRange(songModels);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
        }

        private void PersistSongsAndFolder(FolderModel folderModel, bool updateFolder
            , List<SongModel> insertSongs, List<SongModel> updateSongs, List<SongModel> deleteSongs)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                FoldersRepository foldersRepository = new(dbSession);
                // Songs and the folder's scan data are saved in one transaction, so the folder
                // only counts as scanned if its song changes are committed too.
                PersistSongs(dbSession, insertSongs, updateSongs, deleteSongs);
                foldersRepository.UpsertScanData(folderModel);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error($"Error on query when persisting folder {folderModel.Path}: {e.Message}.", "MediaLib", e);
            }
        }

        private void PersistSongs(List<SongModel> insertSongs, List<SongModel> updateSongs, List<SongModel> deleteSongs)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                PersistSongs(dbSession, insertSongs, updateSongs, deleteSongs);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error($"Error on query when persisting songs: {e.Message}.", "MediaLib", e);
            }
        }

        private void PersistSongs(DbSession dbSession, List<SongModel> insertSongs, List<SongModel> updateSongs, List<SongModel> deleteSongs)
        {
            SongsRepository songsRepository = new(dbSession);
            if (insertSongs.Count > 0)
            {
                foreach (SongModel song in insertSongs)
                {
                    // New songs are written by upsert, so a row that already exists for the path
                    // does not cause a duplicate.
                    songsRepository.UpsertMetaData(song);
                }
            }

            if (updateSongs.Count > 0)
            {
                foreach (SongModel song in updateSongs)
                {
                    songsRepository.UpdateMetaData(song);
                }

            }

            if (deleteSongs.Count > 0)
            {
                songsRepository.DeleteRange(deleteSongs);
            }
        }

        private void DeleteInvalidFolders(List<string> folders)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                FoldersRepository foldersRepository = new(dbSession);
                SongsRepository songsRepository = new(dbSession);
                // Folders and their songs are removed in one transaction. With an empty list, the
                // repositories are still called.
                foldersRepository.DeleteFoldersByPath(folders);
                songsRepository.DeleteSongsByFolderPath(folders);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
        }

        private bool CleanRandomPickedForFolder(string folderPath)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                SongsRepository songsRepository = new(dbSession);
                songsRepository.UpdateRandomPickedByFolder(folderPath, false);
                unitOfWork.Commit();
                return true;
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }

            return false;
        }

        private void MarkSongAsPicked(SongModel song)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                SongsRepository songsRepository = new(dbSession);
                FoldersRepository foldersRepository = new(dbSession);
                songsRepository.UpdateRandomPicked(song.Id, true);
                // The song flag and the folder's last pick are committed together. That stamp is
                // what makes ShouldScanFolder use the 90-second wait for the folder instead of 15.
                foldersRepository.UpdateLastPickedByFolder(song.FolderPath, song.Path, DateTime.Now);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
        }

        private void CleanFolderLastPicked(string folderPath)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                FoldersRepository foldersRepository = new(dbSession);
                foldersRepository.UpdateLastPickedByFolder(folderPath, null, null);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
        }

        public bool RegisterSongPlayed(string songPath, DateTime lastPlayed)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                SongsRepository songsRepository = new(dbSession);
                songsRepository.UpdateLastPlayedByPath(songPath, lastPlayed);
                unitOfWork.Commit();
                return true;
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();

                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
            return false;
        }

        public void RegisterSongInactive(string songPath)
        {
            using DbSession dbSession = ConnectionManager.Connect();
            UnitOfWork unitOfWork = ConnectionManager.OpenTransaction(dbSession);
            try
            {
                SongsRepository songsRepository = new(dbSession);
                songsRepository.UpdateIsActiveByPath(songPath, false);
                unitOfWork.Commit();
            }
            catch (DataQueryException e)
            {
                unitOfWork.Rollback();
                LogManager?.Error("Error writing MediaLibrary data.", "MediaLib", e);
            }
        }

        public void ImportFromJsonLibrary(string filename)
        {
            Dictionary<string, DirectoryAudioInfo> directories = JsonConvert
                .DeserializeObject<Dictionary<string, DirectoryAudioInfo>>(File.ReadAllText(filename));
            // A JSON file whose whole content is null deserializes to null, and the import then
            // does nothing.
            if (directories == null)
            {
                return;
            }

            List<FolderModel> folderModels = new();
            List<SongModel> songModels = new();
            foreach (DirectoryAudioInfo directory in directories.Values)
            {
                FolderModel folderModel = new()
                {
                    Path = directory.DirectoryPath.EnsureHasDirectorySeparatorChar(),
                    LastScanDate = directory.LastScanDate
                };

                foreach (string file in directory.Files)
                {
                    // Imported songs carry only their path and folder. Tags and file info are left
                    // empty until a later scan sees a size or write time that differs from the
                    // stored ones.
                    SongModel song = new()
                    {
                        Path = file,
                        FolderPath = folderModel.Path,
                    };
                    songModels.Add(song);
                }

                folderModels.Add(folderModel);
            }

            // Folders and songs are inserted with plain creates rather than upserts, in a single
            // transaction.
            PersistImportedFromJson(folderModels, songModels);
        }
    }
}
