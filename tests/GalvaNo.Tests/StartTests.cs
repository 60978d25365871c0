/*
 * Starts the app as MauiProgram builds it, then checks that the splash screen loads the shipped
 * configuration and navigates to the main page.
 */
using GalvaNo.Host;
using GalvaNo.Services;
using GalvaNo.ViewModels;
using GalvaNo.Views;
using Microsoft.Extensions.DependencyInjection;

namespace GalvaNo.Tests;

public sealed class StartTests
{
    [Fact]
    public async Task SplashLoadsTheShippedConfigAndOpensMainPage()
    {
        // Install may run again in each test, because the headless dispatcher and package file
        // system are shared by all tests.
        HeadlessPlatform.Install();
        var services = MauiProgram.CreateMauiApp().Services;
        var window = services.GetRequiredService<IApplication>().CreateWindow(null);
        Assert.IsType<AppShell>(((Window)window).Page);

        var splash = services.GetRequiredService<SplashPage>();
        await ((SplashViewModel)splash.BindingContext).InitializeCommand.ExecuteAsync(null);

        Assert.Equal("http://localhost:8080/manifest.json",
            services.GetRequiredService<ConfigService>().Config.ManifestUrl);
        Assert.Equal("//main", Shell.Current.CurrentState.Location.OriginalString);

        var main = services.GetRequiredService<MainPage>();
        Assert.IsType<MainViewModel>(main.BindingContext);
        // Checks that the page's background came from the application's SpaceBlack resource.
        Assert.Equal(Application.Current!.Resources["SpaceBlack"], main.BackgroundColor);
    }
}
