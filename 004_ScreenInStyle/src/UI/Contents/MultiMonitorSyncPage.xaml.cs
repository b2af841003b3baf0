using System.Diagnostics.CodeAnalysis;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.MultiMonitorSyncVM;
using ScreenInStyle.UI.Main.MainCore;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// マルチモニタ同期コンテンツページです。
/// </summary>
public partial class MultiMonitorSyncPage : SisContentPage
{
}
