// Stand-in for the CommunityToolkit.Maui package, which is not served here. It holds the one
// member that the launcher calls; the launcher uses none of the toolkit's views or behaviours, so
// there is nothing for it to register.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
