using System.Diagnostics.CodeAnalysis;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Contents.MultiMonitorSyncVM;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// マルチモニタ同期コンテンツページです。
/// </summary>
public partial class MultiMonitorSyncPage : SisContentPage
{
    public MultiMonitorSyncPage(MultiMonitorSyncPageViewModel view_model, INavigationService navigation)
        : base(navigation)
    {
        InitializeComponent();
        BindingContext = view_model;
    }
}
