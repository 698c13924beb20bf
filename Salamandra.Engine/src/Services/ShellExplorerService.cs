/*
 * Lets a UI browse the file system through three views: ready drives followed by favourite
 * folders, the visible subfolders and supported files of one folder, and a recursive search below
 * the current folder. Each view refills Items, and CurrentItem records the folder shown, or null
 * at the drive list. LoadLogicalDrives, ExplorePath/ExploreItem and GoBack move between views,
 * while SearchFiles fills Items from a background walk that CancelSearch can stop. Setters raise
 * PropertyChanged only when the value changes. Files appear only if their path ends with an entry
 * of SupportedFiles, which starts empty.
 */
using System.ComponentModel;
using System.IO.Enumeration;
using System.Runtime.CompilerServices;
using Salamandra.Audio.Services;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Domain.Enums;
using Salamandra.Engine.Domain.Explorer;
using Salamandra.Engine.Exceptions;
using Salamandra.Engine.Extensions;

namespace Salamandra.Engine.Services;

public class ShellExplorerService : INotifyPropertyChanged
{
    /// <summary>
    /// Folder whose contents Items shows; null means Items holds the drive and favourite list, and
    /// SearchFiles then does nothing.
    /// </summary>
    public ShellExplorerItem? CurrentItem
    {
        get => _currentItem;
        set
        {
            if (Equals(_currentItem, value))
                return;

            _currentItem = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Operations clear and refill this same collection in place, so only assigning a new
    /// collection through this setter raises PropertyChanged for Items.
    /// </summary>
    public WpfObservableRangeCollection<ShellExplorerItem> Items
    {
        get => _shellExplorerItems;
        set
        {
            if (Equals(_shellExplorerItems, value))
                return;

            _shellExplorerItems = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Suffixes compared case-insensitively against the end of each full path, e.g. ".mp3" matches
    /// "Song.MP3"; an entry without a dot, such as "mp3", would also match "Song.xmp3".
    /// </summary>
    public List<string> SupportedFiles
    {
        get => _supportedFiles;
        set
        {
            if (Equals(_supportedFiles, value))
                return;

            _supportedFiles = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Favourite folders, listed after the drives.
    /// </summary>
    public List<string> FavoritePaths { get; set; } = new();

    private ShellExplorerItem? _currentItem;
    private WpfObservableRangeCollection<ShellExplorerItem> _shellExplorerItems;
    private List<string> _supportedFiles;
    /// <summary>
    /// Source of the search currently running, or null when none is; SearchFiles sets and releases
    /// it.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private CancellationToken? _cancellationToken;

    private CancellationTokenSource? CancellationTokenSource
    {
        get => _cancellationTokenSource;
        set
        {
            if (Equals(_cancellationTokenSource, value))
                return;

            _cancellationTokenSource = value;
            OnPropertyChanged();
        }
    }

    private CancellationToken? CancellationToken
    {
        get => _cancellationToken;
        set
        {
            if (Equals(_cancellationToken, value))
                return;

            _cancellationToken = value;
            OnPropertyChanged();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ShellExplorerService()
    {
        Items = new WpfObservableRangeCollection<ShellExplorerItem>();
        SupportedFiles = new List<string>();
    }

    /// <summary>
    /// Drives are queried on a worker thread; drives that are not ready, such as an empty optical
    /// drive, are skipped. Each drive's Name serves as both path and display name, and favourites
    /// are appended as folders without checking that they exist.
    /// </summary>
    public async Task LoadLogicalDrives()
    {
        Items.Clear();

        var drives = await Task.Run(DriveInfo.GetDrives);
        foreach (var drive in drives)
        {
            if (!drive.IsReady)
                continue;

            var item = new ShellExplorerDrive(
                drive.DriveType.ToShellItemDriveType(), 
                ShellItemType.Drive,
                drive.Name,
                drive.Name);

            Items.Add(item);
        }

        Items.AddRange(FavoritePaths.Select(x => new ShellExplorerItem(ShellItemType.Folder, x, x)));
    }

    /// <summary>
    /// The path gets a trailing separator while the display name is its last segment, e.g.
    /// "C:\Music\Rock" gives path "C:\Music\Rock\" and name "Rock"; a drive root such as "C:\"
    /// gives an empty name.
    /// </summary>
    public async Task ExplorePath(string path)
    {
        var newDir = new ShellExplorerItem(
            ShellItemType.Folder,
            path.EnsureHasDirectorySeparatorChar(),
            Path.GetFileName(Path.TrimEndingDirectorySeparator(path)));

        await ExploreItem(newDir);
    }
    
    public async Task ExploreItem(ShellExplorerItem item)
    {
        // A file cannot be opened as a folder, so exploring one leaves the view unchanged.
        if (item.Type == ShellItemType.File)
            return;

        // Checked before CurrentItem and Items change, so a missing folder leaves the previous
        // view intact.
        if (!Directory.Exists(item.Path))
            throw new ShellExplorerException("Directory doesn't exist.");

        CurrentItem = item;
        Items.Clear();

        var subItems = new List<ShellExplorerItem>();

        // The listing is built off the calling thread and Items is filled after the await. An
        // exception from GetSubItems, such as access denied, surfaces after CurrentItem is set and
        // Items cleared.
        await Task.Run(() =>
        {
            subItems.AddRange(GetSubItems(item.Path));
        });

        Items.AddRange(subItems);
    }

    /// <summary>
    /// Moves to the parent of CurrentItem, or to the drive list when there is none.
    /// </summary>
    public async Task GoBack()
    {
        if (CurrentItem is null)
            return;

        // With the trailing separator, Parent steps up one level: for "C:\Music\Rock\" it is
        // "C:\Music".
        var dirInfo = new DirectoryInfo(CurrentItem.Path.EnsureHasDirectorySeparatorChar());

        var parentDir = dirInfo.Exists 
            ? dirInfo.Parent 
            : null;

        // Reached at a drive root, whose Parent is null, and when the current folder no longer
        // exists.
        if (parentDir is null)
        {
            CurrentItem = null;
            await LoadLogicalDrives();
            return;
        }

        var newDir = new ShellExplorerItem(
            ShellItemType.Folder,
            parentDir.FullName,
            parentDir.Name);

        await ExploreItem(newDir);
    }

    /// <summary>
    /// Lists one folder only: subfolders first, then files, each group sorted by name, skipping
    /// entries marked System or Hidden and files matching no SupportedFiles suffix. Enumeration
    /// exceptions are not caught here.
    /// </summary>
    private List<ShellExplorerItem> GetSubItems(string path)
    {
        var itemsList = new List<ShellExplorerItem>();
        var rootDir = new DirectoryInfo(path);
        var dirs = rootDir.GetDirectories();
        var files = rootDir.GetFiles();
        
        foreach (var dir in dirs.OrderBy(x => x.Name))
        {
            if ((dir.Attributes & FileAttributes.System) == FileAttributes.System)
                continue;

            if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                continue;

            var shellItem = new ShellExplorerItem(ShellItemType.Folder, dir.FullName, dir.Name);
            itemsList.Add(shellItem);
        }

        foreach (var file in files.OrderBy(x => x.Name))
        {
            if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                continue;

            if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                continue;

            if (!SupportedFiles.Any(x => file.FullName.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                continue;

            var shellItem = new ShellExplorerFile(
                GetFileType(file.FullName),
                ShellItemType.File, 
                file.FullName, 
                file.Name);

            itemsList.Add(shellItem);
        }

        return itemsList;
    }

    /// <summary>
    /// Breadth-first walk: the queue holds folders still to visit, so every file of one level is
    /// checked before deeper levels. Folders that throw UnauthorizedAccessException or
    /// DirectoryNotFoundException are skipped and the walk goes on. The token is checked per folder
    /// and per entry, so a cancel throws OperationCanceledException out to SearchFiles. Results are
    /// sorted by FriendlyName at the end.
    /// </summary>
    private List<ShellExplorerFile> GetSearchItems(string rootPath, string searchTerm, ShellSearchField searchField, CancellationToken cancellationToken)
    {
        var itemsList = new List<ShellExplorerFile>();

        var dirQueue = new Queue<string>();
        dirQueue.Enqueue(rootPath);

        while (dirQueue.Count > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var currentPath = dirQueue.Dequeue();
            
            try
            {
                var rootDir = new DirectoryInfo(currentPath);
                var dirs = rootDir.GetDirectories();
                rootDir.GetFiles();

                foreach (var dir in dirs.OrderBy(x => x.Name))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if ((dir.Attributes & FileAttributes.System) == FileAttributes.System)
                        continue;

                    if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        continue;

                    dirQueue.Enqueue(dir.FullName);
                }

                // A term with no '*' at either end becomes a contains match, e.g. "rock" becomes
                // "*rock*"; "*rock" stays an ends-with match. The rewritten term carries into
                // later folders, where it already starts with '*' and is kept.
                if (!searchTerm.StartsWith('*') && !searchTerm.EndsWith('*'))
                {
                    searchTerm = $"*{searchTerm}*";
                }

                var files = rootDir.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                foreach (var file in files.OrderBy(x => x.Name))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    if ((file.Attributes & FileAttributes.System) == FileAttributes.System)
                        continue;

                    if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                        continue;

                    if (!SupportedFiles.Any(x => file.FullName.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
                        continue;

                    var currentFileType = GetFileType(file.FullName);

                    var stringData = GetStringData(file.FullName, currentFileType, searchField);
                    // The true argument makes matching case-insensitive; '*' and '?' act as
                    // wildcards.
                    if (FileSystemName.MatchesSimpleExpression(searchTerm, stringData, true) == false)
                        continue;

                    var shellItem = new ShellExplorerFile(
                        currentFileType,
                        ShellItemType.File,
                        file.FullName,
                        file.Name);

                    itemsList.Add(shellItem);
                }

            }
            catch (Exception ex) when (ex is UnauthorizedAccessException or DirectoryNotFoundException)
            {
                continue; // Eat the exception and continue
            }
        }

        return itemsList.OrderBy(x => x.FriendlyName).ToList();
    }

    /// <summary>
    /// Returns the text a search term is matched against. Files that are not audio fall back to
    /// their file name even when Artist or Title is asked for, so a playlist is always matched by
    /// name.
    /// </summary>
    private string GetStringData(string filePath, ShellItemFileType fileType, ShellSearchField searchField)
    {
        if (searchField == ShellSearchField.FileName)
        {
            return Path.GetFileName(filePath);
        }
        
        if (fileType != ShellItemFileType.AudioFile)
        {
            return Path.GetFileName(filePath);
        }

        if (searchField is ShellSearchField.Artist or ShellSearchField.Title)
        {
            // Images are skipped since only the text tags are compared.
            var tags = SongTagsReader.ReadTags(filePath, readImages: false);

            if (searchField == ShellSearchField.Artist)
                return tags.Artist;

            return tags.Title;
        }

        // Reached only for an audio file with a search field other than FileName, Artist or Title.
        throw new ArgumentOutOfRangeException(nameof(searchField));
    }

    /// <summary>
    /// Order matters: playlist extensions are tested before audio ones, and ".rot" and ".seq" get
    /// their own types before the generic playlist type.
    /// </summary>
    private ShellItemFileType GetFileType(string filename)
    {
        if (PlaylistManager.SupportedPlaylistFormats.Any(x => filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
        {
            if (filename.EndsWith(".rot", StringComparison.OrdinalIgnoreCase))
                return ShellItemFileType.RotationPlaylistFile;

            if (filename.EndsWith(".seq", StringComparison.OrdinalIgnoreCase))
                return ShellItemFileType.SequentialPlaylistFile;

            return ShellItemFileType.PlaylistFile;
        }

        if (SoundEngine.SupportedAudioFormats.Any(x => filename.EndsWith(x, StringComparison.OrdinalIgnoreCase)))
            return ShellItemFileType.AudioFile;

        return ShellItemFileType.UnknownFile;
    }

    /// <summary>
    /// Does nothing without a current folder or with a blank term. Results replace Items only once
    /// the walk completes; a cancelled search returns quietly and keeps the previous listing, and
    /// other exceptions propagate after the finally block.
    /// </summary>
    public async Task SearchFiles(string searchString, ShellSearchField shellSearchField)
    {
        if (CurrentItem is null)
            return;

        if (string.IsNullOrWhiteSpace(searchString))
            return;

        // The token is published before the background work starts, so that CancelSearch sees this
        // search's source. A search still running is cancelled, as this one replaces it.
        var cancellationTokenSource = new CancellationTokenSource();
        CancellationTokenSource?.Cancel();
        CancellationTokenSource = cancellationTokenSource;
        CancellationToken = CancellationTokenSource.Token;

        try
        {
            var searchItems = new List<ShellExplorerFile>();

            await Task.Run(() =>
            {
                // Task.Run also gets the token, so a cancel before the work starts skips it
                // entirely.
                searchItems.AddRange(GetSearchItems(CurrentItem.Path, searchString, shellSearchField, cancellationTokenSource.Token));
            }, cancellationTokenSource.Token);

            Items.Clear();
            Items.AddRange(searchItems);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            // Runs on success, cancel and failure, so CancelSearch afterwards is a no-op rather
            // than a call on a disposed source. A newer search's source is left to that search.
            if (CancellationTokenSource == cancellationTokenSource)
                ReleaseCancellationTokenSource();
            else
                cancellationTokenSource.Dispose();
        }
    }

    /// <summary>
    /// With no search running the source is null and nothing happens.
    /// </summary>
    public void CancelSearch()
    {
        CancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Disposes the source, then clears both properties, each raising PropertyChanged.
    /// </summary>
    private void ReleaseCancellationTokenSource()
    {
        CancellationTokenSource?.Dispose();
        CancellationToken = null;
        CancellationTokenSource = null;
    }

    /// <summary>
    /// CallerMemberName supplies the calling property's name, so setters call this with no
    /// argument.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
    {
        PropertyChanged?.Invoke(this, eventArgs);
    }
}
