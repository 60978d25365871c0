// Stand-in for the MAUI platform on this machine, where MAUI has no platform: it plays the part
// that WinUI plays on Windows, and no more. It starts the app as MauiProgram builds it, runs what
// the pages run when they appear (their fade animations need a platform) and prints what they
// show. Typed letters stand for the page's buttons: j Jouer, r Réessayer, q or end of input quits.
using GalvaNo;
using GalvaNo.Host;
using GalvaNo.Services;
using GalvaNo.ViewModels;
using GalvaNo.Views;

HeadlessPlatform.Install();
var services = MauiProgram.CreateMauiApp().Services;
var app = services.GetRequiredService<IApplication>();
var closer = new ApplicationCloser();
((Application)app).Handler = closer;
app.CreateWindow(null);

var splash = services.GetRequiredService<SplashPage>();
var splashModel = (SplashViewModel)splash.BindingContext;
splashModel.PropertyChanged += (_, _) => Console.WriteLine(splashModel.StatusText);
await splashModel.InitializeCommand.ExecuteAsync(null);
if (Shell.Current.CurrentState.Location.OriginalString != "//main")
    return 1;

var main = services.GetRequiredService<MainPage>();
var model = (MainViewModel)main.BindingContext;
model.PropertyChanged += (_, e) =>
{
    switch (e.PropertyName)
    {
        case nameof(MainViewModel.StatusText): Console.WriteLine($"[statut] {model.StatusText}"); break;
        case nameof(MainViewModel.ProgressText): Console.WriteLine($"[progression] {model.ProgressText}"); break;
        case nameof(MainViewModel.GameVersion): Console.WriteLine($"[version] {model.GameVersion}"); break;
        case nameof(MainViewModel.ErrorMessage): Console.WriteLine($"[erreur] {model.ErrorMessage}"); break;
        case nameof(MainViewModel.NewsItems):
            foreach (var news in model.NewsItems)
                Console.WriteLine($"[actualité] {news.Date:dd/MM/yyyy} {news.Title}");
            break;
    }
};
await model.CheckForUpdatesCommand.ExecuteAsync(null);

Console.WriteLine("j : jouer, r : réessayer, q : quitter");
while (Console.ReadLine()?.Trim() is { } key && key != "q")
{
    if (key == "r" && model.IsError)
        await model.RetryCommand.ExecuteAsync(null);
    else if (key == "j" && model.IsPlayEnabled)
    {
        // Downloads are written without the run bit, which a Windows .exe does not need.
        var config = services.GetRequiredService<ConfigService>().Config;
        var game = Path.Combine(PathHelper.GetGameInstallPath(config.GameInstallFolder), config.GameExecutable);
        if (File.Exists(game))
            File.SetUnixFileMode(game, File.GetUnixFileMode(game) | UnixFileMode.UserExecute);
        model.PlayGameCommand.Execute(null);
        if (closer.Closed)
            break;
    }
}
return 0;

/// <summary>
/// The application handler's one command here: Application.Quit() asks it to close the launcher.
/// </summary>
sealed class ApplicationCloser : IElementHandler
{
    public bool Closed { get; private set; }
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; }
    public IMauiContext? MauiContext { get; private set; }
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args) => Closed |= command == "Terminate";
    public void DisconnectHandler() { }
}
