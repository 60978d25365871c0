/*
 * Runs the main launcher screen. A cancellable update check fetches the manifest, shows its
 * version and news, and applies the update while reporting progress. Only when that succeeds does
 * it enable the play button. Status, progress and error text are bound observable properties set
 * from the command, and IsUpdating is reset however the check ends. Playing launches the game and
 * quits the app, and Retry reruns the same check.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalvaNo.Models;
using GalvaNo.Services;

namespace GalvaNo.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly UpdateService _updateService;
    private readonly NewsService _newsService;
    private readonly GameLauncherService _gameLauncher;

    [ObservableProperty] private string _gameVersion = "...";
    [ObservableProperty] private string _statusText = "Vérification des mises à jour...";
    [ObservableProperty] private double _progressFraction;
    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty] private bool _isPlayEnabled;
    [ObservableProperty] private bool _isError;
    [ObservableProperty] private string _errorMessage = "";
    [ObservableProperty] private string _currentFileName = "";
    [ObservableProperty] private ObservableCollection<NewsItem> _newsItems = [];

    public MainViewModel(UpdateService updateService, NewsService newsService, GameLauncherService gameLauncher)
    {
        _updateService = updateService;
        _newsService = newsService;
        _gameLauncher = gameLauncher;
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync(CancellationToken ct)
    {
        // Resetting these flags at the start lets a rerun through Retry begin from a clean state
        // and keeps Play disabled while the update runs.
        IsUpdating = true;
        IsPlayEnabled = false;
        IsError = false;
        ProgressFraction = 0;

        // Progress captures the synchronization context it is created on, so reports raised during
        // the update set the bound properties through that context.
        var progress = new Progress<UpdateProgress>(p =>
        {
            ProgressFraction = p.Fraction;
            CurrentFileName = p.CurrentFile;
            // File counts appear only when there is more than one file and a byte total is known.
            // A single file with a known total shows bytes only, and with no total the file name
            // alone is shown.
            if (p.TotalBytes > 0 && p.TotalFiles > 1)
                ProgressText = $"{p.CompletedFiles}/{p.TotalFiles} fichiers — {FormatBytes(p.DownloadedBytes)} / {FormatBytes(p.TotalBytes)} ({p.Fraction:P0})";
            else if (p.TotalBytes > 0)
                ProgressText = $"{FormatBytes(p.DownloadedBytes)} / {FormatBytes(p.TotalBytes)} ({p.Fraction:P0})";
            else
                ProgressText = p.CurrentFile;
        });

        try
        {
            StatusText = "Connexion au serveur…";
            var manifest = await _updateService.FetchManifestAsync(ct);

            GameVersion = manifest.Version;
            // News comes from the manifest before the update is applied, so it stays visible even
            // if applying fails.
            NewsItems = new ObservableCollection<NewsItem>(_newsService.GetNews(manifest));

            StatusText = "Vérification des mises à jour…";
            var result = await _updateService.ApplyUpdateAsync(manifest, progress, ct);

            StatusText = result == UpdateResult.UpToDate
                ? "Jeu à jour — prêt à jouer !"
                : "Mise à jour terminée — prêt à jouer !";
            // Reached only on success; each catch leaves Play disabled from the reset above, and
            // cancellation is not marked as an error.
            IsPlayEnabled = true;
        }
        catch (OperationCanceledException) { StatusText = "Mise à jour annulée"; }
        catch (HttpRequestException ex) { IsError = true; ErrorMessage = "Impossible de contacter le serveur : " + ex.Message; StatusText = "Erreur de connexion"; }
        catch (Exception ex) { IsError = true; ErrorMessage = "Erreur : " + ex.Message; StatusText = "Erreur de mise à jour"; }
        finally { IsUpdating = false; }
    }

    [RelayCommand]
    private void PlayGame()
    {
        try
        {
            _gameLauncher.LaunchGame();
            // The app quits only after LaunchGame returns; if it throws, the app stays open and
            // shows the error.
            Application.Current?.Quit();
        }
        catch (Exception ex)
        {
            IsError = true;
            ErrorMessage = "Impossible de lancer le jeu : " + ex.Message;
        }
    }

    /// <summary>
    /// Delegates to the same check, so the state reset and error handling are shared.
    /// </summary>
    [RelayCommand]
    private async Task RetryAsync(CancellationToken ct) => await CheckForUpdatesAsync(ct);

    /// <summary>
    /// Uses binary multiples. For example, 1,572,864 bytes / 1,048,576 = 1.5 gives "1.5 Mo" with
    /// the current culture's decimal separator, and anything under 1,024 prints as whole bytes.
    /// </summary>
    private static string FormatBytes(long bytes) => bytes switch
    {
        >= 1_073_741_824 => $"{bytes / 1_073_741_824.0:F1} Go",
        >= 1_048_576 => $"{bytes / 1_048_576.0:F1} Mo",
        >= 1_024 => $"{bytes / 1_024.0:F1} Ko",
        _ => $"{bytes} o"
    };
}
