/*
 * Streams a file through SHA-256 and returns the digest as lowercase hex, which callers compare
 * case-insensitively with manifest hashes.
 */
using System.Security.Cryptography;

namespace GalvaNo.Services;

public static class HashService
{
    public static async Task<string> ComputeSha256Async(string filePath, CancellationToken ct = default)
    {
        using var stream = new FileStream(
            filePath, FileMode.Open, FileAccess.Read, FileShare.Read,
            bufferSize: 8192, useAsync: true);

        var hash = await SHA256.HashDataAsync(stream, ct);
        return Convert.ToHexStringLower(hash);
    }
}
