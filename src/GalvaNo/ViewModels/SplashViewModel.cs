/*
 * Runs the splash screen. Its initialize command loads the launcher configuration, pauses, then
 * navigates to the main route; if any step fails, it stays on the splash and shows the error text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GalvaNo.Services;

namespace GalvaNo.ViewModels;

public partial class SplashViewModel : ObservableObject
{
    private readonly ConfigService _configService;

    [ObservableProperty]
    private string _statusText = "Initialisation...";

    public SplashViewModel(ConfigService configService)
    {
        _configService = configService;
    }

    [RelayCommand]
    private async Task InitializeAsync()
    {
        try
        {
            StatusText = "Chargement de la configuration...";
            await _configService.LoadAsync();

            StatusText = "Connexion au serveur...";
            // This is a fixed 1.5-second pause before navigating, and no server call is made in
            // this method.
            await Task.Delay(1500);

            await Shell.Current.GoToAsync("//main");
        }
        catch (Exception ex)
        {
            // Navigation is skipped on failure, so the splash remains with this message.
            StatusText = $"Erreur d'initialisation : {ex.Message}";
        }
    }
}
