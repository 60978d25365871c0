/*
 * Outcome of an update check: the game was already current, or files were installed.
 */
namespace GalvaNo.Models;

public enum UpdateResult
{
    UpToDate,
    Updated
}
