namespace GalvaNo.Models;

/// <summary>
/// Contents of local_version.json, written after each successful update.
/// </summary>
public sealed class LocalVersion
{
    public string Version { get; set; } = "";
    public string LastUpdated { get; set; } = "";
}
