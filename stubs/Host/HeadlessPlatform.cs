// Stand-in for what the MAUI platform supplies and MAUI's portable build lacks: the UI thread's
// dispatcher and the app package's files (Program.cs adds the handler that closes the app).
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace GalvaNo.Host;

public static class HeadlessPlatform
{
    /// <summary>
    /// Installs the dispatcher and the app-package file system; safe to call more than once.
    /// </summary>
    public static void Install()
    {
        DispatcherProvider.SetCurrent(UiThread.Instance);
        // FileSystem.SetCurrent is internal: platforms set it from inside MAUI.
        typeof(FileSystem).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new AppPackageFileSystem()]);
    }

    /// <summary>
    /// One thread that runs dispatched work in order, as a platform's UI thread does.
    /// </summary>
    private sealed class UiThread : IDispatcher, IDispatcherProvider
    {
        public static readonly UiThread Instance = new();

        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        private UiThread()
        {
            _thread = new Thread(() =>
            {
                foreach (var action in _queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer()
            => throw new NotSupportedException("Pas de minuterie sans plateforme.");

        public IDispatcher GetForCurrentThread() => this;
    }

    /// <summary>
    /// The app package is the program's folder, where the build copies src/Resources/Raw.
    /// </summary>
    private sealed class AppPackageFileSystem : IFileSystem
    {
        public string CacheDirectory => Path.GetTempPath();

        public string AppDataDirectory => AppContext.BaseDirectory;

        public Task<Stream> OpenAppPackageFileAsync(string filename)
            => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));

        public Task<bool> AppPackageFileExistsAsync(string filename)
            => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}
