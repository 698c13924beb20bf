/*
 * Runs the SQLite media library against a new database file in each test's own temp folder. It
 * covers MediaLibraryUpdater creation and migration, then FoldersRepository and SongsRepository
 * queries and the session's transactions. Each test opens a session from ConnectionManager, builds
 * repositories on it and disposes it with using. Initialize runs the updater and asserts that
 * exactly one DatabaseCreated event is raised. Dispose clears SQLite's connection pools before
 * deleting the folder.
 */
using Dapper;
using Salamandra.Common.Utils;
using Salamandra.DataAccess.Exceptions;
using Salamandra.DataAccess.Models;
using Salamandra.DataAccess.Repositories;
using Salamandra.DataAccess.Services;
using System.Data.SQLite;
using Xunit;

namespace Salamandra.Tests.DataAccess
{
    public sealed class MediaLibraryTests : IDisposable
    {
        /// <summary>
        /// A new folder per test, so every test starts without a library.db.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("salamandra-db-").FullName;
        private readonly ConnectionManager cm;

        /// <summary>
        /// Only builds the manager; the database file is first touched by the test's first Connect
        /// or Initialize.
        /// </summary>
        public MediaLibraryTests() => cm = new ConnectionManager(dir, "library.db");

        public void Dispose()
        {
            // Pooled connections can keep library.db open, so the pools are cleared before the
            // recursive delete.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Path is folder plus name, and folders end in '/', so songs nest under the folder
        /// prefixes the queries below use. The fixed write time and size make upserted rows
        /// comparable.
        /// </summary>
        private static SongModel Song(string folder, string name) =>
            new() { Path = folder + name, FolderPath = folder, Title = name, LastWriteTime = new DateTime(2024, 5, 6, 7, 8, 9), FileSize = 100 };

        /// <summary>
        /// Reads the schema version from settings row 1 through a separate session that is closed
        /// on return.
        /// </summary>
        private static int Version(ConnectionManager manager)
        {
            using var session = manager.Connect();
            return new SettingsRepository(session).Get(1)!.Version;
        }

        private void Initialize()
        {
            // Counting the event checks that the updater reports creating the database once.
            int created = 0;
            var updater = new MediaLibraryUpdater(cm);
            updater.DatabaseCreated += (s, e) => created++;
            updater.Initialize();
            Assert.Equal(1, created);
        }

        [Fact]
        public void Initialize_CreatesNewDatabaseAtCurrentVersion()
        {
            Initialize();
            // A new database is created at version 3.
            Assert.Equal(3, Version(cm));
        }

        [Fact]
        public void Initialize_UpgradesVersion1DatabaseAndKeepsBackup()
        {
            var assembly = typeof(MediaLibraryUpdater).Assembly;
            using (var session = cm.Connect())
            {
                // Lays down the version 1 schema and data from the migration scripts embedded in
                // the DataAccess assembly, then adds one folder and one song as an old library.
                session.Connection.Execute(ResourceUtils.ReadResource("Migrations.media_library_0001.sql", assembly));
                session.Connection.Execute(ResourceUtils.ReadResource("Migrations.media_library_0001_data.sql", assembly));
                session.Connection.Execute("INSERT INTO Folders(Path, LastScanDate) VALUES('/m/a/', '2024-01-01 00:00:00')");
                session.Connection.Execute("INSERT INTO Songs(Path, FolderPath, Title) VALUES('/m/a/1.mp3', '/m/a/', 'One')");
            }

            var updater = new MediaLibraryUpdater(cm);
            // Fails the test if the updater treats an existing database as a new one.
            updater.DatabaseCreated += (s, e) => Assert.Fail("an existing database must not be created again");
            updater.Initialize();

            Assert.Equal(3, Version(cm));
            // The upgrade leaves a copy named library.db.bak that still reads as version 1.
            Assert.Equal(1, Version(new ConnectionManager(dir, "library.db.bak")));
            using (var session = cm.Connect())
            {
                var song = Assert.Single(new SongsRepository(session).GetAllByFolder("/m/a/"));
                // The old row survives with an empty Album and RandomPicked set to false.
                Assert.Equal(("One", "", false), (song.Title, song.Album, song.RandomPicked));
                // The new tag columns are empty, so the folder is marked for a rescan.
                Assert.Equal(DateTime.MinValue, Assert.Single(new FoldersRepository(session).GetAll()).LastScanDate);
            }
        }

        [Fact]
        public void Initialize_RefusesNewerDatabase()
        {
            Initialize();
            // Raises the stored version past the 3 the updater creates.
            using (var session = cm.Connect())
                new SettingsRepository(session).Update(1, new SettingModel { Id = 1, Version = 4 });

            // A new updater on the same file throws HigherSettingException.
            Assert.Throws<HigherSettingException>(() => new MediaLibraryUpdater(cm).Initialize());
        }

        [Fact]
        public void Folders_UpsertKeepsLastPickAndDeleteByPath()
        {
            Initialize();
            using var session = cm.Connect();
            var folders = new FoldersRepository(session);
            folders.UpsertScanData(new FolderModel { Path = "/m/a/", LastScanDate = new DateTime(2024, 1, 1) });
            folders.UpdateLastPickedByFolder("/m/a/", "/m/a/1.mp3", new DateTime(2024, 2, 2));
            // The second upsert changes only the scan date. The LastPickedFile set between the two
            // upserts must survive it.
            folders.UpsertScanData(new FolderModel { Path = "/m/a/", LastScanDate = new DateTime(2024, 3, 3) });

            var folder = Assert.Single(folders.GetAll());
            Assert.Equal((new DateTime(2024, 3, 3), "/m/a/1.mp3"), (folder.LastScanDate, folder.LastPickedFile));

            // Update writes the model by Id, checked here through LastPickedDate.
            folder.LastPickedDate = new DateTime(2024, 4, 4);
            folders.Update(folder.Id, folder);
            Assert.Equal(new DateTime(2024, 4, 4), Assert.Single(folders.GetAll()).LastPickedDate);

            // Deleting by exact path returns true and leaves the table empty.
            Assert.True(folders.DeleteFoldersByPath(new List<string> { "/m/a/" }));
            Assert.Empty(folders.GetAll());
        }

        [Fact]
        public void Songs_UpsertPlayCountAndDelete()
        {
            Initialize();
            using var session = cm.Connect();
            var songs = new SongsRepository(session);
            songs.UpsertMetaData(Song("/m/a/", "1.mp3"));
            // A song in a subfolder: the count under '/m/a/' includes it, but
            // GetAllByFolder('/m/a/') does not.
            songs.UpsertMetaData(Song("/m/a/sub/", "2.mp3"));
            songs.UpdateLastPlayedByPath("/m/a/1.mp3", new DateTime(2024, 6, 1));
            // Two play updates, so PlayCount becomes 2 and LastPlayed holds the later date.
            songs.UpdateLastPlayedByPath("/m/a/1.mp3", new DateTime(2024, 6, 2));
            var changed = Song("/m/a/", "1.mp3");
            changed.Title = "Retagged";
            // Upserting the same path again changes the title but keeps PlayCount and LastPlayed.
            songs.UpsertMetaData(changed);

            var song = Assert.Single(songs.GetAllByFolder("/m/a/"));
            Assert.Equal(("Retagged", 2L, new DateTime(2024, 6, 2)), (song.Title, song.PlayCount, song.LastPlayed));
            // LastWriteTime must survive the database round trip down to the second.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), song.LastWriteTime);
            Assert.Equal(2, songs.GetSongsCountByFolder("/m/a/"));

            // DeleteRange removes the subfolder song and DeleteSongsByFolderPath removes the rest,
            // so the count under '/m/' ends at 0.
            Assert.True(songs.DeleteRange(songs.GetAllByFolder("/m/a/sub/")));
            Assert.True(songs.DeleteSongsByFolderPath(new List<string> { "/m/a/" }));
            Assert.Equal(0, songs.GetSongsCountByFolder("/m/"));
        }

        [Fact]
        public void Songs_RandomPickSkipsPickedAndInactiveUntilReset()
        {
            Initialize();
            using var session = cm.Connect();
            var songs = new SongsRepository(session);
            foreach (var name in new[] { "1.mp3", "2.mp3", "3.mp3" })
                songs.UpsertMetaData(Song("/m/a/", name));
            songs.UpdateIsActiveByPath("/m/a/3.mp3", false);
            // Song 3 is inactive and song 1 is already picked, leaving only song 2 for a random
            // pick with both flags set.
            songs.UpdateRandomPicked(songs.GetAllByFolder("/m/a/").Single(x => x.Path == "/m/a/1.mp3").Id, true);

            Assert.Equal("/m/a/2.mp3", Assert.Single(songs.GetRandomSongsByFolder("/m/", true, true)).Path);
            // With the flag set, the count reports 2 of the 3 songs.
            Assert.Equal(2, songs.GetSongsCountByFolder("/m/a/", true));

            // Clearing RandomPicked under '/m/' makes song 1 eligible again. With only the first
            // flag set, all 3 songs come back, including the inactive one.
            songs.UpdateRandomPickedByFolder("/m/", false);
            Assert.Equal(3, songs.GetRandomSongsByFolder("/m/", true).Count);
        }

        [Fact]
        public void Session_WorksAfterCommitAndRollback()
        {
            Initialize();
            using var session = cm.Connect();
            var songs = new SongsRepository(session);

            // The transaction is opened on the same session the repository uses. After Commit and
            // Dispose the session must keep serving queries.
            var unitOfWork = cm.OpenTransaction(session);
            songs.UpsertMetaData(Song("/m/a/", "1.mp3"));
            unitOfWork.Commit();
            unitOfWork.Dispose();
            Assert.Single(songs.GetAll());

            unitOfWork = cm.OpenTransaction(session);
            songs.UpsertMetaData(Song("/m/a/", "2.mp3"));
            // After Rollback the second song is gone, and reads still work on the session.
            unitOfWork.Rollback();
            Assert.Single(songs.GetAll());
        }

        [Fact]
        public void GetAllByFolders_OffsetWithoutLimit()
        {
            Initialize();
            using var session = cm.Connect();
            var songs = new SongsRepository(session);
            foreach (var name in new[] { "1.mp3", "2.mp3", "3.mp3" })
                songs.UpsertMetaData(Song("/m/a/", name));

            // Three songs and two returned: the test expects one to be skipped with no cap on the
            // rest.
            Assert.Equal(2, songs.GetAllByFolders(new List<string> { "/m/" }, 0, 1).Count);
        }
    }
}
