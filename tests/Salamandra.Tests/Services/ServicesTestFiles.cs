using System.Collections.Concurrent;
using NAudio.Wave;

namespace Salamandra.Tests.Services;

/// <summary>Temp folders and short WAV files (optionally tagged) for the services tests.</summary>
internal static class ServicesTestFiles
{
    /// <summary>Every temp folder of a run lies under one root, removed when the run ends.</summary>
    private static readonly string Root = Directory.CreateTempSubdirectory("salamandra-tests-").FullName;

    static ServicesTestFiles()
    {
        AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(Root, true); } catch (IOException) { } };
    }

    public static string NewTempFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>Runs on a new thread, which has no synchronization context (as a timer's or a worker's).</summary>
    public static T OnPlainThread<T>(Func<T> func)
    {
        T result = default!;
        Exception? error = null;
        var thread = new Thread(() => { try { result = func(); } catch (Exception e) { error = e; } });
        thread.Start();
        thread.Join();
        return error == null ? result : throw error;
    }

    /// <summary>A context that keeps what is posted to it until the test runs it, as a busy UI thread would.</summary>
    public sealed class HeldContext : SynchronizationContext
    {
        public readonly BlockingCollection<Action> Posted = new();

        public override void Post(SendOrPostCallback d, object? state) => Posted.Add(() => d(state));
    }

    public static string WriteWav(string folder, string name, string? artist = null, string? title = null, int tenthsOfSecond = 2)
    {
        var path = Path.Combine(folder, name);
        using (var writer = new WaveFileWriter(path, new WaveFormat(8000, 16, 1)))
        {
            var bytes = new byte[1600 * tenthsOfSecond];
            writer.Write(bytes, 0, bytes.Length);
        }

        if (artist != null || title != null)
        {
            using var file = TagLib.File.Create(path);
            if (artist != null) file.Tag.Performers = new[] { artist };
            if (title != null) file.Tag.Title = title;
            file.Save();
        }

        return path;
    }
}
