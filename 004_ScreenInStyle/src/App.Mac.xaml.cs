using Microsoft.Extensions.DependencyInjection;
using NLog;
using ScreenInStyle.Common;
using ScreenInStyle.UI;

namespace ScreenInStyle;

/// <summary>
/// The Mac program's application. It keeps one instance, opens the main window through
/// IWindowService, starts ScreenInStyleMain and stops it when the program terminates.
/// </summary>
public partial class App : Application
{
    private static readonly ILogger logger_ = LogManager.GetCurrentClassLogger();

    private readonly IServiceProvider services_;
    private readonly SingleInstanceManager single_instance_manager_ = new SingleInstanceManager("ScreenInStyle.lock");
    private ScreenInStyleMain? main_;

    public App(IServiceProvider services)
    {
        services_ = services;
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        return services_.GetRequiredService<IWindowService>().CreateMainWindow();
    }

    /// <summary>
    /// Runs whenever a window is created; the program itself starts with the first one.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        if (main_ is not null)
            return;

        // 二重起動の場合は終了する。
        if (!AcquireSingleInstance())
        {
            logger_.Info("Screen InStyle is already running.");
            Quit();
            return;
        }

        main_ = services_.GetRequiredService<ScreenInStyleMain>();
        main_.Start();
    }

    /// <summary>
    /// Called by MauiProgram when the program terminates.
    /// </summary>
    public new void OnStop()
    {
        main_?.Stop();
        single_instance_manager_.Terminate();
    }

    /// <summary>
    /// A failure of the lock itself is logged and the program runs on.
    /// </summary>
    private bool AcquireSingleInstance()
    {
        try
        {
            return single_instance_manager_.Initialize();
        }
        catch (Exception e)
        {
            logger_.Error(e, "Failed to check for another instance.");
            return true;
        }
    }
}
