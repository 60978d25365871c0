/*
 * Tests of the Play command. A configured script starts with the install folder as its working
 * directory. An executable that is missing, or whose path leaves the install folder, shows an
 * error instead.
 */
namespace GalvaNo.Tests;

public sealed class PlayTests
{
    [Fact]
    public async Task PlayStartsTheConfiguredExecutableFromTheInstallFolder()
    {
        using var launcher = new TestLauncher(listen: false);
        launcher.Config.GameExecutable = "bin/game.sh";
        // The script writes its working directory to started.txt, which the test reads back to
        // learn where it ran.
        launcher.Install("bin/game.sh", "#!/bin/sh\npwd > started.txt\n");
        File.SetUnixFileMode(Path.Combine(launcher.InstallPath, "bin/game.sh"),
            UnixFileMode.UserRead | UnixFileMode.UserExecute);

        launcher.ViewModel.PlayGameCommand.Execute(null);

        var trace = Path.Combine(launcher.InstallPath, "started.txt");
        // Starting the game is not awaited, so the test polls up to 100 times at 50 ms each, five
        // seconds in all, for the trace file.
        for (var i = 0; i < 100 && !File.Exists(trace); i++)
            await Task.Delay(50);
        Assert.False(launcher.ViewModel.IsError);
        Assert.Equal(launcher.InstallPath, launcher.Installed("started.txt").Trim());
    }

    [Fact]
    public void PlayShowsAnErrorForAMissingFileOrAPathLeavingTheInstallFolder()
    {
        using var launcher = new TestLauncher(listen: false);
        var vm = launcher.ViewModel;

        launcher.Config.GameExecutable = "game.sh";
        vm.PlayGameCommand.Execute(null);
        Assert.True(vm.IsError);
        Assert.StartsWith("Impossible de lancer le jeu : Exécutable introuvable", vm.ErrorMessage);

        // The second call reuses the view model, so the error message shown is the one from this
        // path.
        launcher.Config.GameExecutable = "../game.sh";
        vm.PlayGameCommand.Execute(null);
        Assert.StartsWith("Impossible de lancer le jeu : Chemin d'exécutable invalide", vm.ErrorMessage);
    }
}
