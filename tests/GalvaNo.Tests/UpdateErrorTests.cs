/*
 * Tests of failed updates: an unreachable server, a file or archive whose SHA-256 does not match,
 * a plain-HTTP manifest URL off localhost, and paths that leave the install folder. Each failure
 * must show an error, keep Play disabled and record no local version.
 */
using GalvaNo.Models;

namespace GalvaNo.Tests;

public sealed class UpdateErrorTests
{
    [Fact]
    public async Task UnreachableServerShowsConnectionErrorAndRetryChecksAgain()
    {
        // The server is not listening, so the manifest request cannot connect.
        using var launcher = new TestLauncher(listen: false);
        launcher.ServeManifest("1.0.0", launcher.ServeFile("game.sh", "echo jeu"));

        await launcher.CheckAsync();

        var vm = launcher.ViewModel;
        Assert.True(vm.IsError);
        Assert.Equal("Erreur de connexion", vm.StatusText);
        Assert.StartsWith("Impossible de contacter le serveur", vm.ErrorMessage);
        Assert.False(vm.IsPlayEnabled);

        // Starting the server afterwards lets Retry on the same view model succeed.
        launcher.Listen();
        await vm.RetryCommand.ExecuteAsync(null);

        Assert.False(vm.IsError);
        Assert.Equal("Mise à jour terminée — prêt à jouer !", vm.StatusText);
        Assert.True(vm.IsPlayEnabled);
    }

    [Fact]
    public async Task FileWhoseHashDiffersIsNotInstalled()
    {
        using var launcher = new TestLauncher();
        var entry = launcher.ServeFile("game.sh", "echo jeu");
        // The served bytes are swapped after the entry's hash was taken from the original text.
        launcher.Served["files/game.sh"] = "echo altéré"u8.ToArray();
        launcher.ServeManifest("1.0.0", entry);
        // An older copy is installed first, to check that a rejected download leaves it in place
        // with no .tmp file.
        launcher.Install("game.sh", "echo ancien");

        await launcher.CheckAsync();

        AssertUpdateFailed(launcher, "Hash SHA256 incorrect pour game.sh");
        Assert.Equal("echo ancien", launcher.Installed("game.sh"));
        Assert.False(File.Exists(Path.Combine(launcher.InstallPath, "game.sh.tmp")));
    }

    [Fact]
    public async Task ArchiveWhoseHashDiffersIsNotExtracted()
    {
        using var launcher = new TestLauncher();
        // A fresh install offered an archive; the expected error shows that the update went
        // through the archive.
        var manifest = launcher.ServeManifest("2.0.0-corrupt", new FileEntry { Path = "game.sh" });
        launcher.ServeArchive(manifest, ("game.sh", "echo jeu"));
        // Replaces the archive's hash with one that cannot match the served ZIP.
        manifest.FullZipSha256 = new string('0', 64);
        launcher.ServeManifest(manifest);

        await launcher.CheckAsync();

        AssertUpdateFailed(launcher, "Hash SHA256 du ZIP incorrect");
        Assert.False(File.Exists(Path.Combine(launcher.InstallPath, "game.sh")));
    }

    [Fact]
    public async Task RefusesPlainHttpOffLocalhostAndPathsLeavingTheInstallFolder()
    {
        using var launcher = new TestLauncher();
        // Names a file beside the install folder in the temporary directory, which a path starting
        // with ../ would reach.
        var outside = Path.GetFileName(launcher.InstallPath) + "-outside.txt";
        launcher.ServeManifest("1.0.0", launcher.ServeFile("../" + outside, "hors du dossier"));
        var manifestUrl = launcher.Config.ManifestUrl;

        // A manifest URL using http to a host other than localhost must be rejected.
        launcher.Config.ManifestUrl = "http://updates.example.com/manifest.json";
        await launcher.CheckAsync();
        AssertUpdateFailed(launcher, "URL non-HTTPS rejetée");

        launcher.Config.ManifestUrl = manifestUrl;
        await launcher.CheckAsync();
        AssertUpdateFailed(launcher, "Chemin de fichier invalide dans le manifeste");

        var manifest = launcher.ServeManifest("2.0.0-escape", new FileEntry { Path = "game.sh" });
        // The ZIP holds an entry whose name climbs out of the install folder.
        launcher.ServeArchive(manifest, ("../" + outside, "hors du dossier"));
        await launcher.CheckAsync();
        AssertUpdateFailed(launcher, "Chemin ZIP malveillant détecté");

        // Neither escaping path left a file outside the install folder.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), outside)));
    }

    /// <summary>
    /// Shared checks for a failed update: error state, status text, message, Play disabled and no
    /// local_version.json written.
    /// </summary>
    private static void AssertUpdateFailed(TestLauncher launcher, string error)
    {
        var vm = launcher.ViewModel;
        Assert.True(vm.IsError);
        Assert.Equal("Erreur de mise à jour", vm.StatusText);
        Assert.Contains(error, vm.ErrorMessage);
        Assert.False(vm.IsPlayEnabled);
        Assert.False(File.Exists(Path.Combine(launcher.InstallPath, "local_version.json")));
    }
}
