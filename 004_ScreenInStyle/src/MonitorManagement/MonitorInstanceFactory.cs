using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle.MonitorManagement
{
    /// <summary> モニタインスタンスの生成に特化したファクトリクラス </summary>
    internal class MonitorInstanceFactory : IMonitorInstanceFactory
    {
        /// <summary>
        /// モニタ管理テーブルに納める EVSATOR サポート外のモニタを引数から作成する。
        /// </summary>
        public IGeneralMonitor CreateGeneralMonitor(string serial, string product, bool supported_monitor, IEnumerable<Screen> associated_screens)
        {
            // GeneralMonitor sets IsEvsatorMonitor from the EDID data of these screens.
            return new GeneralMonitor(serial, product, supported_monitor, associated_screens);
        }

        /// <summary>
        /// モニタ管理テーブルに納める EVSATOR モニタを引数から作成する。
        /// </summary>
        public IEvsatorMonitor CreateEvsatorMonitor(string serial, string product, MonitorCapability monitor_capability, IEnumerable<Screen> associated_screens)
        {
            // Each monitor gets its own EmcService, but the service forwards to the static
            // library, so all monitors share one library state.
            return new EvsatorMonitor(serial, product, monitor_capability, associated_screens, new EmcService());
        }
    }
}
