/*
 * Keeps a software-update wizard window in window_, and IsWizardActive reports whether that field
 * is non-null. Start, Dismiss and ActivateWizard post their window work to the WPF dispatcher, so
 * they can be called from any thread and return before that work runs.
 */
using ScreenInStyle.Models.Server;
using ScreenInStyle.Properties;
using ScreenInStyle.Views;
using ScreenInStyleCommon;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using log4net;
using log4net.Repository.Hierarchy;
using ScreenInStyle.Libs;
using ScreenInStyle.Views.Common;
using ScreenInStyleCommon.UI.Common;

namespace ScreenInStyle.Models.SoftwareUpdate;

public class SoftwareUpdateWizardManager : ISoftwareUpdateWizardManager
{
    public bool IsWizardActive => window_ is not null;

    public void Start()
    {
        if (IsWizardActive) { return; }
        
        dispatcher_.DispatchAsync(() =>
        {
            window_ = new();
            // When the user closes the window, the Closed handler calls Dismiss, which clears
            // window_ so that a later Start opens a new window.
            window_.Closed += (_1, _2) => { Dismiss(); };
            window_.Show();
            window_.PlaceCenter();

            if (App.appController.windowController.isMainWindowVisible()){ 
                App.appController.windowController.closeMainWindow();
            }
        });
    }

    private ScreenInStyle.Views.SoftwareUpdateWizardDialog window_;

    /// <summary>
    /// Captured from Application.Current when the manager is built, so a WPF Application must
    /// already exist at that point.
    /// </summary>
    private ScreenInStyleCommon.UI.Common.IDispatcherAdapter dispatcher_ = new WpfDispatcherAdapter(System.Windows.Application.Current.Dispatcher);

    public void Dismiss()
    {
        if (!IsWizardActive) { return; }
        
        dispatcher_.DispatchAsync(() =>
        {
            window_?.Close();
            window_ = null;
        });
    }
    
    public void ActivateWizard()
    {
        dispatcher_.DispatchAsync(() =>
        {
            window_?.Activate();
        });
    }
}
