/*
 * Implements IGuideNavigator by forwarding each Open...Setting call to the matching pcController
 * method on the shared App.appController. OpenWindowsTipsOnEvsatorSite is the only asynchronous
 * member. It hands a callback to settingController.deserializeGuide, then opens the guide URL
 * inside that callback and reports the outcome through a TaskCompletionSource<bool>.
 */
using System.Diagnostics;
using System.Threading.Tasks;

namespace ScreenInStyle.Models
{
    public class GuideNavigator : IGuideNavigator
    {
        // 解像度を設定する
        public void OpenResoltionSetting()
        {
            App.appController.pcController.showAdjustScreenResolutionSetting();
        }
        // 電源設定を設定する
        public void OpenPowerOptionsSetting()
        {
            App.appController.pcController.showPowerOptionsSetting();
        }
        // ロックスクリーンに移行するまでの時間を設定する
        public void OpenScreenSaverSetting()
        {
            App.appController.pcController.showScreensaverSetting();
        }
        // ネットワーク接続を設定する
        public void OpenNetworkConnectionSetting()
        {
            App.appController.pcController.showNetworkConnectionSetting();
        }
        // 拡大率設定を設定する
        public void OpenTextSizeSetting()
        {
            App.appController.pcController.showChangeTextSizeSetting();
        }
        // スリープするときのパスワード設定
        public void OpenSleepPasswordSetting()
        {
            App.appController.pcController.showSleepPasswordSetting();
        }
        // 音を設定する
        public void OpenSoundDeviceSetting()
        {
            App.appController.pcController.showSoundDeviceSetting();
        }
        // ガイドのページを開く
        public Task<bool> OpenWindowsTipsOnEvsatorSite()
        {
            // The returned task stays pending until deserializeGuide invokes the action, because
            // only the action sets its result.
            var tcs = new TaskCompletionSource<bool>();
            var action = new System.Action(() =>
            {
                // guideUrl is read inside the callback, after deserializeGuide has run, rather
                // than when this method starts.
                var url = App.appController.settingController.guideUrl;
                // An empty guideUrl opens nothing and completes the task with false.
                if (url != string.Empty)
                {
                    // UseShellExecute makes the shell open the URL with the default handler;
                    // without it, Process.Start on .NET Core would try to run the URL as a
                    // program.
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    tcs.SetResult(true);
                }
                else
                {
                    tcs.SetResult(false);
                }
            });

            App.appController.settingController.deserializeGuide(action);

            return tcs.Task;
        }
    }
}
