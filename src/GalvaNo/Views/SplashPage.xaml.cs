/*
 * Splash screen that fades in its title, subtitle and line one after another, then shows loading
 * status while it runs the view model's initialization command.
 */
using GalvaNo.ViewModels;

namespace GalvaNo.Views;

public partial class SplashPage : ContentPage
{
    public SplashPage(SplashViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await TitleLabel.FadeToAsync(1, 600, Easing.CubicOut);
        await SubtitleLabel.FadeToAsync(1, 400, Easing.CubicOut);
        await NeonLine.FadeToAsync(1, 300, Easing.CubicOut);
        // These two fades are not awaited, so they run while the initialization below starts.
        LoadingIndicator.FadeToAsync(1, 300);
        StatusLabel.FadeToAsync(1, 300);
        if (BindingContext is SplashViewModel vm)
        {
            await vm.InitializeCommand.ExecuteAsync(null);
        }
    }
}
