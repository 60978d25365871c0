/*
 * Guards network and archive input. It rejects non-HTTPS URLs except plain HTTP to loopback
 * prefixes, confines ZIP entry paths to a target folder, and extracts an archive file by file
 * through that check while reporting how many files are done.
 */
using System.IO.Compression;

namespace GalvaNo.Services;

public static class SecurityHelper
{
    public static void EnforceHttps(string url)
    {
        if (url.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase) ||
            url.StartsWith("http://127.0.0.1", StringComparison.OrdinalIgnoreCase))
            return;

        if (!url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new System.Security.SecurityException(
                "URL non-HTTPS rejetée : " + url);
    }

    public static string ValidateZipEntryPath(string entryFullName, string targetDirectory)
    {
        // The trailing separator added below keeps a sibling folder with the same name prefix from
        // passing the StartsWith check.
        var safeRoot = Path.GetFullPath(targetDirectory);
        if (!safeRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
            safeRoot += Path.DirectorySeparatorChar;

        // Combine and GetFullPath resolve .. segments, so an entry named ../evil.dll lands outside
        // safeRoot and is rejected.
        var extractTarget = Path.GetFullPath(Path.Combine(safeRoot, entryFullName));

        if (!extractTarget.StartsWith(safeRoot, StringComparison.OrdinalIgnoreCase))
            throw new System.Security.SecurityException(
                "Chemin ZIP malveillant détecté : " + entryFullName);

        return extractTarget;
    }

    public static async Task ExtractZipSecurelyAsync(
        string zipPath,
        string targetDirectory,
        IProgress<(int Current, int Total)>? progress = null,
        CancellationToken ct = default)
    {
        using var archive = ZipFile.OpenRead(zipPath);

        // Entries with an empty Name are directory entries; skipping them makes total count files
        // only, and folders are created from each file's path instead.
        var entries = archive.Entries.Where(e => !string.IsNullOrEmpty(e.Name)).ToList();
        var total = entries.Count;
        var current = 0;

        foreach (var entry in entries)
        {
            // Cancellation is checked between entries, and CopyToAsync also observes ct within one
            // entry.
            ct.ThrowIfCancellationRequested();

            var destPath = ValidateZipEntryPath(entry.FullName, targetDirectory);

            var destDir = Path.GetDirectoryName(destPath)!;
            if (!Directory.Exists(destDir))
                Directory.CreateDirectory(destDir);

            using var entryStream = entry.Open();
            using var fileStream = new FileStream(
                destPath, FileMode.Create, FileAccess.Write, FileShare.None,
                bufferSize: 8192, useAsync: true);

            await entryStream.CopyToAsync(fileStream, ct);

            current++;
            progress?.Report((current, total));
        }
    }
}
