/*
 * Brings the local install in line with a remote version manifest. FetchManifestAsync downloads
 * and deserializes the manifest. ApplyUpdateAsync then hashes every listed local file to find
 * those missing or changed, and when needed either downloads and extracts the full archive or
 * fetches just the changed files through DownloadService. The version file is written only after
 * that work completes, so a failed update leaves the previous version recorded.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using GalvaNo.Models;

namespace GalvaNo.Services;

public sealed class UpdateService
{
    private readonly HttpClient _http;
    private readonly DownloadService _downloadService;
    private readonly ConfigService _configService;

    public UpdateService(HttpClient http,
                         DownloadService downloadService,
                         ConfigService configService)
    {
        _http = http;
        _downloadService = downloadService;
        _configService = configService;
    }

    public async Task<VersionManifest> FetchManifestAsync(CancellationToken ct)
    {
        var config = _configService.Config;
        SecurityHelper.EnforceHttps(config.ManifestUrl);

        // The whole body is buffered as a string; a non-success status throws before parsing, and
        // a JSON null yields InvalidDataException.
        var response = await _http.GetAsync(config.ManifestUrl, ct);
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync(ct);
        return JsonSerializer.Deserialize<VersionManifest>(json)
            ?? throw new InvalidDataException("Manifeste de version invalide");
    }

    public async Task<UpdateResult> ApplyUpdateAsync(
        VersionManifest manifest,
        IProgress<UpdateProgress> progress,
        CancellationToken ct)
    {
        var config = _configService.Config;
        var installPath = PathHelper.GetGameInstallPath(config.GameInstallFolder);

        var localVersion = ReadLocalVersion(installPath);

        progress.Report(new UpdateProgress { CurrentFile = "Vérification des fichiers..." });
        var delta = await ComputeDeltaAsync(manifest, installPath, ct);

        // Being up to date needs both no missing or changed file and a recorded version equal to
        // the manifest's. A matching tree with a different version skips both download paths and
        // only rewrites the version file.
        if (delta.Count == 0 && localVersion == manifest.Version)
            return UpdateResult.UpToDate;

        // This is the fraction of manifest files needing work; an empty file list gives 0 rather
        // than a division by zero. With 100 files and 85 changed, the ratio is 0.85, above 0.8, so
        // the full archive is used; with 40 changed, only those 40 are fetched.
        var changeRatio = manifest.Files.Count == 0 ? 0.0
            : (double)delta.Count / manifest.Files.Count;

        // A missing or empty version file counts as a fresh install and also selects the archive,
        // but only when the manifest names one; otherwise the per-file path handles everything.
        var isFreshInstall = string.IsNullOrEmpty(localVersion);
        if ((changeRatio > 0.8 || isFreshInstall) && !string.IsNullOrEmpty(manifest.FullZipUrl))
        {
            await DownloadAndExtractZipAsync(manifest, installPath, progress, ct);
        }
        else if (delta.Count > 0)
        {
            await _downloadService.DownloadFilesAsync(
                manifest.BaseDownloadUrl, installPath, delta,
                config.MaxParallelDownloads, progress, ct);
        }

        WriteLocalVersion(installPath, manifest.Version);

        return UpdateResult.Updated;
    }

    /// <summary>
    /// Returns null when the version file is absent or deserializes to null; malformed JSON throws.
    /// </summary>
    private static string? ReadLocalVersion(string installPath)
    {
        var path = PathHelper.GetLocalVersionPath(installPath);
        if (!File.Exists(path)) return null;
        var json = File.ReadAllText(path);
        var local = JsonSerializer.Deserialize<LocalVersion>(json);
        return local?.Version;
    }

    private static void WriteLocalVersion(string installPath, string version)
    {
        // The "o" format writes the UTC time as a round-trip ISO 8601 string.
        var local = new LocalVersion
        {
            Version = version,
            LastUpdated = DateTime.UtcNow.ToString("o")
        };
        var json = JsonSerializer.Serialize(local, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(PathHelper.GetLocalVersionPath(installPath), json);
    }

    private static async Task<List<FileEntry>> ComputeDeltaAsync(
        VersionManifest manifest,
        string installPath,
        CancellationToken ct)
    {
        var filesToUpdate = new List<FileEntry>();
        // Parallel.ForEachAsync runs the body on several threads at once, so adds to the plain
        // List go through this lock.
        var lockObj = new object();

        // Hashing runs up to one file per processor core and stops on ct; any path rejected by
        // ResolveInstallFilePath fails the whole scan.
        await Parallel.ForEachAsync(
            manifest.Files,
            new ParallelOptions
            {
                MaxDegreeOfParallelism = Environment.ProcessorCount,
                CancellationToken = ct
            },
            async (file, token) =>
            {
                var localPath = ResolveInstallFilePath(installPath, file.Path);

                // A missing file joins the delta without hashing.
                if (!File.Exists(localPath))
                {
                    lock (lockObj) filesToUpdate.Add(file);
                    return;
                }

                var localHash = await HashService.ComputeSha256Async(localPath, token);
                if (!string.Equals(localHash, file.Sha256, StringComparison.OrdinalIgnoreCase))
                    lock (lockObj) filesToUpdate.Add(file);
            });

        return filesToUpdate;
    }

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

    private async Task DownloadAndExtractZipAsync(
        VersionManifest manifest,
        string installPath,
        IProgress<UpdateProgress> progress,
        CancellationToken ct)
    {
        // The archive goes to the system temp folder under a version-specific name, and the
        // download's FileMode.Create truncates any leftover with that name.
        var zipPath = Path.Combine(Path.GetTempPath(), $"branotia-{manifest.Version}.zip");

        try
        {
            await _downloadService.DownloadSingleFileAsync(
                manifest.FullZipUrl!,
                zipPath,
                manifest.FullZipSize ?? 0,
                progress,
                ct);

            // The archive hash is checked only when the manifest supplies one, and always before
            // extraction writes into the install folder.
            if (!string.IsNullOrEmpty(manifest.FullZipSha256))
            {
                var zipHash = await HashService.ComputeSha256Async(zipPath, ct);
                if (!string.Equals(zipHash, manifest.FullZipSha256, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("Hash SHA256 du ZIP incorrect");
            }

            // Extraction reports file counts alone; with no byte total the progress bar follows
            // them and the view shows the text below.
            var extractProgress = new Progress<(int Current, int Total)>(t =>
            {
                progress.Report(new UpdateProgress
                {
                    TotalFiles = t.Total,
                    CompletedFiles = t.Current,
                    CurrentFile = $"Extraction… {t.Current}/{t.Total} fichiers"
                });
            });

            await SecurityHelper.ExtractZipSecurelyAsync(zipPath, installPath, extractProgress, ct);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the archive never outlives this
            // call.
            if (File.Exists(zipPath))
                File.Delete(zipPath);
        }
    }
}
