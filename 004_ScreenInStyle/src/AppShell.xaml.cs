/*
 * After each navigation, clears the cached page of the shell content just left, unless its route
 * is MainPage, so that page is rebuilt on its next visit. It does this by setting the non-public
 * ContentCache property through reflection. previous_shell_content carries the content from one
 * navigation to the next.
 */
using ScreenInStyle.UI;

namespace ScreenInStyle
{
    public partial class AppShell : Shell
    {
        public AppShell(AppShellViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        protected override void OnNavigated(ShellNavigatedEventArgs args)
        {
            base.OnNavigated(args);

            // On the first navigation there is no previous content yet, so nothing is cleared.
            if (CurrentItem?.CurrentItem?.CurrentItem != null && previous_shell_content != null)
            {
                var property = typeof(ShellContent).GetProperty("ContentCache",
                                                System.Reflection.BindingFlags.Instance |
                                                System.Reflection.BindingFlags.Public |
                                                System.Reflection.BindingFlags.NonPublic |
                                                System.Reflection.BindingFlags.FlattenHierarchy);
                if (previous_shell_content.Route != "MainPage")
                {
                    // If reflection finds no ContentCache property, property is null and the cache
                    // is left alone.
                    property?.SetValue(previous_shell_content, null);
                }
            }

            previous_shell_content = CurrentItem?.CurrentItem?.CurrentItem;
        }

        private ShellContent? previous_shell_content = null;
    }
}
