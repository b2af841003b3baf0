/*
 * Gathers monitor data for the application: all OS screens, the serial and product of
 * USB-connected monitors found through an Emc search, and a MonitorCapability for a single
 * monitor. The capability is built from the monitor's brightness table, brightness curve type,
 * input port names and the largest screen count over all split display modes. FindAllUsbMonitors
 * yields (product, serial) pairs in that order, and CollectCapabilityData takes product before
 * serial, while the Emc calls take serial first. Calls go to the static Emc directly, so they
 * share the library's search state with any EmcService instance.
 */
using ScreenInStyle.AppSettings.Capability;
using ZenlaLio.MInfo2;
using static ZenlaLio.Emc;
using ZenlaLio;

using EMC = ZenlaLio.Emc;


namespace ScreenInStyle.MonitorManagement
{
    /// <summary> モニタに関する情報を取得する処理のクラス </summary>
    internal class MonitorDataCollector : IMonitorDataCollector
    {
        /// <summary> 全ディスプレイ情報を取得する </summary>
        public IEnumerable<Screen> AllScreens()
        {
            // Each platform screen is wrapped by Screen.From. The Select is lazy, so screens are
            // read when the result is enumerated, not when this method returns.
            return MiScreen.AllScreens().Select(x => Screen.From(x));
        }

        /// <summary> 接続されているすべてのモニタ情報を収集する </summary>
        public IEnumerable<(string product, string serial)> FindAllUsbMonitors()
        {
            // A failure to discard a previous search must not stop the new search, so any
            // EmcException from the release is swallowed.
            try
            {
                EMC.CtrlRelease();
            }
            catch (EmcException)
            {
            }
            // The search covers USB only, with a size of 1. The returned count sets how many
            // indices are queried below.
            var size = EMC.CtrlFind(EmCtrlCommunicationPass.USB, 1);
            // The query is deferred and unordered. GetSerialProduct runs only when the caller
            // enumerates the result, possibly on several threads, and the monitors may come back
            // in any order. A later CtrlRelease before enumeration would change the search result
            // it reads.
            return Enumerable.Range(0, (int)size).AsParallel()
                .Select(index => EMC.GetSerialProduct((uint)index))
                .Select(x => (product: x.Product, serial: x.Serial));
        }

        /// <summary> １台のモニタ情報を収集する </summary>
        public MonitorCapability? CollectCapabilityData(string product, string serial)
        {
            // Any result other than Available returns null, so monitors without a brightness table
            // get no capability at all.
            if (EMC.IsBrightnessTableSupported(serial, product) != FunctionSupport.Available)
            {
                return null;
            }

            // 輝度調整テーブル解析
            Dictionary<uint, double> brightness_map = EMC.GetBrightnessTable(serial, product);

            // 測定方法解析
            MeasureType measure_type = EMC.GetBrightnessCurveType(serial, product) switch
            {
                BrightnessCurveType.Linear => MeasureType.Linear,
                BrightnessCurveType.GammaCurve => MeasureType.GammaCurve,
                _ => MeasureType.Unknown,
            };

            // 入力ポート（映像端子）取得
            var all_ports = Enum.GetValues<InputPort>();
            // Keys are the numeric codes from ToUsbCommandInputPort. ToDictionary throws if two
            // returned ports map to the same code, and every port outside that switch maps to 0.
            var ports = EMC.GetPortNames(serial, product, all_ports).ToDictionary(x => x.Port.ToUsbCommandInputPort(), x => x.Name);

            // 画面モード取得
            uint screen_num = Enum.GetValues<SplitDisplayMode>().Select(mode => {
                try
                {
                    // A mode whose layout is 0, or whose query throws EmcException, counts as one
                    // screen. The Max over all modes then gives the screen count: if one mode has
                    // a non-zero layout and ScreenCount 2, screen_num becomes 2.
                    return EMC.GetSupportedSplitDisplayLayout(serial, product, mode) == 0
                        ? 1u
                        : mode.ScreenCount();
                }
                catch (EmcException)
                {
                    return 1u;
                }
            }).Max();
            // The screens are numbered for display starting at 1: a screen_num of 2 gives {0: "1",
            // 1: "2"}.
            var screens = Enumerable.Range(0, (int)screen_num).Select(index => (index, $"{index + 1}")).ToDictionary(x => (uint)x.index, x => x.Item2);

            // 調整データ用のデフォルト設定
            var normal_targets = new Dictionary<string, double>()
            {
                { "normal", 100 }
            };
            // The brightness table is the only measurement and is stored under the same "normal"
            // key as the target of 100.
            var normal_measured = new Dictionary<string, Dictionary<uint, double>>()
            {
                { "normal", brightness_map }
            };

            // The product is passed before the targets, measurements, ports and screens.
            return new MonitorCapability(product, normal_targets, measure_type, normal_measured, ports, screens);
        }
    }

    /// <summary> ユーティリティ拡張メソッドモジュール </summary>
    internal static class InputPortExtensions
    {
        /// <summary> CommandLibrary入力切替用の値に変換する </summary>
        public static uint ToUsbCommandInputPort(this InputPort port)
        {
            // Known ports map to codes in groups of 100, with the second port of a kind one
            // higher: DisplayPort2 gives 401. Any other port gives 0.
            return port switch
            {
                InputPort.DigitalSL1 => 100,
                InputPort.DigitalSL2 => 101,
                InputPort.DigitalDL1 => 200,
                InputPort.DigitalDL2 => 201,
                InputPort.VGA1 => 300,
                InputPort.VGA2 => 301,
                InputPort.DisplayPort1 => 400,
                InputPort.DisplayPort2 => 401,
                _ => 0
            };
        }
    }
}
