/*
 * Test harness that builds the launcher's service container. It points the shared LauncherConfig
 * at a temporary install folder and at a local HttpListener, and lets a test serve a manifest,
 * loose files and a ZIP from memory. A test fills Served, calls CheckAsync, then reads the install
 * folder through Installed and the request log through Requests. Dispose stops the server and
 * deletes the folder, so each test wraps one instance in a using.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalvaNo.Models;
using GalvaNo.Services;
using GalvaNo.ViewModels;
using Microsoft.Extensions.DependencyInjection;

// The tests share Application.Current, the dispatcher and the file system: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalvaNo.Tests;

/// <summary>
/// The launcher as MauiProgram joins it, installing into a temporary folder from an update server
/// on localhost that serves what the test puts in Served.
/// </summary>
public sealed class TestLauncher : IDisposable
{
    private readonly HttpListener _listener = new();

    public ConcurrentDictionary<string, byte[]> Served { get; } = new();
    public ConcurrentBag<string> Requests { get; } = [];
    public string ServerUrl { get; }
    public IServiceProvider Services { get; } = MauiProgram.CreateMauiApp().Services;
    public LauncherConfig Config { get; }
    public string InstallPath { get; } = Directory.CreateTempSubdirectory("galvano-").FullName;
    public MainViewModel ViewModel { get; }

    public TestLauncher(bool listen = true)
    {
        // Binding port 0 makes the system pick a free loopback port. The socket is stopped at once
        // so the HttpListener can take that port later.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        ServerUrl = $"http://localhost:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();

        // Config is the ConfigService's own object, so a test's later changes, such as
        // GameExecutable in the Play tests, reach the view model.
        Config = Services.GetRequiredService<ConfigService>().Config;
        Config.ManifestUrl = ServerUrl + "manifest.json";
        Config.GameInstallFolder = InstallPath;
        ViewModel = Services.GetRequiredService<MainViewModel>();
        // Without listen, requests cannot connect until a test calls Listen, as the retry test
        // does.
        if (listen)
            Listen();
    }

    public void Listen()
    {
        _listener.Prefixes.Add(ServerUrl);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                // The leading slash is dropped so the path matches Served keys such as
                // files/game.sh or manifest.json.
                var path = context.Request.Url!.AbsolutePath.TrimStart('/');
                Requests.Add(path);
                // Any path not in Served gets an empty 404 reply.
                if (Served.TryGetValue(path, out var body))
                    await context.Response.OutputStream.WriteAsync(body);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Serves a game file under files/ and returns its manifest entry.
    /// </summary>
    public FileEntry ServeFile(string path, string content)
    {
        var body = Encoding.UTF8.GetBytes(content);
        // The file is stored under files/, matching the BaseDownloadUrl set by ServeManifest. Its
        // hash and size come from the UTF-8 bytes actually served.
        Served["files/" + path] = body;
        return new FileEntry { Path = path, Sha256 = Sha256(body), Size = body.Length };
    }

    public VersionManifest ServeManifest(string version, params FileEntry[] files)
    {
        var manifest = new VersionManifest
        {
            Version = version,
            BaseDownloadUrl = ServerUrl + "files",
            Files = [.. files]
        };
        ServeManifest(manifest);
        return manifest;
    }

    public void ServeManifest(VersionManifest manifest)
        => Served["manifest.json"] = JsonSerializer.SerializeToUtf8Bytes(manifest);

    /// <summary>
    /// Serves a ZIP of the given entries as game.zip and sets it as the manifest's archive.
    /// </summary>
    public void ServeArchive(VersionManifest manifest, params (string Name, string Content)[] entries)
    {
        using var buffer = new MemoryStream();
        // The archive is disposed before ToArray so that its closing directory is written into the
        // buffer.
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create))
            foreach (var (name, content) in entries)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(content);
        Served["game.zip"] = buffer.ToArray();
        manifest.FullZipUrl = ServerUrl + "game.zip";
        // The hash covers the exact bytes served; FullZipSize is left unset.
        manifest.FullZipSha256 = Sha256(Served["game.zip"]);
        ServeManifest(manifest);
    }

    public Task CheckAsync() => ViewModel.CheckForUpdatesCommand.ExecuteAsync(null);

    public string Installed(string path) => File.ReadAllText(Path.Combine(InstallPath, path));

    public void Install(string path, string content)
    {
        var full = Path.Combine(InstallPath, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, content);
    }

    /// <summary>
    /// Lowercase hex, the form written into the manifest entries.
    /// </summary>
    private static string Sha256(byte[] body) => Convert.ToHexStringLower(SHA256.HashData(body));

    public void Dispose()
    {
        _listener.Close();
        // The recursive delete removes everything the update wrote into the temporary folder.
        Directory.Delete(InstallPath, recursive: true);
    }
}
