/*
 * Pushes and pops pages on a given MAUI navigation stack, resolving the page to push from the
 * service locator by its type.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ScreenInStyle.UI;

public class TypeBasedNavigation : ITypeBasedNavigation
{
    public TypeBasedNavigation(INavigation navigation_host)
    {
        navigation_host_ = navigation_host;
    }
    
    public Task PopAsync(bool animated)
    {
        return navigation_host_.PopAsync(animated);
    }

    public Task PushAsync(Type page_type, bool animated)
    {
        // Throws if the service resolves to something that is not a Page. A missing registration
        // makes GetRequiredService throw first.
        if (ServiceLocator.Current.GetRequiredService(page_type) is not Page page)
            throw new InvalidOperationException($"Failed to create a page instance for {page_type}");
        
        return navigation_host_.PushAsync(page, animated);
    }

    private readonly INavigation navigation_host_;
}
