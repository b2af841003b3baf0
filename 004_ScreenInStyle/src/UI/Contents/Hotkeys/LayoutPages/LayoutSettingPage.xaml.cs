/*
 * Builds the page from its XAML markup, passes the navigation service to the base page, and makes
 * the injected view model the source of the page's data bindings.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.Input;

using ScreenInStyle.Common.Localization;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Components;
using ScreenInStyle.UI.Components.Dialog;

using System.Diagnostics.CodeAnalysis;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

/// <summary>
/// PbyP/PinP設定画面。
/// </summary>
public partial class LayoutSettingPage : SisContentPage
{
    //==============================================
    //==============================================
    // コンストラクタ
    //==============================================
    //==============================================

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    /// <param name="navigation">ナビゲーション管理</param>
    /// <param name="view_model">View Model</param>
    public LayoutSettingPage(INavigationService navigation, LayoutSettingPageViewModel view_model)
        : base(navigation)
    {
        // Creates the controls declared in XAML, so they exist before a binding context is
        // assigned.
        this.InitializeComponent();
        // Bindings declared in the XAML resolve against this view model from here on.
        this.BindingContext = view_model;
    }
}
