// Stands in for MAUI's Mac Catalyst-only hooks: MauiUIApplicationDelegate (builds the MauiApp, sets the application's handler, creates its first window; opened windows are printed on stderr), MauiUISceneDelegate, AddiOS/WillTerminate, MauiPicker.
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using UIKit;

namespace Microsoft.Maui
{
    public abstract class MauiUIApplicationDelegate : UIResponder, IUIApplicationDelegate, IPlatformApplication
    {
        private IMauiContext? application_context_;

        protected MauiUIApplicationDelegate()
        {
            Current = this;
            IPlatformApplication.Current = this;
        }

        public static MauiUIApplicationDelegate Current { get; private set; } = null!;

        public IServiceProvider Services { get; protected set; } = null!;

        public IApplication Application { get; protected set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public virtual bool WillFinishLaunching(UIApplication application, NSDictionary launchOptions)
        {
            var mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            application_context_ = new MauiContext(Services);
            return true;
        }

        /// <summary>
        /// Resolves the IApplication, gives it this host's handler and opens its first window.
        /// </summary>
        public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            Application = Services.GetRequiredService<IApplication>();

            var handler = new HostApplicationHandler();
            handler.SetMauiContext(application_context_!);
            Application.Handler = handler;

            handler.CreateWindow(null);
            return true;
        }

        public virtual void OnActivated(UIApplication application)
        {
            foreach (var window in Application.Windows.ToList())
            {
                if (window is not Microsoft.Maui.Controls.Window { IsActivated: true })
                    window.Activated();
            }
        }

        public virtual void WillTerminate(UIApplication application)
        {
            Services?.GetService<ILifecycleEventService>()?.InvokeEvents<iOSLifecycle.WillTerminate>(
                nameof(iOSLifecycle.WillTerminate), del => del(application));
        }
    }

    public class MauiUISceneDelegate : UIResponder
    {
    }

    /// <summary>
    /// The application's handler on this host: opens and closes its windows and ends the program.
    /// </summary>
    internal sealed class HostApplicationHandler : ElementHandler<IApplication, UIApplication>
    {
        private static readonly IPropertyMapper<IApplication, HostApplicationHandler> Mapper =
            new PropertyMapper<IApplication, HostApplicationHandler>(ElementMapper);

        private static readonly CommandMapper<IApplication, HostApplicationHandler> CommandMapper =
            new(ElementCommandMapper)
            {
                [nameof(IApplication.OpenWindow)] = (handler, _, args) => handler.CreateWindow((args as OpenWindowRequest)?.State),
                // A window closed already (the customizer closes its windows twice) is left alone, as the Mac does.
                [nameof(IApplication.CloseWindow)] = (_, application, args) =>
                {
                    if (args is IWindow window && application.Windows.Contains(window))
                        window.Destroying();
                },
                ["Terminate"] = (handler, _, _) => handler.PlatformView.Terminate(),
            };

        public HostApplicationHandler() : base(Mapper, CommandMapper)
        {
        }

        protected override UIApplication CreatePlatformElement() => UIApplication.SharedApplication!;

        /// <summary>
        /// Makes the window the application asks for (the requested one, or its first) as a new
        /// scene does on a Mac.
        /// </summary>
        internal void CreateWindow(IPersistedState? state)
        {
            var window = VirtualView.CreateWindow(new ActivationState(MauiContext!, state ?? new PersistedState()));
            Console.Error.WriteLine($"UIApplication: window opened: {window.GetType().Name} ({(window as Microsoft.Maui.Controls.Window)?.Page?.GetType().Name})");
            window.Created();
            if (state != null)
                window.Activated();
        }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public static class iOSLifecycle
    {
        public delegate void WillTerminate(UIApplication application);
    }

    public interface IiOSLifecycleBuilder : ILifecycleBuilder
    {
    }

    public static class iOSLifecycleExtensions
    {
        public static ILifecycleBuilder AddiOS(this ILifecycleBuilder builder, Action<IiOSLifecycleBuilder> configureDelegate)
        {
            configureDelegate(new LifecycleBuilder(builder));
            return builder;
        }

        private sealed class LifecycleBuilder(ILifecycleBuilder builder) : IiOSLifecycleBuilder
        {
            public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
                => builder.AddEvent(eventName, action);
        }
    }

    public static class iOSLifecycleBuilderExtensions
    {
        public static IiOSLifecycleBuilder WillTerminate(this IiOSLifecycleBuilder lifecycle, iOSLifecycle.WillTerminate del)
        {
            lifecycle.AddEvent(nameof(iOSLifecycle.WillTerminate), del);
            return lifecycle;
        }
    }
}

namespace Microsoft.Maui.Platform
{
    public class MauiPicker : UITextField
    {
        public MauiPicker(UIPickerView? uIPickerView)
        {
            UIPickerView = uIPickerView;
        }

        public UIPickerView? UIPickerView { get; set; }
    }
}
