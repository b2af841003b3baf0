using ScreenInStyle.Device;
using ScreenInStyle.UI;

namespace ScreenInStyle.Tests.MacStart;

public class AppShellViewModelTests
{
    sealed class Devices : IDeviceMonitor
    {
        public event EventHandler<DeviceChangedEventArgs>? DeviceChanged;

        public event EventHandler<ScreenChangedEventArgs>? ScreenChanged;

        public void ChangeDevice() => DeviceChanged?.Invoke(this, new DeviceChangedEventArgs(default));

        public void ChangeScreen() => ScreenChanged?.Invoke(this, new ScreenChangedEventArgs());
    }

    sealed class Navigation : INavigationService
    {
        public List<string> Routes { get; } = [];

        public Task GoToAsync(ShellNavigationState state)
        {
            Routes.Add(state.Location.OriginalString);
            return Task.CompletedTask;
        }

        public Task GoToAsync(ShellNavigationState state, Dictionary<string, object> parameters) => GoToAsync(state);
    }

    [Fact]
    public void AnyDeviceOrScreenChangeGoesBackToMainPageUntilTheShellDisappears()
    {
        var devices = new Devices();
        var navigation = new Navigation();
        var vm = new AppShellViewModel(devices, navigation);

        devices.ChangeDevice();
        devices.ChangeScreen();
        Assert.Equal(["//MainPage", "//MainPage"], navigation.Routes);

        vm.DisappearingCommand.Execute(null);
        devices.ChangeDevice();
        devices.ChangeScreen();
        Assert.Equal(2, navigation.Routes.Count);
    }
}
