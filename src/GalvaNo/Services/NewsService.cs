/*
 * Returns at most ten manifest news items, newest first, or an empty list without a manifest.
 */
using GalvaNo.Models;

namespace GalvaNo.Services;

public sealed class NewsService
{
    public List<NewsItem> GetNews(VersionManifest? manifest)
    {
        if (manifest is null)
            return [];

        return manifest.News
            .OrderByDescending(n => n.Date)
            .Take(10)
            .ToList();
    }
}
