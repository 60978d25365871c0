namespace GalvaNo.Models;

public sealed class LauncherConfig
{
    public string ManifestUrl { get; set; } = "";
    /// <summary>
    /// Relative to the launcher (see PathHelper); an absolute path is used as it is.
    /// </summary>
    public string GameInstallFolder { get; set; } = "Game";
    public string GameExecutable { get; set; } = "Game.exe";
    public string GameExecutableMac { get; set; } = "Game.app/Contents/MacOS/Game";
    public int MaxParallelDownloads { get; set; } = 4;
}
