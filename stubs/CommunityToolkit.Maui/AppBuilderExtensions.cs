// Stands in for CommunityToolkit.Maui's AppBuilderExtensions: the builder step that readies the toolkit (its behaviors and converters need no services).
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
