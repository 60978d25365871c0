/*
 * Page bound to the MainViewModel it is given. Each time the page appears, it runs the update
 * check and waits for it to finish.
 */
using GalvaNo.ViewModels;

namespace GalvaNo.Views;

public partial class MainPage : ContentPage
{
    public MainPage(MainViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        if (BindingContext is MainViewModel vm)
            await vm.CheckForUpdatesCommand.ExecuteAsync(null);
    }
}
