using static ZenlaLio.Emc;


namespace ScreenInStyle.MonitorManagement
{
    /// <summary> 個々の 2 画面表示モードで兼用する構成管理構造を簡易的に取り出す読み取り専用レコード。 </summary>
    public record SplitDisplayLayoutDetail(SplitDisplaySettings Settings, IEnumerable<InputPort> Ports)
    {
    };
}
