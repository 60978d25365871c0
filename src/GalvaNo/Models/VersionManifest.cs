namespace GalvaNo.Models;

public sealed class VersionManifest
{
    public string Version { get; set; } = "";
    public string BaseDownloadUrl { get; set; } = "";
    public List<FileEntry> Files { get; set; } = [];
    public List<NewsItem> News { get; set; } = [];
    /// <summary>
    /// Optional archive of the whole game, preferred on a fresh install or a large update.
    /// </summary>
    public string? FullZipUrl { get; set; }
    public long? FullZipSize { get; set; }
    public string? FullZipSha256 { get; set; }
}
