/*
 * Builds the MAUI app. It registers App, the community toolkit and four bundled fonts under short
 * aliases, then puts services, view models and pages into the dependency-injection container and
 * builds it.
 */
using System;
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace GalvaNo;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias that styles and XAML use as FontFamily. The
                // first argument must match a bundled font file name.
                fonts.AddFont("Orbitron-Bold.ttf", "OrbitronBold");
                fonts.AddFont("Orbitron-Regular.ttf", "Orbitron");
                fonts.AddFont("Inter_24pt-Regular.ttf", "Inter");
                fonts.AddFont("Inter_24pt-SemiBold.ttf", "InterSemiBold");
            });

        // Services
        builder.Services.AddSingleton<Services.ConfigService>();
        builder.Services.AddSingleton<Services.NewsService>();
        builder.Services.AddSingleton<Services.GameLauncherService>();
        builder.Services.AddSingleton<Services.DownloadService>();
        // One HttpClient instance is shared by every consumer resolved from the container, and
        // each request through it is capped at 60 seconds.
        builder.Services.AddSingleton(sp => new System.Net.Http.HttpClient
        {
            Timeout = TimeSpan.FromSeconds(60)
        });
        builder.Services.AddSingleton<Services.UpdateService>();

        // ViewModels
        builder.Services.AddTransient<ViewModels.SplashViewModel>();
        builder.Services.AddTransient<ViewModels.MainViewModel>();

        // Pages
        builder.Services.AddTransient<Views.SplashPage>();
        builder.Services.AddTransient<Views.MainPage>();

        // Registrations must be made before Build, since the container is fixed afterwards.
        return builder.Build();
    }
}
