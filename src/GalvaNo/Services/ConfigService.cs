/*
 * Reads launcher_config.json from the app package into Config, and falls back to a default
 * LauncherConfig when deserialization yields null.
 */
using System.Text.Json;
using GalvaNo.Models;

namespace GalvaNo.Services;

public sealed class ConfigService
{
    public LauncherConfig Config { get; private set; } = new();

    public async Task LoadAsync()
    {
        using var stream = await FileSystem.OpenAppPackageFileAsync("launcher_config.json");
        var loaded = await JsonSerializer.DeserializeAsync<LauncherConfig>(stream);
        Config = loaded ?? new LauncherConfig();
    }
}
