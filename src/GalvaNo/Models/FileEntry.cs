namespace GalvaNo.Models;

public sealed class FileEntry
{
    /// <summary>
    /// Relative to the install folder and to BaseDownloadUrl, with '/' separators.
    /// </summary>
    public string Path { get; set; } = "";
    public string Sha256 { get; set; } = "";
    public long Size { get; set; }
}
