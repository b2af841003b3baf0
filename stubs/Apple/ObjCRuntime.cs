// Stands in for ObjCRuntime of the Apple bindings: a managed object, class and selector registry in place of the Objective-C runtime; classes are objects (static exports, alloc); Messaging answers the program's objc_msgSend P/Invokes through the native stand-in objc/objc.c.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.InteropServices;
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
        Name = name;
    }

    public nint Handle { get; }

    public string Name { get; } = "";

    /// <summary>
    /// Zero when no loaded type is registered under the name, as objc_getClass answers nil.
    /// </summary>
    public static nint GetHandle(string name)
    {
        if (handles_.TryGetValue(name, out var handle))
            return handle;
        if (FindType(name) is not { } type)
            return 0;
        return handles_.GetOrAdd(name, _ => ClassObject.For(type).Handle);
    }

    private static Type? FindType(string name)
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
            foreach (var type in types)
            {
                var register = type.GetCustomAttribute<RegisterAttribute>(false);
                if (register != null && (register.Name ?? type.Name) == name)
                    return type;
            }
        }
        return null;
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

    private static readonly ConcurrentDictionary<nint, string> names_ = new();

    public static nint GetHandle(string name) => handles_.GetOrAdd(name, _ =>
    {
        var handle = Runtime.NewHandle();
        names_[handle] = name;
        return handle;
    });

    /// <summary>
    /// The name of a selector handle, or null for a handle that is no selector.
    /// </summary>
    internal static string? NameOf(nint handle) => names_.TryGetValue(handle, out var name) ? name : null;
}

/// <summary>
/// A class as an object: it answers its class's static exports and "alloc", which makes an instance.
/// </summary>
internal sealed class ClassObject : NSObject
{
    private static readonly ConcurrentDictionary<Type, ClassObject> classes_ = new();

    private readonly Type type_;

    private ClassObject(Type type)
    {
        type_ = type;
    }

    public static ClassObject For(Type type) => classes_.GetOrAdd(type, t => new ClassObject(t));

    internal override MethodInfo? FindExport(string selector)
    {
        for (var type = type_; type != null; type = type.BaseType)
        {
            foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.GetCustomAttribute<ExportAttribute>()?.Selector == selector)
                    return method;
            }
        }
        return base.FindExport(selector);
    }

    private static readonly List<NSObject> allocated_ = new();

    /// <summary>
    /// The new instance is owned by its caller, which never releases it here: it stays alive.
    /// </summary>
    [Export("alloc")]
    private NSObject Alloc()
    {
        var obj = (NSObject)Activator.CreateInstance(type_, nonPublic: true)!;
        lock (allocated_)
            allocated_.Add(obj);
        return obj;
    }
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

/// <summary>
/// objc_msgSend of the native stand-in (stubs/Apple/objc/objc.c, built as libobjc.so next to the program) for the
/// program's own P/Invokes into /usr/lib/libobjc.dylib: each message arrives with the caller's argument registers; the
/// receiver's exported method for the selector takes its arguments from them in order (integers, handles and BOOL from
/// the integer registers, floating point from xmm0..7, then the stack) and its result goes back in rax or xmm0.
/// </summary>
internal static unsafe class Messaging
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    private struct Frame
    {
        public fixed long Gp[6];
        public fixed double Xmm[8];
        public long* Stack;
        public fixed long RetGp[2];
        public fixed double RetXmm[2];
    }

    /// <summary>
    /// Lets the program's DllImport of /usr/lib/libobjc.dylib load the stand-in.
    /// </summary>
    public static void Install()
    {
        System.Runtime.Loader.AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
        {
            if (name != "/usr/lib/libobjc.dylib")
                return 0;
            var library = Library = System.Runtime.InteropServices.NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libobjc.so"));
            var set_dispatch = (delegate* unmanaged<delegate* unmanaged<Frame*, void>, void>)
                System.Runtime.InteropServices.NativeLibrary.GetExport(library, "objc_stub_set_dispatch");
            set_dispatch(&Dispatch);
            return library;
        };
    }

    /// <summary>
    /// The stand-in library once the program has loaded it, else 0.
    /// </summary>
    internal static nint Library { get; private set; }

    /// <summary>
    /// The implementation that the program put on the class for the selector with class_replaceMethod, or 0.
    /// </summary>
    internal static nint GetMethod(nint cls, nint sel)
    {
        if (Library == 0)
            return 0;
        var get_method = (delegate* unmanaged<nint, nint, nint>)System.Runtime.InteropServices.NativeLibrary.GetExport(Library, "objc_stub_get_method");
        return get_method(cls, sel);
    }

    [System.Runtime.InteropServices.UnmanagedCallersOnly]
    private static void Dispatch(Frame* frame)
    {
        try
        {
            var receiver = Runtime.GetNSObject((nint)frame->Gp[0]);
            var selector = Selector.NameOf((nint)frame->Gp[1]);
            if (receiver == null || selector == null || receiver.FindExport(selector) is not { } method)
                return;

            int gp = 2, xmm = 0, stack = 0;
            var parameters = method.GetParameters();
            var args = new object?[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (type == typeof(double) || type == typeof(NFloat) || type == typeof(float))
                {
                    var value = xmm < 8 ? frame->Xmm[xmm++] : BitConverter.Int64BitsToDouble(frame->Stack[stack++]);
                    args[i] = type == typeof(double) ? value : type == typeof(float) ? (float)value : (object)new NFloat(value);
                    continue;
                }
                var word = gp < 6 ? frame->Gp[gp++] : frame->Stack[stack++];
                args[i] = type == typeof(bool) ? (byte)word != 0
                    : typeof(NSObject).IsAssignableFrom(type) ? Runtime.GetNSObject((nint)word)
                    : type == typeof(nint) ? (nint)word
                    : Convert.ChangeType(word, type);
            }

            var result = method.Invoke(method.IsStatic ? null : receiver, args);
            switch (result)
            {
                case NSObject obj: frame->RetGp[0] = obj.Handle; break;
                case bool flag: frame->RetGp[0] = flag ? 1 : 0; break;
                case double value: frame->RetXmm[0] = value; break;
                case NFloat value: frame->RetXmm[0] = value.Value; break;
                case null: break;
                default: frame->RetGp[0] = Convert.ToInt64(result); break;
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine($"objc_msgSend: {e.GetBaseException().Message}");
        }
    }
}
