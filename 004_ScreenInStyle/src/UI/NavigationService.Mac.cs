/*
 * Performs Shell navigation on the main thread, so callers on any thread can navigate. The
 * returned task completes when the Shell navigation finishes.
 */
namespace ScreenInStyle.UI;

class NavigationService : INavigationService
{
    public async Task GoToAsync(ShellNavigationState state)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Shell.Current.GoToAsync(state);
        });
    }

    public async Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Shell.Current.GoToAsync(state, parameters);
        });
    }
}
