// Stands in for Foundation of the Apple bindings: NSObject with managed message dispatch over [Export], strings, data, notification centers, the bundle.
using System.Collections;
using System.Reflection;
using ObjCRuntime;

namespace Foundation;

/// <summary>
/// Exposes a class to the Objective-C runtime under a name (the type's own name when none is given).
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute() { }

    public RegisterAttribute(string name)
    {
        Name = name;
    }

    public RegisterAttribute(string name, bool isWrapper)
    {
        Name = name;
        IsWrapper = isWrapper;
    }

    public string? Name { get; set; }

    public bool IsWrapper { get; set; }
}

/// <summary>
/// Exposes a method or property to the Objective-C runtime under a selector.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
public class ExportAttribute : Attribute
{
    public ExportAttribute() { }

    public ExportAttribute(string? selector)
    {
        Selector = selector;
    }

    public string? Selector { get; set; }
}

public class NSObject : IDisposable
{
    public NSObject()
    {
        Handle = Runtime.Register(this);
    }

    public nint Handle { get; private set; }

    public NSObject Self => this;

    /// <summary>
    /// True when the object's class has a method exported under the selector.
    /// </summary>
    public bool RespondsToSelector(Selector? sel) => sel != null && FindExport(sel.Name) != null;

    public NSObject? PerformSelector(Selector sel) => Send(sel, []);

    public NSObject? PerformSelector(Selector sel, NSObject? obj) => Send(sel, [obj]);

    /// <summary>
    /// Sends the message: runs the method exported under the selector, or fails as the runtime
    /// does for a selector the class does not implement.
    /// </summary>
    private NSObject? Send(Selector sel, object?[] args)
    {
        var method = FindExport(sel.Name)
            ?? throw new InvalidOperationException($"-[{GetType().Name} {sel.Name}]: unrecognized selector sent to instance 0x{Handle:x}");
        return method.Invoke(this, args.Take(method.GetParameters().Length).ToArray()) as NSObject;
    }

    private MethodInfo? FindExport(string selector)
    {
        for (var type = GetType(); type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.GetCustomAttribute<ExportAttribute>()?.Selector == selector)
                    return method;
            }
        }
        return null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Handle != 0)
        {
            Runtime.Unregister(Handle);
            Handle = 0;
        }
    }
}

public class NSString : NSObject
{
    private readonly string value_;

    public NSString(string str)
    {
        value_ = str;
    }

    public override string ToString() => value_;
}

public class NSDictionary : NSObject
{
}

public struct NSRange
{
    public NSRange(nint start, nint len)
    {
        Location = start;
        Length = len;
    }

    public nint Location;

    public nint Length;
}

public class NSArray : NSObject, IEnumerable<NSObject>
{
    private readonly NSObject[] items_;

    internal NSArray(IEnumerable<NSObject> items)
    {
        items_ = items.ToArray();
    }

    public IEnumerator<NSObject> GetEnumerator() => ((IEnumerable<NSObject>)items_).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class NSUrl : NSObject
{
    private readonly Uri uri_;

    public NSUrl(string urlString)
    {
        uri_ = new Uri(urlString);
    }

    public string? Path => uri_.IsFile ? uri_.LocalPath : uri_.AbsolutePath;
}

public class NSNotification : NSObject
{
    internal NSNotification(string name, NSObject? obj)
    {
        Name = name;
        Object = obj;
    }

    public string Name { get; }

    public NSObject? Object { get; }
}

public class NSError : NSObject
{
    public NSError(NSString domain, nint code)
    {
        Domain = domain.ToString();
        Code = code;
    }

    public string Domain { get; }

    public nint Code { get; }
}

public class NSData : NSObject
{
    private readonly byte[] bytes_;

    private NSData(byte[] bytes)
    {
        bytes_ = bytes;
    }

    public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

    public byte[] ToArray() => (byte[])bytes_.Clone();
}

/// <summary>
/// Observers by notification name, each kept until it is removed.
/// </summary>
public class NSNotificationCenter : NSObject
{
    private readonly List<(NSObject Token, string Name, Action<NSNotification> Handler)> observers_ = new();

    public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

    public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
    {
        var token = new NSObject();
        lock (observers_)
            observers_.Add((token, aName.ToString(), notify));
        return token;
    }

    public void RemoveObserver(NSObject observer)
    {
        lock (observers_)
            observers_.RemoveAll(o => o.Token == observer);
    }
}

/// <summary>
/// The center shared between processes; on this host it holds the observers of this process.
/// </summary>
public class NSDistributedNotificationCenter : NSNotificationCenter
{
    public static new NSDistributedNotificationCenter DefaultCenter { get; } = new NSDistributedNotificationCenter();
}

/// <summary>
/// The application bundle: the program's own folder, whose Contents/Resources holds the bundled resources.
/// </summary>
public class NSBundle : NSObject
{
    private NSBundle(string path)
    {
        BundlePath = path;
    }

    public static NSBundle MainBundle { get; } = new NSBundle(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory));

    public string BundlePath { get; }

    internal string ResourcePath => Path.Combine(BundlePath, "Contents", "Resources");
}
