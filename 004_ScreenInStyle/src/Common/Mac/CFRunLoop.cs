/*
 * Wraps a Core Foundation run loop so that sources can be attached to it from managed code. The
 * public constructor starts a long-running task whose thread takes its own run loop, adds a
 * do-nothing source to keep it alive, and blocks in CFRunLoopRun until Stop. Current instead wraps
 * the calling thread's loop without running it. The run loop pointer is the shared state:
 * AddSource and RemoveSource throw, and Stop does nothing, while it is zero.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ScreenInStyle.Common.Mac
{
    class CFRunLoopRunMode
    {
        /// <summary>
        /// Holds the native handle for a run loop mode name; the implicit conversion to nint lets
        /// an instance be passed straight to the native calls.
        /// </summary>
        public CFRunLoopRunMode(string mode)
        {
            handle = CF.MakeConstantCFString(mode);
        }

        public static implicit operator nint(CFRunLoopRunMode mode) => mode.handle;

        public static readonly CFRunLoopRunMode DefaultMode
            = new CFRunLoopRunMode("kCFRunLoopDefaultMode");

        nint handle;
    }

    class CFRunLoop
    {
        public static CFRunLoop Current
        {
            // Each access builds a new wrapper around the calling thread's loop with an already
            // finished task, so Stop on it stops that loop and returns without waiting.
            get => new CFRunLoop(NativeMethods.CFRunLoopGetCurrent());
        }

        /// <summary>
        /// 別で専用のThreadを作る
        /// </summary>
        public CFRunLoop()
        {
            // Run sets run_loop_ref_ on the new thread, not here. Until it does, the source
            // methods throw and Stop does nothing, so callers must allow for that start-up gap.
            loop_task_ = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 暴力的に停止する
        /// </summary>
        public void Stop()
        {
            // 動作していないなら何もしない
            if (run_loop_ref_ == IntPtr.Zero)
            {
                return;
            }

            // The pointer is cleared before the wait, so a repeated Stop returns at once.
            NativeMethods.CFRunLoopStop(run_loop_ref_);
            run_loop_ref_ = IntPtr.Zero;

            // CFRunLoopが終了するまで待機
            loop_task_.Wait();
        }

        /// <summary>
        /// RunLoopにSourceをAddする
        /// </summary>
        public void AddSource(nint source)
        {
            if (run_loop_ref_ == IntPtr.Zero)
            {
                throw new InvalidOperationException("No RunLoop.");
            }
            NativeMethods.CFRunLoopAddSource(run_loop_ref_, source, CFRunLoopRunMode.DefaultMode);
        }

        /// <summary>
        /// RunLoopにSourceをAddする
        /// </summary>
        public void AddSource(nint source, CFRunLoopRunMode mode)
        {
            if (run_loop_ref_ == IntPtr.Zero)
            {
                throw new InvalidOperationException("No RunLoop.");
            }
            NativeMethods.CFRunLoopAddSource(run_loop_ref_, source, mode);
        }

        /// <summary>
        /// RunLoopからSourceをRemoveする
        /// </summary>
        public void RemoveSource(nint source, CFRunLoopRunMode mode)
        {
            if (run_loop_ref_ == IntPtr.Zero)
            {
                throw new InvalidOperationException("No RunLoop.");
            }
            NativeMethods.CFRunLoopRemoveSource(run_loop_ref_, source, mode);
        }

        /// <summary>
        /// Static form for a run loop pointer obtained elsewhere; only a zero pointer is rejected.
        /// </summary>
        public static void AddSourceTo(nint run_loop, nint source, CFRunLoopRunMode mode)
        {
            if (run_loop == IntPtr.Zero)
            {
                throw new ArgumentException("No RunLoop.", nameof(run_loop));
            }
            NativeMethods.CFRunLoopAddSource(run_loop, source, mode);
        }

        /// <summary>
        /// Used by Current; no keep-alive source is added to a loop this class did not start.
        /// </summary>
        private CFRunLoop(nint run_loop)
        {
            loop_task_ = Task.CompletedTask;
            run_loop_ref_ = run_loop;
            blocking_source_ = IntPtr.Zero;
        }

        private void Run()
        {
            // 現在のスレッドの RunLoop を取得する
            run_loop_ref_ = NativeMethods.CFRunLoopGetCurrent();

            // CFRunLoopには、0個のsourceではCFRunLoopが終了してしまうので
            // 終了しないよう ダミーのSourceをAddする必要がある
            var context = new NativeMethods.CFRunLoopSourceContext(); // NULL
            // The native call takes a pointer, so the empty context is marshalled into unmanaged
            // memory. Core Foundation copies the context during creation, which is why the buffer
            // can be freed right after.
            var context_ptr = Marshal.AllocHGlobal(Marshal.SizeOf<NativeMethods.CFRunLoopSourceContext>());
            Marshal.StructureToPtr(context, context_ptr, false);
            blocking_source_ = NativeMethods.CFRunLoopSourceCreate(IntPtr.Zero, 0, context_ptr);
            Marshal.FreeHGlobal(context_ptr);
            // This goes into the default mode and works only because run_loop_ref_ was set just
            // above on this same thread.
            AddSource(blocking_source_);

            // 開始する
            // CFRunLoopStopが呼び出されるまで or blocking_source_内容がinvalidatedされるまで
            NLog.LogManager.GetCurrentClassLogger().Debug("RunLoop is starting: {}", run_loop_ref_);
            // Blocks this thread until CFRunLoopStop is called or the loop has no sources left.
            NativeMethods.CFRunLoopRun();

            // RunLoopがStopされたときに
            run_loop_ref_ = IntPtr.Zero;
            NLog.LogManager.GetCurrentClassLogger().Debug("RunLoop stopped.");
        }

        static class NativeMethods
        {
            // Imports
            // https://developer.apple.com/documentation/corefoundation/1541176-cfrunloopaddsource
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern void CFRunLoopAddSource(IntPtr run_loop, IntPtr source, IntPtr mode);

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1541297-cfrunloopremovesource?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern void CFRunLoopRemoveSource(IntPtr run_loop, IntPtr source, IntPtr mode);

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1541728-cfrunloopgetcurrent?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern IntPtr CFRunLoopGetCurrent();

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1541300-cfrunlooprun?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern void CFRunLoopRun();

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1541142-cfrunloopcontainssource?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern bool CFRunLoopContainsSource(IntPtr run_loop, IntPtr source, IntPtr mode);

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1542128-cfrunloopsourcecreate?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern IntPtr CFRunLoopSourceCreate(IntPtr allocator, long order, IntPtr context);

#pragma warning disable 169, 649          // 空の構造体なのでwarningが出るが、nativeで使われるのでOK
            // https://developer.apple.com/documentation/corefoundation/cfrunloopsourcecontext?language=objc
            public struct CFRunLoopSourceContext
            {
                public delegate void PerformCallback(IntPtr info);

                // Fields
                public long Version { get; }
                /// <summary>
                /// Members follow the order of the native context structure because the marshaller
                /// lays out their backing fields sequentially; Version has no setter, so it stays
                /// 0.
                /// </summary>
                public IntPtr Info { readonly get; set; }
                public IntPtr Retain { readonly get; set; }
                public IntPtr Release { readonly get; set; }
                public IntPtr CopyDescription { readonly get; set; }
                public IntPtr Equal { readonly get; set; }
                public IntPtr Hash { readonly get; set; }
                public IntPtr Schedule { readonly get; set; }
                public IntPtr Cancel { readonly get; set; }

                // Callback?
                public PerformCallback? Perform { readonly get; set; }
            }
#pragma warning restore 169, 649

            // Imports
            // https://developer.apple.com/documentation/corefoundation/1542158-cfrunloopstop?language=objc
            [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
            public static extern void CFRunLoopStop(IntPtr rl);

        }

        /// <summary>
        /// The task Run executes on, which Stop waits for; it is already completed for wrappers
        /// made by Current.
        /// </summary>
        private Task loop_task_;

        /// <summary>
        /// Zero whenever no loop is attached: before Run starts, after Stop, and after CFRunLoopRun
        /// returns.
        /// </summary>
        private IntPtr run_loop_ref_;
        /// <summary>
        /// The keep-alive source created in Run; zero for wrappers made by Current.
        /// </summary>
        private IntPtr blocking_source_;
    }
}
