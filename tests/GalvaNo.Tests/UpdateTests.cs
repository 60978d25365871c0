/*
 * Tests of successful updates: a fresh install from single files, a fresh install from the
 * manifest's archive, and an installed game that fetches only its changed files. They check
 * installed contents, version, news, status text and which paths the server saw.
 */
using GalvaNo.Models;

namespace GalvaNo.Tests;

public sealed class UpdateTests
{
    [Fact]
    public async Task FreshInstallDownloadsEveryFileThenIsUpToDate()
    {
        using var launcher = new TestLauncher();
        var manifest = launcher.ServeManifest("1.0.0",
            launcher.ServeFile("game.sh", "echo jeu"),
            launcher.ServeFile("data/sectors.ini", "sectors=12"));
        // Twelve news items dated 1 to 12 November, oldest first.
        manifest.News = [.. Enumerable.Range(1, 12).Select(day => new NewsItem
        {
            Date = new DateTime(2026, 11, day),
            Title = $"Nouvelle {day}"
        })];
        launcher.ServeManifest(manifest);

        await launcher.CheckAsync();

        var vm = launcher.ViewModel;
        Assert.Equal("1.0.0", vm.GameVersion);
        // Only the ten newest are shown, newest first: days 12 down to 3.
        Assert.Equal(Enumerable.Range(3, 10).Reverse().Select(day => $"Nouvelle {day}"),
            vm.NewsItems.Select(n => n.Title));
        Assert.Equal("echo jeu", launcher.Installed("game.sh"));
        Assert.Equal("sectors=12", launcher.Installed("data/sectors.ini"));
        Assert.Contains("\"1.0.0\"", launcher.Installed("local_version.json"));
        Assert.Equal("Mise à jour terminée — prêt à jouer !", vm.StatusText);
        Assert.True(vm.IsPlayEnabled);

        // A second check with nothing new reports the game as already current.
        await launcher.CheckAsync();
        Assert.Equal("Jeu à jour — prêt à jouer !", vm.StatusText);
        Assert.True(vm.IsPlayEnabled);
    }

    [Fact]
    public async Task FreshInstallWithArchiveExtractsIt()
    {
        using var launcher = new TestLauncher();
        var manifest = launcher.ServeManifest("2.0.0-archive",
            new FileEntry { Path = "game.sh" }, new FileEntry { Path = "data/sectors.ini" });
        launcher.ServeArchive(manifest, ("game.sh", "echo jeu"), ("data/sectors.ini", "sectors=12"));

        await launcher.CheckAsync();

        Assert.Equal("Mise à jour terminée — prêt à jouer !", launcher.ViewModel.StatusText);
        Assert.Equal("echo jeu", launcher.Installed("game.sh"));
        Assert.Equal("sectors=12", launcher.Installed("data/sectors.ini"));
        // No loose file was requested, so everything came from game.zip.
        Assert.DoesNotContain(launcher.Requests, path => path.StartsWith("files/"));
    }

    [Fact]
    public async Task InstalledGameDownloadsOnlyChangedFiles()
    {
        using var launcher = new TestLauncher();
        var manifest = launcher.ServeManifest("1.1.0",
            launcher.ServeFile("game.sh", "echo jeu"),
            launcher.ServeFile("data/sectors.ini", "sectors=13"));
        // Half the files changed: the archive is not taken even though the manifest offers one.
        manifest.FullZipUrl = launcher.ServerUrl + "game.zip";
        launcher.ServeManifest(manifest);
        // game.sh already matches the manifest, while sectors.ini holds old content.
        launcher.Install("game.sh", "echo jeu");
        launcher.Install("data/sectors.ini", "sectors=12");
        // Records 1.0.0 as installed, older than the manifest's 1.1.0.
        launcher.Install("local_version.json", """{"Version":"1.0.0"}""");

        await launcher.CheckAsync();

        Assert.Equal("Mise à jour terminée — prêt à jouer !", launcher.ViewModel.StatusText);
        Assert.Equal("sectors=13", launcher.Installed("data/sectors.ini"));
        // Only the changed file and the manifest were fetched, and game.zip was never requested.
        Assert.Equal(["files/data/sectors.ini", "manifest.json"], launcher.Requests.Order());
    }
}
