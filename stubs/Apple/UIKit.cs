// Stands in for UIKit of the Apple bindings: UIApplication.Main as the host (creates the app delegate, drives launch, runs the main loop until termination; prints the main menu and clicks the item whose title is typed on stdin), menus, windows, text fields, pickers, colours, images.
using System.Runtime.InteropServices;
using CoreFoundation;
using Foundation;
using Microsoft.Maui.Dispatching;

namespace UIKit;

public class UIResponder : NSObject
{
    public virtual void BuildMenu(IUIMenuBuilder builder) { }
}

/// <summary>
/// The launch and termination messages that UIApplication sends its delegate.
/// </summary>
public interface IUIApplicationDelegate
{
    bool WillFinishLaunching(UIApplication application, NSDictionary launchOptions) => true;

    bool FinishedLaunching(UIApplication application, NSDictionary launchOptions) => true;

    void OnActivated(UIApplication application) { }

    void WillTerminate(UIApplication application) { }
}

public class UIApplication : UIResponder
{
    private int terminating_;

    internal static UIApplication? SharedApplication { get; private set; }

    internal IUIApplicationDelegate? Delegate { get; set; }

    /// <summary>
    /// The main menu that the delegate's BuildMenu made.
    /// </summary>
    internal UIMenu? MainMenu { get; private set; }

    /// <summary>
    /// Creates the application and its delegate on this thread, sends the delegate the launch
    /// messages, builds the main menu, then runs the main loop until termination is requested
    /// (Application.Quit(), Ctrl+C or SIGTERM). The delegate then gets WillTerminate and the
    /// process exits with 0.
    /// </summary>
    public static void Main(string[]? args, string? principalClassName, Type? delegateType)
    {
        var loop = CFRunLoop.Main;
        DispatcherProvider.SetCurrent(new MainLoopDispatcherProvider(loop));
        SynchronizationContext.SetSynchronizationContext(new MainLoopSynchronizationContext(loop));
        Microsoft.Maui.ApplicationModel.MacCatalystEssentials.UseMainLoop(loop);
        Microsoft.Maui.ApplicationModel.MacCatalystEssentials.Install();

        var application = new UIApplication();
        SharedApplication = application;
        if (delegateType != null)
            application.Delegate = (IUIApplicationDelegate)Activator.CreateInstance(delegateType)!;

        using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
        using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);

        loop.Post(() =>
        {
            var launch_options = new NSDictionary();
            var app_delegate = application.Delegate;
            if (app_delegate != null)
            {
                app_delegate.WillFinishLaunching(application, launch_options);
                app_delegate.FinishedLaunching(application, launch_options);
            }

            var builder = new UIMenuBuilder(UIMenuBuilder.CreateDefaultMainMenu());
            (app_delegate as UIResponder)?.BuildMenu(builder);
            application.MainMenu = builder.Root;

            app_delegate?.OnActivated(application);
            Console.Error.WriteLine("UIApplication: launched; Exit in the menu-bar menu, Ctrl+C or SIGTERM quits.");
            Console.Error.WriteLine($"UIApplication: main menu: {string.Join(" | ", application.MainMenu.Children.OfType<UIMenu>().Select(m => $"{m.Title} [{string.Join(", ", m.Children.Select(c => c.Title))}]"))}; type an item's title and Enter to click it.");
        });
        StartMenuInput(application, loop);
        loop.Run();

        Environment.Exit(0);
    }

    /// <summary>
    /// The user's clicks in the main menu: each line on stdin is the title of an item to click.
    /// </summary>
    private static void StartMenuInput(UIApplication application, CFRunLoop loop)
    {
        new Thread(() =>
        {
            while (Console.In.ReadLine() is { } line)
            {
                var title = line.Trim();
                loop.Post(() =>
                {
                    if (application.MainMenu is { } menu && FindAction(menu, title) is { } action)
                    {
                        Console.Error.WriteLine($"UIApplication: clicked \"{action.Title}\" in the main menu.");
                        action.Perform();
                    }
                });
            }
        }) { IsBackground = true, Name = "menu input" }.Start();
    }

    private static UIAction? FindAction(UIMenu menu, string title)
        => menu.Children.OfType<UIAction>().FirstOrDefault(x => string.Equals(x.Title, title, StringComparison.OrdinalIgnoreCase))
           ?? menu.Children.OfType<UIMenu>().Select(m => FindAction(m, title)).FirstOrDefault(x => x != null);

    private static void OnSignal(PosixSignalContext context)
    {
        context.Cancel = true;
        SharedApplication?.Terminate();
    }

    /// <summary>
    /// Ends the application as [NSApp terminate:] does: the delegate gets WillTerminate on the
    /// main loop, then the loop stops.
    /// </summary>
    internal void Terminate()
    {
        if (Interlocked.Exchange(ref terminating_, 1) == 1)
            return;
        CFRunLoop.Main.Post(() =>
        {
            try
            {
                Delegate?.WillTerminate(this);
            }
            finally
            {
                CFRunLoop.Main.Stop();
            }
        });
    }
}

/// <summary>
/// Runs dispatched work on the main loop; a dispatcher exists only on the main loop's thread.
/// </summary>
internal sealed class MainLoopDispatcherProvider(CFRunLoop loop) : IDispatcherProvider
{
    private readonly MainLoopDispatcher dispatcher_ = new(loop);

    public IDispatcher? GetForCurrentThread() => Thread.CurrentThread == loop.Thread ? dispatcher_ : null;
}

internal sealed class MainLoopDispatcher(CFRunLoop loop) : IDispatcher
{
    public bool IsDispatchRequired => Thread.CurrentThread != loop.Thread;

    public bool Dispatch(Action action) => loop.Post(action);

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        _ = Task.Delay(delay).ContinueWith(_ => loop.Post(action), TaskScheduler.Default);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new MainLoopDispatcherTimer(loop);
}

internal sealed class MainLoopDispatcherTimer(CFRunLoop loop) : IDispatcherTimer
{
    private Timer? timer_;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => timer_ != null;

    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
        timer_ = new Timer(_ => loop.Post(OnTick), null, Interval, period);
    }

    public void Stop()
    {
        timer_?.Dispose();
        timer_ = null;
    }

    private void OnTick()
    {
        if (timer_ == null)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Continues awaits that start on the main loop's thread on the main loop.
/// </summary>
internal sealed class MainLoopSynchronizationContext(CFRunLoop loop) : SynchronizationContext
{
    public override void Post(SendOrPostCallback d, object? state) => loop.Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state)
    {
        if (Thread.CurrentThread == loop.Thread)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception? error = null;
        if (!loop.Post(() =>
            {
                try { d(state); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            }))
            throw new InvalidOperationException("The main loop has stopped.");
        done.Wait();
        if (error != null)
            throw error;
    }

    public override SynchronizationContext CreateCopy() => this;
}

public enum UIMenuIdentifier
{
    None,
    Application,
    File,
    Edit,
    View,
    Window,
    Help,
    Format,
    Services,
    Root,
}

public static class UIMenuIdentifierExtensions
{
    public static NSString? GetConstant(this UIMenuIdentifier self) => self switch
    {
        UIMenuIdentifier.Application => new NSString("com.apple.menu.application"),
        UIMenuIdentifier.File => new NSString("com.apple.menu.file"),
        UIMenuIdentifier.Edit => new NSString("com.apple.menu.edit"),
        UIMenuIdentifier.View => new NSString("com.apple.menu.view"),
        UIMenuIdentifier.Window => new NSString("com.apple.menu.window"),
        UIMenuIdentifier.Help => new NSString("com.apple.menu.help"),
        UIMenuIdentifier.Format => new NSString("com.apple.menu.format"),
        UIMenuIdentifier.Services => new NSString("com.apple.menu.services"),
        UIMenuIdentifier.Root => new NSString("com.apple.menu.root"),
        _ => null,
    };
}

public interface IUIMenuBuilder
{
    UIMenu? GetMenu(NSString identifier);

    void RemoveMenu(NSString removedIdentifier);

    void ReplaceMenu(NSString replacedIdentifier, UIMenuElement replacementElement);
}

public class UIMenuElement : NSObject
{
    internal UIMenuElement(string title)
    {
        Title = title;
    }

    internal string Title { get; }
}

public class UIMenu : UIMenuElement
{
    internal UIMenu(string title, string identifier, UIMenuElement[] children) : base(title)
    {
        Identifier = identifier;
        Children = children;
    }

    internal string Identifier { get; }

    internal UIMenuElement[] Children { get; }

    public UIMenu GetMenuByReplacingChildren(UIMenuElement[] newChildren) => new UIMenu(Title, Identifier, newChildren);
}

public delegate void UIActionHandler(UIAction action);

public class UIAction : UIMenuElement
{
    private readonly UIActionHandler handler_;

    private UIAction(string title, UIImage? image, string? identifier, UIActionHandler handler) : base(title)
    {
        Image = image;
        Identifier = identifier;
        handler_ = handler;
    }

    internal UIImage? Image { get; }

    internal string? Identifier { get; }

    public static UIAction Create(string title, UIImage? image, string? identifier, UIActionHandler handler)
        => new UIAction(title, image, identifier, handler);

    internal void Perform() => handler_(this);
}

/// <summary>
/// Edits the main menu tree that the application hands to its delegate's BuildMenu.
/// </summary>
internal sealed class UIMenuBuilder(UIMenu root) : IUIMenuBuilder
{
    public UIMenu Root { get; private set; } = root;

    /// <summary>
    /// The system's main menu of a Mac Catalyst app.
    /// </summary>
    public static UIMenu CreateDefaultMainMenu()
    {
        UIMenu Menu(string title, UIMenuIdentifier id, params UIMenuElement[] children)
            => new UIMenu(title, id.GetConstant()!.ToString(), children);
        var app_name = AppDomain.CurrentDomain.FriendlyName;
        return Menu("", UIMenuIdentifier.Root,
            Menu(app_name, UIMenuIdentifier.Application, Menu("Services", UIMenuIdentifier.Services)),
            Menu("File", UIMenuIdentifier.File),
            Menu("Edit", UIMenuIdentifier.Edit),
            Menu("Format", UIMenuIdentifier.Format),
            Menu("View", UIMenuIdentifier.View),
            Menu("Window", UIMenuIdentifier.Window),
            Menu("Help", UIMenuIdentifier.Help, UIAction.Create($"{app_name} Help", null, null, _ => { })));
    }

    public UIMenu? GetMenu(NSString identifier) => Find(Root, identifier.ToString());

    public void RemoveMenu(NSString removedIdentifier)
        => Root = Rebuild(Root, removedIdentifier.ToString(), null) as UIMenu ?? Root;

    public void ReplaceMenu(NSString replacedIdentifier, UIMenuElement replacementElement)
        => Root = Rebuild(Root, replacedIdentifier.ToString(), replacementElement) as UIMenu ?? Root;

    private static UIMenu? Find(UIMenu menu, string identifier)
    {
        if (menu.Identifier == identifier)
            return menu;
        foreach (var child in menu.Children.OfType<UIMenu>())
        {
            if (Find(child, identifier) is { } found)
                return found;
        }
        return null;
    }

    private static UIMenuElement? Rebuild(UIMenuElement element, string identifier, UIMenuElement? replacement)
    {
        if (element is not UIMenu menu)
            return element;
        if (menu.Identifier == identifier)
            return replacement;
        var children = menu.Children.Select(c => Rebuild(c, identifier, replacement)).OfType<UIMenuElement>().ToArray();
        return menu.GetMenuByReplacingChildren(children);
    }
}

public class UIView : UIResponder
{
}

public enum UITitlebarTitleVisibility : long
{
    Visible = 0,
    Hidden = 1,
}

public class UITitlebar : NSObject
{
    public UITitlebarTitleVisibility TitleVisibility { get; set; }
}

public class UIWindowScene : NSObject
{
    public UITitlebar? Titlebar { get; } = new UITitlebar();
}

public class UIWindow : UIView
{
    public UIWindowScene? WindowScene { get; set; }
}

public class UIColor : NSObject
{
    private UIColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
    {
        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
    }

    public static UIColor Black { get; } = new UIColor(0, 0, 0, 1);

    public static UIColor FromRGB(int red, int green, int blue) => new UIColor(red / 255f, green / 255f, blue / 255f, 1);

    internal nfloat Red { get; }

    internal nfloat Green { get; }

    internal nfloat Blue { get; }

    internal nfloat Alpha { get; }
}

public class UIImage : NSObject
{
    private readonly byte[] png_;

    private UIImage(byte[] png)
    {
        png_ = png;
    }

    /// <summary>
    /// The PNG image of that name in the bundle's resources, or null when there is none.
    /// </summary>
    public static UIImage? FromBundle(string name)
    {
        var file = Path.Combine(NSBundle.MainBundle.ResourcePath, Path.HasExtension(name) ? name : name + ".png");
        return File.Exists(file) ? new UIImage(File.ReadAllBytes(file)) : null;
    }

    public NSData? AsPNG() => NSData.FromArray(png_);
}

public class UITextPosition : NSObject
{
    internal UITextPosition(int offset)
    {
        Offset = offset;
    }

    internal int Offset { get; }
}

public class UITextRange : NSObject
{
    internal UITextRange(UITextPosition start, UITextPosition end)
    {
        Start = start;
        End = end;
    }

    public UITextPosition Start { get; }

    public UITextPosition End { get; }
}

public class UITextFieldDelegate : NSObject
{
    public virtual bool ShouldChangeCharacters(UITextField textField, NSRange range, string replacementString) => true;
}

/// <summary>
/// A one-line text field; the selection is held as character offsets into Text.
/// </summary>
public class UITextField : UIView
{
    public UITextFieldDelegate? Delegate { get; set; }

    public string? Text { get; set; }

    public UIColor? TextColor { get; set; }

    public UITextPosition BeginningOfDocument => new UITextPosition(0);

    public UITextRange? SelectedTextRange { get; set; }

    public nint GetOffsetFromPosition(UITextPosition fromPosition, UITextPosition toPosition) => toPosition.Offset - fromPosition.Offset;
}

public class UIPickerViewModel : NSObject
{
    public virtual nint GetComponentCount(UIPickerView pickerView) => 0;

    public virtual nint GetRowsInComponent(UIPickerView pickerView, nint component) => 0;

    public virtual string GetTitle(UIPickerView pickerView, nint row, nint component) => string.Empty;

    public virtual void Selected(UIPickerView pickerView, nint row, nint component) { }
}

/// <summary>
/// A picker wheel: its rows come from the model, read again on each reload.
/// </summary>
public class UIPickerView : UIView
{
    private string[][] rows_ = [];

    public UIPickerViewModel? Model { get; set; }

    public void ReloadAllComponents()
    {
        var model = Model;
        if (model == null)
        {
            rows_ = [];
            return;
        }
        rows_ = Enumerable.Range(0, (int)model.GetComponentCount(this))
            .Select(c => Enumerable.Range(0, (int)model.GetRowsInComponent(this, c)).Select(r => model.GetTitle(this, r, c)).ToArray())
            .ToArray();
    }

    public void Select(nint row, nint component, bool animated)
    {
    }
}
