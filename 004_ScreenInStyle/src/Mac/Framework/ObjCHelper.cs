/*
 * Lets callers send Objective-C messages by selector name, with typed arguments and results,
 * through the runtime's objc_msgSend and a few class functions. Each public Send overload resolves
 * the selector with Selector.GetHandle and then calls a P/Invoke declaration whose parameter and
 * return types match the native method. The NSObject overloads only pass Handle on to the nint
 * overloads. CGRect results take a route that depends on the architecture, and a static trampoline
 * lets a native block call back into a managed delegate. The callback delegate is the only state
 * the class keeps.
 */
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace ScreenInStyle.Mac.Framework
{
    /// <summary>
    /// Provides helper methods for interop with native objective-C frameworks.
    /// </summary>
    internal static class ObjCHelper
    {
        /// <summary>
        /// Nearly every declaration binds the same exported objc_msgSend symbol. objc_msgSend jumps
        /// to the method implementation without knowing its parameters, so only the declared C#
        /// signature decides how arguments are placed and how the result is read. A declaration
        /// whose types differ from the native method's passes or returns wrong values.
        /// </summary>
        class NativeMethods
        {
            /// <summary>
            /// Fits messages with no arguments and no result, such as center.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);

            /// <summary>
            /// Used for setters that take one Boolean argument, such as setIsVisible: and
            /// setOpaque:.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_bool(nint receiver, nint selector, bool arg1);

            /// <summary>
            /// Two 64-bit integers, as orderWindow:relativeTo: takes an ordering mode and a window
            /// number.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_Int64_Int64(nint receiver, nint selector, long arg1, long arg2);


            /// <summary>
            /// Takes one unsigned 64-bit argument, which carries the style mask, collection
            /// behavior and window level values that callers convert to ulong.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_long(nint receiver, nint selector, ulong arg1);

            /// <summary>
            /// Passes a CGRect by value, as setFrame: on a view expects.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_CGRect(nint receiver, nint selector, CGRect arg1);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_CGPoint(nint receiver, nint selector, CGPoint arg1);

            /// <summary>
            /// Matches setFrame:display:, a rectangle followed by a flag.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern void void_objc_msgSend_CGRect_bool(nint receiver, nint selector, CGRect arg1, bool arg2);

            /// <summary>
            /// Used by getters that return an object pointer or a pointer-sized value. The raw
            /// result is wrapped with Runtime.GetNSObject or cast by the caller.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend(nint receiver, nint selector);

            /// <summary>
            /// The nuint argument fits NSUInteger parameters, such as the button kind passed to
            /// standardWindowButton:.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_nuint(nint receiver, nint selector, nuint arg1);

            /// <summary>
            /// An nfloat argument goes in a floating-point register, so it needs its own
            /// declaration instead of reusing the nint one.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_nfloat(nint receiver, nint selector, nfloat arg1);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(nint receiver, nint selector, nint arg1, nint arg2, nint arg3);

            /// <summary>
            /// Mirrors, in the same order, the nine parameters of the NSEvent factory described
            /// above IntPtr_Send. If a type or position drifts, every later argument is read from
            /// the wrong place.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_UInt64_CGPoint_UInt64_double_Int64_IntPtr_Int64_Int64_float(nint receiver, nint selector, ulong arg1, CGPoint arg2, ulong arg3, double arg4, long arg5, nint arg6, long arg7, long arg8, float arg9);
            

            /// <summary>
            /// The ref parameter hands native code the address of the caller's BlockLiteral rather
            /// than a copy of its fields.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nint IntPtr_objc_msgSend_UInt64_BlockLiteral(nint receiver, nint selector, ulong arg1, ref BlockLiteral arg2);



            /// <summary>
            /// Integer-returning variants read the result at the declared width, so each must match
            /// the native method's return type.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern short Int16_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern ushort UInt16_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern int Int32_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern long Int64_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern uint UInt32_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern uint UInt32_objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);

            /// <summary>
            /// The nuint variants match NSUInteger results.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nuint nuint_objc_msgSend(nint receiver, nint selector);

            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern nuint nuint_objc_msgSend_IntPtr(nint receiver, nint selector, nint arg1);

            /// <summary>
            /// Plain objc_msgSend returning a CGRect. CGRect_Send uses it only on Arm64, where a
            /// struct result comes back through the normal call path.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern CGRect CGRect_objc_msgSend(nint receiver, nint selector);
            /// <summary>
            /// On x86_64 a CGRect of four doubles is too large to return in registers, so the
            /// runtime needs objc_msgSend_stret. The out parameter supplies the memory the struct
            /// is written into.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend_stret")]
            public static extern void CGRect_objc_msgSend_stret(out CGRect retval, nint reveiver, nint selector);

            /// <summary>
            /// CGPoint is two doubles and small enough to return in registers, so plain
            /// objc_msgSend serves on both architectures and needs no stret branch.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "objc_msgSend")]
            public static extern CGPoint CGPoint_objc_msgSend(nint receiver, nint selector);

            /// <summary>
            /// Returns the Method for a selector, searching superclasses too, or zero when no class
            /// in the chain implements it.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "class_getInstanceMethod")]
            public static extern nint class_getInstanceMethod(nint cls, nint sel);

            /// <summary>
            /// The types string is the Objective-C type encoding of the implementation being added.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "class_addMethod")]
            public static extern bool class_addMethod(nint class_handle, nint selector, nint method, string types);

            /// <summary>
            /// Returns the previous implementation for the selector in that class, or zero when the
            /// method was newly added.
            /// </summary>
            [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "class_replaceMethod")]
            public static extern nint class_replaceMethod(nint cls, nint sel, nint imp, string types);
        }

        /// <summary>
        /// Managed shape of a block body that takes one pointer; BlockLiteral stores a delegate of
        /// this type as its target.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Void_Callback_IntPtr(nint arg1);
        /// <summary>
        /// Native invoke shape: the block runtime passes the block literal itself as the first
        /// argument, before the block's own argument.
        /// </summary>
        public delegate void Void_Callback_IntPtr_Proxy(nint block_literal, nint arg1);

        /// <summary>
        /// The static readonly field keeps the proxy reachable for the whole process, so a native
        /// function pointer made from it stays valid.
        /// </summary>
        public readonly static Void_Callback_IntPtr_Proxy Void_Callback_IntPtr_Handler = new Void_Callback_IntPtr_Proxy(Void_Callback_IntPtr_Tranpoline);
        /// <summary>
        /// The attribute marks the method as a native callback so ahead-of-time compilation emits
        /// an entry point for it.
        /// </summary>
        [MonoPInvokeCallback(typeof(Void_Callback_IntPtr_Proxy))]
        static void Void_Callback_IntPtr_Tranpoline(nint block, nint arg1)
        {
            // Recovers the managed delegate stored in the block. When no delegate of that type is
            // stored, the result is null and the callback does nothing.
            var del = BlockLiteral.GetTarget<Void_Callback_IntPtr>(block);
            if (del != null)
            {
                del(arg1);
            }
        }

        /// <summary>
        /// Selector.GetHandle registers a name it has not seen, so a misspelled selector is not
        /// rejected here. It fails only when the object receives a message it does not recognize.
        /// </summary>
        public static void Void_Send(NSObject receiver, string selector)
            => Void_Send(receiver.Handle, selector);
        public static void Void_Send(nint receiver, string selector)
        {
            NativeMethods.void_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        /// <summary>
        /// The NSObject overloads read receiver.Handle first, so a null receiver throws
        /// NullReferenceException before any native call.
        /// </summary>
        public static void Void_Send(NSObject receiver, string selector, bool arg1)
            => Void_Send(receiver.Handle, selector, arg1);
        public static void Void_Send(nint receiver, string selector, bool arg1)
        {
            NativeMethods.void_objc_msgSend_bool(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }
        public static void Void_Send(NSObject receiver, string selector, long arg1, long arg2)
            => Void_Send(receiver.Handle, selector, arg1, arg2);
        public static void Void_Send(nint receiver, string selector, long arg1, long arg2)
        {
            NativeMethods.void_objc_msgSend_Int64_Int64(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1, arg2);
        }

        /// <summary>
        /// This ulong overload has no nint counterpart; it calls the native entry point directly
        /// with the handle.
        /// </summary>
        public static void Void_Send(NSObject receiver, string selector, ulong arg1)
        {
            NativeMethods.void_objc_msgSend_long(receiver.Handle, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }
        public static void Void_Send(NSObject receiver, string selector, nint arg1)
            => Void_Send(receiver.Handle, selector, arg1);
        public static void Void_Send(nint receiver, string selector, nint arg1)
        {
            NativeMethods.void_objc_msgSend_IntPtr(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }
        /// <summary>
        /// Used for setFrame: on a view, where the rectangle is passed by value.
        /// </summary>
        public static void Void_Send(nint receiver, string selector, CGRect arg1)
        {
            NativeMethods.void_objc_msgSend_CGRect(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }
        /// <summary>
        /// Used for setFrameOrigin:, which takes only a point.
        /// </summary>
        public static void Void_Send(nint receiver, string selector, CGPoint arg1)
        {
            NativeMethods.void_objc_msgSend_CGPoint(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }

        public static void Void_Send(NSObject receiver, string selector, CGRect arg1, bool arg2)
            => Void_Send(receiver.Handle, selector, arg1, arg2);
        public static void Void_Send(nint receiver, string selector, CGRect arg1, bool arg2)
        {
            NativeMethods.void_objc_msgSend_CGRect_bool(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1, arg2);
        }

        /// <summary>
        /// Returns the raw result. A zero value means nil and is left for the caller to test, as
        /// the window and workspace wrappers do.
        /// </summary>
        public static nint IntPtr_Send(NSObject receiver, string selector)
            => IntPtr_Send(receiver.Handle, selector);

        /// <summary>
        /// Takes an already created Selector and uses its Handle, skipping the name lookup.
        /// </summary>
        public static nint IntPtr_Send(NSObject receiver, Selector selector)
        {
            return NativeMethods.IntPtr_objc_msgSend(receiver.Handle, selector.Handle);
        }

        public static nint IntPtr_Send(nint receiver, string selector)
        {
            return NativeMethods.IntPtr_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        public static nint IntPtr_Send(NSObject receiver, string selector, nint arg1)
            => IntPtr_Send(receiver.Handle, selector, arg1);
        public static nint IntPtr_Send(nint receiver, string selector, nint arg1)
        {
            return NativeMethods.IntPtr_objc_msgSend_IntPtr(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }
        /// <summary>
        /// Three pointer-sized arguments follow the selector.
        /// </summary>
        public static nint IntPtr_Send(nint receiver, string selector, nint arg1, nint arg2, nint arg3)
        {
            return NativeMethods.IntPtr_objc_msgSend_IntPtr_IntPtr_IntPtr(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1, arg2, arg3);
        }

        public static nint IntPtr_Send(NSObject receiver, string selector, nuint arg1)
            => IntPtr_Send(receiver.Handle, selector, arg1);
        public static nint IntPtr_Send(nint receiver, string selector, nuint arg1)
        {
            return NativeMethods.IntPtr_objc_msgSend_nuint(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }

        public static nint IntPtr_Send(nint receiver, string selector, nfloat arg1)
        {
            return NativeMethods.IntPtr_objc_msgSend_nfloat(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }

        // (id receiver, SEL selector, NSEventType type, NSPoint location, NSEventModifierFlags flags, NSTimeInterval time, NSInteger wNum, NSGraphicsContext* context, NSInteger eNum, NSInteger cNum, float pressure);
        public static nint IntPtr_Send(nint receiver, string selector, ulong arg1, CGPoint arg2, ulong arg3, double arg4, long arg5, nint arg6, long arg7, long arg8, float arg9)
        {
            // NSWindow.DragWindow calls this with the left-mouse-down type, the current mouse
            // location, zeros for flags, timestamp, window number, context and event number, a
            // click count of 1 and a pressure of 1.
            return NativeMethods.IntPtr_objc_msgSend_UInt64_CGPoint_UInt64_double_Int64_IntPtr_Int64_Int64_float(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
        }

        public static nint IntPtr_Send(NSObject receiver, string selector, ulong arg1, ref BlockLiteral arg2)
            => IntPtr_Send(receiver.Handle, selector, arg1, ref arg2);

        /// <summary>
        /// Passing by ref gives native code the address of the caller's BlockLiteral variable.
        /// </summary>
        public static nint IntPtr_Send(nint receiver, string selector, ulong arg1, ref BlockLiteral arg2)
        {
            return NativeMethods.IntPtr_objc_msgSend_UInt64_BlockLiteral(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1, ref arg2);
        }


        /// <summary>
        /// Short, unsigned short and 32-bit unsigned results each need their own declaration,
        /// because the result register is read at the declared width.
        /// </summary>
        public static short Int16_Send(NSObject receiver, string selector)
            => Int16_Send(receiver.Handle, selector);
        public static short Int16_Send(nint receiver, string selector)
        {
            return NativeMethods.Int16_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        public static ushort UInt16_Send(NSObject receiver, string selector)
            => UInt16_Send(receiver.Handle, selector);
        public static ushort UInt16_Send(nint receiver, string selector)
        {
            return NativeMethods.UInt16_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        /// <summary>
        /// Fits 32-bit results such as processIdentifier, read by NSRunningApplication.
        /// </summary>
        public static int Int32_Send(NSObject receiver, string selector)
            => Int32_Send(receiver.Handle, selector);
        public static int Int32_Send(nint receiver, string selector)
        {
            return NativeMethods.Int32_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        /// <summary>
        /// Fits 64-bit NSInteger results such as windowNumber and activationPolicy, which callers
        /// then cast.
        /// </summary>
        public static long Int64_Send(NSObject receiver, string selector)
           => Int64_Send(receiver.Handle, selector);
        public static long Int64_Send(nint receiver, string selector)
        {
            return NativeMethods.Int64_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        public static uint UInt32_Send(NSObject receiver, string selector)
            => UInt32_Send(receiver.Handle, selector);
        public static uint UInt32_Send(nint receiver, string selector)
        {
            return NativeMethods.UInt32_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        public static uint UInt32_Send(NSObject receiver, string selector, nint arg1)
            => UInt32_Send(receiver.Handle, selector, arg1);
        public static uint UInt32_Send(nint receiver, string selector, nint arg1)
        {
            return NativeMethods.UInt32_objc_msgSend_IntPtr(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }

        /// <summary>
        /// Fits NSUInteger results.
        /// </summary>
        public static nuint NUInt_Send(NSObject receiver, string selector)
            => NUInt_Send(receiver.Handle, selector);
        public static nuint NUInt_Send(nint receiver, string selector)
        {
            return NativeMethods.nuint_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        public static nuint NUInt_Send(NSObject receiver, string selector, nint arg1)
            => NUInt_Send(receiver.Handle, selector, arg1);
        public static nuint NUInt_Send(nint receiver, string selector, nint arg1)
        {
            return NativeMethods.nuint_objc_msgSend_IntPtr(receiver, ObjCRuntime.Selector.GetHandle(selector), arg1);
        }

        /// <summary>
        /// The only Send family with an architecture check, because struct results larger than two
        /// registers are returned differently on x86_64.
        /// </summary>
        public static CGRect CGRect_Send(NSObject receiver, string selector)
            => CGRect_Send(receiver.Handle, selector);

        public static CGRect CGRect_Send(nint receiver, string selector)
        {
            // The selector is resolved once and shared by both branches.
            var sel = ObjCRuntime.Selector.GetHandle(selector);
            // https://github.com/xamarin/xamarin-macios/issues/7235
            if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                return NativeMethods.CGRect_objc_msgSend(receiver, sel);
            // Reached on x86_64, where the runtime writes the struct into retval through
            // objc_msgSend_stret.
            NativeMethods.CGRect_objc_msgSend_stret(out CGRect retval, receiver, sel);
            return retval;
        }

        public static CGPoint CGPoint_Send(NSObject receiver, string selector)
           => CGPoint_Send(receiver.Handle, selector);
        /// <summary>
        /// No architecture branch is needed because a CGPoint returns in registers on both
        /// platforms.
        /// </summary>
        public static CGPoint CGPoint_Send(nint receiver, string selector)
        {
            return NativeMethods.CGPoint_objc_msgSend(receiver, ObjCRuntime.Selector.GetHandle(selector));
        }

        /// <summary>
        /// Converts the Class and Selector wrappers to handles for the native lookup.
        /// </summary>
        public static nint GetInstanceMethod(ObjCRuntime.Class @class, ObjCRuntime.Selector selector)
            => GetInstanceMethod(@class.Handle, selector.Handle);
        public static nint GetInstanceMethod(nint @class, nint selector)
        {
            return NativeMethods.class_getInstanceMethod(@class, selector);
        }

        public static nint ReplaceMethod(ObjCRuntime.Class @class, ObjCRuntime.Selector selector, nint new_method, string types)
            => ReplaceMethod(@class.Handle, selector.Handle, new_method, types);

        /// <summary>
        /// When the method already exists, its implementation is swapped and the types string is
        /// ignored; the types string is used only when the method has to be added. The change
        /// affects every instance of the class.
        /// </summary>
        public static nint ReplaceMethod(nint @class, nint selector, nint new_method, string types)
        {
            return NativeMethods.class_replaceMethod(@class, selector, new_method, types);
        }
    }
}
