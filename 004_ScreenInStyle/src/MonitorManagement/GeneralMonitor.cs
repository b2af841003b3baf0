using System.Collections.ObjectModel;


namespace ScreenInStyle.MonitorManagement
{
    /// <summary> EVSATOR 以外を含めた一般的なモニタを表現するクラス。 </summary>
    internal class GeneralMonitor : MonitorIdentifier, IGeneralMonitor
    {
        /// <summary> このインスタンスが EVSATOR モニタかどうか。 </summary>
        public bool IsEvsatorMonitor { get; protected set; }
        /// <summary> このアプリのサポート対象の EVSATOR モニタかどうか。 </summary>
        public bool IsSupported { get; protected set; }
        /// <summary> このモニタに紐づくディスプレイリスト。 </summary>
        public ReadOnlyCollection<Screen> AssociatedScreens
        {
            // AsReadOnly wraps the list object current at the time of reading. After
            // RefreshAssociatedScreens, a view obtained earlier still shows the old list.
            get { return AssociatedScreens_.AsReadOnly(); }
        }
        private List<Screen> AssociatedScreens_ { get; set; } = new();

        /// <summary> コンストラクタ。 </summary>
        public GeneralMonitor(string serial, string product, bool supported_monitor)
            : base(serial, product)
        {
            IsEvsatorMonitor = false;
            IsSupported = supported_monitor;
        }

        /// <summary> 紐づくスクリーン情報付きコンストラクタ。 </summary>
        public GeneralMonitor(string serial, string product, bool supported_monitor, IEnumerable<Screen> associated_screens)
            : base(serial, product)
        {
            AssociatedScreens_ = new List<Screen>(associated_screens);
            // Only this constructor detects EVSATOR monitors, by EDID manufacturer "ENC" on any
            // linked screen. The other constructor leaves the flag false and starts with no
            // screens.
            IsEvsatorMonitor = AssociatedScreens_.Any(x => x.EdidInfo.Manufacturer == "ENC");
            IsSupported = supported_monitor;
        }

        /// <summary> 紐づくスクリーン情報を更新する。 </summary>
        public void RefreshAssociatedScreens(IEnumerable<Screen> associated_screens)
        {
            // IsEvsatorMonitor is not recomputed here.
            AssociatedScreens_ = new List<Screen>(associated_screens);
        }
    }
}
