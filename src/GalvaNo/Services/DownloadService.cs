/*
 * Downloads game files into an install folder, either a list of manifest entries in parallel or
 * one large file on its own. For each entry, a local function waits on a semaphore sized by
 * maxParallel and confines the target path to the install folder. It then streams the body into a
 * .tmp file beside the target, checks its SHA-256 against the entry, and only then moves it over
 * the real file. All entries share one byte counter updated with Interlocked, and progress is
 * reported about every mebibyte per stream plus once when each entry finishes.
 */
using GalvaNo.Models;

namespace GalvaNo.Services;

public sealed class DownloadService
{
    /// <summary>
    /// 81920 bytes (80 KiB) serves both as the FileStream buffer size and as the size of each read
    /// chunk.
    /// </summary>
    private const int BufferSize = 81920;
    /// <summary>
    /// One report per mebibyte of received data per stream, so a large file yields about one report
    /// per MiB rather than one per 80 KiB read.
    /// </summary>
    private const long ReportIntervalBytes = 1024 * 1024;

    private readonly HttpClient _http;

    public DownloadService(HttpClient http) => _http = http;

    public async Task DownloadFilesAsync(string baseUrl,
                                         string installPath,
                                         List<FileEntry> files,
                                         int maxParallel,
                                         IProgress<UpdateProgress> progress,
                                         CancellationToken ct)
    {
        // WhenAll below starts every entry's task at once, and the semaphore lets only maxParallel
        // of them past WaitAsync, so with 3 and ten files seven wait. With 0, each wait lasts
        // until ct is cancelled.
        var semaphore = new SemaphoreSlim(maxParallel);

        // Sizes come from the manifest, so the byte total is known before any request is made.
        var totalBytes = files.Sum(f => f.Size);
        long downloadedBytes = 0;
        var completedFiles = 0;

        async Task DownloadOneAsync(FileEntry file)
        {
            // Acquired outside the try so the finally releases only a slot that was actually
            // taken; a cancellation here throws without releasing.
            await semaphore.WaitAsync(ct);

            try
            {
                // Trailing slashes on the base are trimmed so the join with the manifest path
                // yields a single slash.
                var url = $"{baseUrl.TrimEnd('/')}/{file.Path}";
                SecurityHelper.EnforceHttps(url);

                var destPath = ResolveInstallFilePath(installPath, file.Path);
                var destDir = Path.GetDirectoryName(destPath);
                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir!);

                // The body lands in a sibling .tmp file so the real file is replaced only after
                // the hash check passes.
                var tempPath = destPath + ".tmp";

                // Both callbacks close over the shared counters: addBytes adds each chunk
                // atomically, and reportProgress snapshots them with Interlocked.Read so the
                // 64-bit total is read whole while other downloads add to it.
                await DownloadFileAsync(url, tempPath, file.Size,
                    reportProgress: () =>
                    {
                        progress.Report(new UpdateProgress
                        {
                            TotalFiles = files.Count,
                            CompletedFiles = completedFiles,
                            TotalBytes = totalBytes,
                            DownloadedBytes = Interlocked.Read(ref downloadedBytes),
                            CurrentFile = file.Path
                        });
                    },
                    addBytes: bytes => Interlocked.Add(ref downloadedBytes, bytes),
                    ct: ct);

                var sha256 = await HashService.ComputeSha256Async(tempPath, ct);
                if (!string.Equals(sha256, file.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    // A mismatched file is removed so it is never moved into place; the exception
                    // then fails this task and, through WhenAll, the whole call.
                    File.Delete(tempPath);
                    throw new InvalidDataException(
                        $"Hash SHA256 incorrect pour {file.Path} (attendu: {file.Sha256}, obtenu: {sha256})");
                }

                File.Move(tempPath, destPath, overwrite: true);

                Interlocked.Increment(ref completedFiles);
                progress.Report(new UpdateProgress
                {
                    TotalFiles = files.Count,
                    CompletedFiles = completedFiles,
                    TotalBytes = totalBytes,
                    DownloadedBytes = Interlocked.Read(ref downloadedBytes),
                    CurrentFile = file.Path
                });
            }
            finally
            {
                semaphore.Release();
            }
        }

        // WhenAll waits for every entry even after one fails, then the await rethrows the first
        // failure.
        await Task.WhenAll(files.Select(DownloadOneAsync));
    }

    /// <summary>
    /// Maps a forward-slash manifest path to a full path and rejects any that leaves the install
    /// root. The root gets a trailing separator so a sibling such as /games/app2 is not accepted as
    /// inside /games/app; with root /games/app/, the entry ../x resolves to /games/x and throws
    /// SecurityException.
    /// </summary>
    private static string ResolveInstallFilePath(string installPath, string manifestPath)
    {
        var root = Path.GetFullPath(installPath);
        if (!root.EndsWith(Path.DirectorySeparatorChar))
            root += Path.DirectorySeparatorChar;

        var fullPath = Path.GetFullPath(Path.Combine(root, PathHelper.NormalizePath(manifestPath)));
        if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            throw new System.Security.SecurityException(
                "Chemin de fichier invalide dans le manifeste : " + manifestPath);

        return fullPath;
    }

    private async Task DownloadFileAsync(string url,
                                          string destPath,
                                          long expectedSize,
                                          Action reportProgress,
                                          Action<long> addBytes,
                                          CancellationToken ct)
    {
        using var response = await _http.GetAsync(
            url, HttpCompletionOption.ResponseHeadersRead, ct);

        // A non-success status throws before the temporary file is created.
        response.EnsureSuccessStatusCode();

        using var contentStream = await response.Content.ReadAsStreamAsync(ct);
        // FileMode.Create truncates any .tmp left at this path by an earlier attempt.
        using var fileStream = new FileStream(
            destPath, FileMode.Create, FileAccess.Write, FileShare.None,
            bufferSize: BufferSize, useAsync: true);

        var buffer = new byte[BufferSize];
        long sinceLastReport = 0;
        int bytesRead;

        while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            addBytes(bytesRead);

            sinceLastReport += bytesRead;
            if (sinceLastReport >= ReportIntervalBytes)
            {
                // The counter restarts at zero, dropping the overshoot: with full 81920-byte
                // reads, the thirteenth read reaches 1064960 bytes and reports, and the next
                // report needs thirteen more reads.
                sinceLastReport = 0;
                reportProgress();
            }
        }

        // A final report after the stream ends covers the remainder below one mebibyte, including
        // files smaller than that.
        reportProgress();
    }

    /// <summary>
    /// Streams one URL to destPath with its own byte counter and reports it as a single file;
    /// unlike the entry downloads, it writes straight to destPath and checks no hash.
    /// </summary>
    public async Task DownloadSingleFileAsync(string url,
                                     string destPath,
                                     long expectedSize,
                                     IProgress<UpdateProgress> progress,
                                     CancellationToken ct)
    {
        SecurityHelper.EnforceHttps(url);

        var destDir = Path.GetDirectoryName(destPath)!;
        if (!Directory.Exists(destDir))
            Directory.CreateDirectory(destDir);

        using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, ct);
        response.EnsureSuccessStatusCode();

        // A positive expectedSize wins; otherwise the Content-Length header is used, or 0 when the
        // server sends none.
        var totalBytes = expectedSize > 0
            ? expectedSize
            : response.Content.Headers.ContentLength ?? 0;

        using var contentStream = await response.Content.ReadAsStreamAsync(ct);
        using var fileStream = new FileStream(
            destPath, FileMode.Create, FileAccess.Write, FileShare.None,
            bufferSize: BufferSize, useAsync: true);

        var buffer = new byte[BufferSize];
        long downloadedBytes = 0;
        long lastReported = 0;
        int bytesRead;

        while ((bytesRead = await contentStream.ReadAsync(buffer, ct)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead), ct);
            downloadedBytes += bytesRead;

            // lastReported keeps the exact position, so the overshoot counts toward the next
            // mebibyte. The equality test adds a report on the final chunk when the total matches
            // the body; with a total of 0, only the mebibyte rule applies.
            if (downloadedBytes - lastReported >= ReportIntervalBytes
                || downloadedBytes == totalBytes)
            {
                lastReported = downloadedBytes;
                progress.Report(new UpdateProgress
                {
                    TotalFiles = 1,
                    CompletedFiles = 0,
                    TotalBytes = totalBytes,
                    DownloadedBytes = downloadedBytes,
                    CurrentFile = "Téléchargement du jeu…"
                });
            }
        }
    }
}
