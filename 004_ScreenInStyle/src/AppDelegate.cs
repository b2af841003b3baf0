/*
 * Sets up the Mac Catalyst application delegate, which builds the MAUI app and, at launch,
 * reshapes native behaviour before handing off to the base class. It replaces the Objective-C
 * method applicationShouldHandleReopen:hasVisibleWindows: on UINSApplicationDelegate with a
 * managed function pointer, so a reopen request shows the main window. It also installs the
 * notification-center delegate. BuildMenu trims the menu bar and gives the Help menu a single
 * item.
 */
namespace ScreenInStyle;

using System.Runtime.InteropServices;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using NLog;
using ScreenInStyle.Mac.Framework;
using ScreenInStyle.Notification;
using UIKit;
using UserNotifications;

[Register("AppDelegate")]
public class AppDelegate : MauiUIApplicationDelegate
{
    private static ILogger logger_ = LogManager.GetCurrentClassLogger();

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

    public AppDelegate()
    {
        // Created once and kept in a field so the garbage collector does not reclaim the delegate
        // while native code still calls the function pointer made from it in
        // SwizzleBuiltInDelegate.
        delegate_ApplicationShouldHandleReopen = new ApplicationShouldHandleReopenDelegate(ApplicationShouldHandleReopen);
    }

    public override bool FinishedLaunching(UIApplication application, Foundation.NSDictionary launchOptions)
    {
        try
        {
            // If the replacement fails, the error is only logged and launch continues with the
            // native reopen handling unchanged.
            SwizzleBuiltInDelegate();
        }
        catch (Exception ex)
        {
            logger_.Error(ex, "An error happened in setup delegate.");
        }

        UNUserNotificationCenter.Current.Delegate = new UserNotificationCenterDelegate();

        return base.FinishedLaunching(application, launchOptions);
    }

    // メニューバーの構成を変更する。
    // https://learn.microsoft.com/en-us/dotnet/api/uikit.uiaction.create?view=xamarin-ios-sdk-10&utm_source=chatgpt.com
    // https://learn.microsoft.com/en-us/dotnet/api/uikit.uimenuidentifier?view=xamarin-ios-sdk-10&utm_source=chatgpt.com
    public override void BuildMenu(IUIMenuBuilder builder)
    {
        base.BuildMenu(builder);

        // 使わないメニューを削除する。
        builder.RemoveMenu(UIMenuIdentifier.File.GetConstant());
        builder.RemoveMenu(UIMenuIdentifier.Edit.GetConstant());
        builder.RemoveMenu(UIMenuIdentifier.Format.GetConstant());
        builder.RemoveMenu(UIMenuIdentifier.View.GetConstant());
        builder.RemoveMenu(UIMenuIdentifier.Window.GetConstant());
        builder.RemoveMenu(UIMenuIdentifier.Services.GetConstant());

        // ヘルプメニュー項目
        var helpAction = UIAction.Create(ScreenInStyleCommon.Resources.Strings.AppStrings.help, null, "screeninstyle.help", (action) =>
        {
            OpenHelp();
        });

        // GetMenu can return null when no Help menu exists, and ?. then skips the replacement, so
        // the menu bar keeps only the removals above.
        var helpMenu = builder.GetMenu(UIMenuIdentifier.Help.GetConstant());

        // ヘルプメニューの項目を置き換える。
        var newMenu = helpMenu?.GetMenuByReplacingChildren([helpAction]);
        if (newMenu != null)
        {
            builder.ReplaceMenu(UIMenuIdentifier.Help.GetConstant(), newMenu);
        }
    }

    private void OpenHelp()
    {
        ScreenInStyle.Help.HelpFileHelper.OpenHelp();
    }

    // メインウィンドウを表示させる。
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool ApplicationShouldHandleReopenDelegate(nint self, nint cmd, nint app, bool flag);

    private bool ApplicationShouldHandleReopen(nint self, nint cmd, nint app, bool flag)
    {
        // The service may be unregistered, in which case GetService returns null and no window
        // opens.
        var window_service = ServiceLocator.GetService<ScreenInStyle.UI.IWindowService>();

        if (window_service != null)
            window_service.OpenMainWindow();

        // Returning false tells AppKit not to run its own reopen handling, because the main window
        // has already been opened here.
        return false;
    }

    private void SwizzleBuiltInDelegate()
    {
        var klass = new ObjCRuntime.Class("UINSApplicationDelegate");
        var name = new ObjCRuntime.Selector("applicationShouldHandleReopen:hasVisibleWindows:");
        var isel = Marshal.GetFunctionPointerForDelegate(delegate_ApplicationShouldHandleReopen);
        // The change applies to the class, so every instance of UINSApplicationDelegate calls
        // ApplicationShouldHandleReopen from now on.
        ObjCHelper.ReplaceMethod(klass, name, isel, "B@:");
    }

    private ApplicationShouldHandleReopenDelegate delegate_ApplicationShouldHandleReopen;
}
