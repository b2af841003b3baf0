/*
 * Sends the shell back to its main page whenever the device monitor reports a device change or a
 * screen change. Both subscriptions are added to DisposableObjects, which the disappearing command
 * clears.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using ScreenInStyle.Common;
using ScreenInStyle.Device;

namespace ScreenInStyle.UI;

public partial class AppShellViewModel : ScreenInStyleCommon.UI.DisposableObservableObject
{
    public AppShellViewModel(Device.IDeviceMonitor device_monitor,
        INavigationService navigation)
    {
        navigation_ = navigation;

        device_monitor.DeviceChangedAsObservable().Subscribe(_ =>
        {
            GoToMainPage();
        }).AddTo(DisposableObjects);
        device_monitor.ScreenChangedAsObservable().Subscribe(_ =>
        {
            GoToMainPage();
        }).AddTo(DisposableObjects);
    }

    [RelayCommand]
    private void OnDisappearing()
    {
        DisposableObjects.Clear();
    }
    
    private async void GoToMainPage()
    {
        // The leading "//" makes this an absolute Shell route, so it replaces the navigation stack
        // instead of pushing onto it.
        await navigation_.GoToAsync("//MainPage");
    }
    
    private INavigationService navigation_;
}
