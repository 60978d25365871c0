/*
 * News entry from the version manifest: a date, a title and its text.
 */
namespace GalvaNo.Models;

public sealed class NewsItem
{
    public DateTime Date { get; set; }
    public string Title { get; set; } = "";
    public string Content { get; set; } = "";
}
