namespace GalvaNo;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    /// <summary>
    /// One window holding the Shell, whose first route is the splash screen.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState)
        => new(new AppShell());
}
