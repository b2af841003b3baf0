// Stands in for ObjCRuntime of the Apple bindings: a managed object, class and selector registry in place of the Objective-C runtime.
using System.Collections.Concurrent;
using System.Reflection;
using Foundation;

namespace ObjCRuntime;

/// <summary>
/// Handle table of the live NSObjects; a handle is what a native pointer is on a Mac.
/// </summary>
public static class Runtime
{
    private static long next_handle_ = 0x10000;
    private static readonly ConcurrentDictionary<nint, WeakReference<NSObject>> objects_ = new();

    internal static nint NewHandle() => (nint)Interlocked.Add(ref next_handle_, 0x10);

    internal static nint Register(NSObject obj)
    {
        var handle = NewHandle();
        objects_[handle] = new WeakReference<NSObject>(obj);
        return handle;
    }

    internal static void Unregister(nint handle) => objects_.TryRemove(handle, out _);

    /// <summary>
    /// The managed object of a handle, or null for zero and for handles of no live object.
    /// </summary>
    public static NSObject? GetNSObject(nint ptr)
        => ptr != 0 && objects_.TryGetValue(ptr, out var weak) && weak.TryGetTarget(out var obj) ? obj : null;

    public static T? GetNSObject<T>(nint ptr) where T : NSObject
        => GetNSObject(ptr) as T;
}

/// <summary>
/// An Objective-C class: the classes of this process are the managed types that carry [Register].
/// </summary>
public class Class
{
    private static readonly ConcurrentDictionary<string, nint> handles_ = new();

    public Class(string name)
    {
        Handle = GetHandle(name);
        if (Handle == 0)
            throw new ArgumentException($"Unknown class {name}", nameof(name));
    }

    public nint Handle { get; }

    /// <summary>
    /// Zero when no loaded type is registered under the name, as objc_getClass answers nil.
    /// </summary>
    public static nint GetHandle(string name)
    {
        if (handles_.TryGetValue(name, out var handle))
            return handle;
        if (FindType(name) == null)
            return 0;
        return handles_.GetOrAdd(name, _ => Runtime.NewHandle());
    }

    private static readonly object lock_ = new();
    private static Dictionary<string, Type> registered_ = new();
    private static int assembly_count_ = -1;

    /// <summary>
    /// The registered types are read again only when assemblies have been loaded since.
    /// </summary>
    private static Type? FindType(string name)
    {
        lock (lock_)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != assembly_count_)
            {
                registered_ = new Dictionary<string, Type>();
                foreach (var assembly in assemblies)
                {
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
                    foreach (var type in types)
                    {
                        if (type.GetCustomAttribute<RegisterAttribute>(false) is { } register)
                            registered_[register.Name ?? type.Name] = type;
                    }
                }
                assembly_count_ = assemblies.Length;
            }
            return registered_.GetValueOrDefault(name);
        }
    }
}

/// <summary>
/// A selector: names are interned, so one name always has one handle.
/// </summary>
public class Selector
{
    private static readonly ConcurrentDictionary<string, nint> handles_ = new();

    public Selector(string name)
    {
        Name = name;
        Handle = GetHandle(name);
    }

    public nint Handle { get; }

    public string Name { get; }

    public static nint GetHandle(string name) => handles_.GetOrAdd(name, _ => Runtime.NewHandle());
}

/// <summary>
/// A block handed to native code; its target is the managed delegate registered for its handle.
/// </summary>
public struct BlockLiteral
{
    private static readonly ConcurrentDictionary<nint, Delegate> targets_ = new();

    public static T? GetTarget<T>(IntPtr block) where T : class
        => targets_.TryGetValue(block, out var target) ? target as T : null;
}

/// <summary>
/// Marks a static method that native code calls back through a function pointer.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type delegateType)
    {
        DelegateType = delegateType;
    }

    public Type DelegateType { get; }
}
