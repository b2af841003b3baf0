// Stands in for CoreFoundation of the Apple bindings: the main run loop that UIApplication.Main runs, mach ports, CFString and dispatch queues.
using System.Collections.Concurrent;
using Foundation;
using ObjCRuntime;

namespace CoreFoundation;

/// <summary>
/// A run loop: work posted to it runs in order on the thread that runs it, until it is stopped.
/// </summary>
public class CFRunLoop : NSObject
{
    private readonly BlockingCollection<Action> work_ = new();
    private readonly List<(CFRunLoopSource Source, string Mode)> sources_ = new();

    public static CFRunLoop Main { get; } = new CFRunLoop();

    public static NSString ModeCommon { get; } = new NSString("kCFRunLoopCommonModes");

    public void AddSource(CFRunLoopSource source, NSString mode)
    {
        lock (sources_)
            sources_.Add((source, mode.ToString()));
    }

    public void RemoveSource(CFRunLoopSource source, NSString mode)
    {
        lock (sources_)
            sources_.RemoveAll(s => s.Source == source && s.Mode == mode.ToString());
    }

    internal Thread? Thread { get; private set; }

    /// <summary>
    /// False once the loop has stopped.
    /// </summary>
    internal bool Post(Action work)
    {
        try
        {
            return work_.TryAdd(work);
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    internal void Run()
    {
        Thread = Thread.CurrentThread;
        foreach (var work in work_.GetConsumingEnumerable())
            work();
    }

    internal void Stop() => work_.CompleteAdding();
}

public class CFRunLoopSource : NSObject
{
    internal CFRunLoopSource(CFMachPort port)
    {
        Port = port;
    }

    internal CFMachPort Port { get; }
}

public class CFMachPort : NSObject
{
    internal bool IsValid { get; private set; } = true;

    internal bool Enabled { get; set; }

    public CFRunLoopSource CreateRunLoopSource() => new CFRunLoopSource(this);

    public void Invalidate()
    {
        IsValid = false;
        Enabled = false;
    }
}

public class CFString
{
    /// <summary>
    /// The text of the string object behind the handle, or null when the handle is no string.
    /// </summary>
    public static string? FromHandle(nint handle) => Runtime.GetNSObject<NSString>(handle)?.ToString();

    public static string? FromHandle(nint handle, bool releaseHandle)
    {
        var str = Runtime.GetNSObject<NSString>(handle);
        var text = str?.ToString();
        if (releaseHandle)
            str?.Dispose();
        return text;
    }
}

public class DispatchQueue : NSObject
{
    public DispatchQueue(string label)
    {
        Label = label;
    }

    public string Label { get; }
}
