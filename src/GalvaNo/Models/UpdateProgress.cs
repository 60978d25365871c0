namespace GalvaNo.Models;

public sealed class UpdateProgress
{
    public int TotalFiles { get; set; }
    public int CompletedFiles { get; set; }
    public long TotalBytes { get; set; }
    public long DownloadedBytes { get; set; }
    public string CurrentFile { get; set; } = "";

    // Bytes when their total is known, else file counts (as extraction reports them).
    public double Fraction => TotalBytes > 0 ? (double)DownloadedBytes / TotalBytes
        : TotalFiles > 0 ? (double)CompletedFiles / TotalFiles : 0;
}
