/*
 * Stands in for shell navigation: only the state //MainPage does anything, switching the window
 * controller to the Home page. Other states and all parameters are ignored, and a completed task
 * is returned.
 */
using ScreenInStyle.Controllers;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ScreenInStyle.ViewModels.Shim
{
    public interface INavigationService
    {
        Task GoToAsync(ShellNavigationState state);
        Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters);
    }

    public class NavigationServiceShim : INavigationService
    {
        public Task GoToAsync(ShellNavigationState state) => GoToAsync(state, new Dictionary<string, object>());

        public Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters)
        {
            if (state.State == "//MainPage")
            {
                App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
            }
            return Task.CompletedTask;
        }
    }

    public class ShellNavigationState
    {
        public string State { get; }

        public ShellNavigationState(string state) => State = state;

        /// <summary>
        /// Lets callers pass a route string such as "//MainPage" where a ShellNavigationState is
        /// expected.
        /// </summary>
        public static implicit operator ShellNavigationState(string state) => new ShellNavigationState(state);
    }
}
