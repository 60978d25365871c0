/*
 * Starts the installed game by picking the macOS or default executable name from configuration and
 * resolving it inside the install folder. It refuses any path that escapes that folder or does not
 * exist, then launches the file directly with the install folder as working directory.
 */
using System.Diagnostics;
using GalvaNo.Models;

namespace GalvaNo.Services;

public sealed class GameLauncherService
{
    private readonly ConfigService _configService;

    public GameLauncherService(ConfigService configService)
        => _configService = configService;

    public void LaunchGame()
    {
        var config = _configService.Config;
        var installPath = PathHelper.GetGameInstallPath(config.GameInstallFolder);

        var executable = OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOS()
            ? config.GameExecutableMac
            : config.GameExecutable;

        var fullPath = Path.GetFullPath(Path.Combine(installPath, executable));
        var safeRoot = Path.GetFullPath(installPath);
        // The trailing separator keeps a sibling folder that shares the name prefix from passing
        // the StartsWith check.
        if (!safeRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            safeRoot += Path.DirectorySeparatorChar;

        if (!fullPath.StartsWith(safeRoot, StringComparison.OrdinalIgnoreCase))
            throw new System.Security.SecurityException(
                "Chemin d'exécutable invalide — possible traversée de répertoire.");

        if (!File.Exists(fullPath))
            throw new FileNotFoundException("Exécutable introuvable : " + fullPath);

        // With UseShellExecute false, the executable itself is started as a process rather than
        // opened through the shell.
        Process.Start(new ProcessStartInfo
        {
            FileName = fullPath,
            WorkingDirectory = installPath,
            UseShellExecute = false,
        });
    }
}
