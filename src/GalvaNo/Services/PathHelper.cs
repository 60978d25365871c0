/*
 * Builds install paths: the game folder under per-user application data on macOS or beside the
 * running binaries elsewhere, manifest paths with the platform separator, and the local version
 * file.
 */
namespace GalvaNo.Services;

public static class PathHelper
{
    public static string GetGameInstallPath(string gameInstallFolder)
    {
        string baseDir;
        if (OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS())
        {
            baseDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Branotia");
        }
        else
        {
            baseDir = AppContext.BaseDirectory;
        }

        var path = Path.Combine(baseDir, gameInstallFolder);
        // Called on every lookup; CreateDirectory does nothing when the folder exists, so callers
        // can write into the returned path.
        Directory.CreateDirectory(path);
        return path;
    }

    public static string NormalizePath(string manifestPath)
        => manifestPath.Replace('/', Path.DirectorySeparatorChar);

    public static string GetLocalVersionPath(string installPath)
        => Path.Combine(installPath, "local_version.json");
}
