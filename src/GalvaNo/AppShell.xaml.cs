/*
 * Shell whose constructor loads its XAML-declared layout through InitializeComponent.
 */
using Microsoft.Maui.Controls;

namespace GalvaNo;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
