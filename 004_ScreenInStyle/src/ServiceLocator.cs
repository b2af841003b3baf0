/*
 * Gives static access to the running MAUI application's service provider. GetService returns null
 * for unregistered services.
 */
namespace ScreenInStyle
{
    public static class ServiceLocator
    {
        public static IServiceProvider Current => IPlatformApplication.Current!.Services;

        public static TService? GetService<TService>()
        {
            return Current.GetService<TService>();
        }
    }
}
