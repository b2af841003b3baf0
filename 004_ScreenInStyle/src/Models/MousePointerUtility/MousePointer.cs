using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace ScreenInStyle.Models.MousePointerUtility
{
    /// <summary>
    /// Low-level mouse hook (WH_MOUSE_LL). The hook is set while any event has a handler and
    /// removed with the last one, always on the thread that created the instance, which must run
    /// a dispatcher; the events are raised on that thread.
    /// </summary>
    public class MousePointer : IMousePointer
    {
        private const int WH_MOUSE_LL = 14;
        private const int WM_MOUSEMOVE = 0x0200;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_RBUTTONUP = 0x0205;

        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        // Kept in a field so the delegate is not collected while the hook holds it.
        private readonly HookProc hookProc;
        private IntPtr hook = IntPtr.Zero;
        private Point? position;

        private EventHandler<Point>? mouseMove;
        private EventHandler<Point>? primaryButtonDown;
        private EventHandler<bool>? subButtonClick;

        public MousePointer()
        {
            hookProc = HookCallback;
        }

        public event EventHandler<Point>? MouseMove
        {
            add { mouseMove += value; UpdateHook(); }
            remove { mouseMove -= value; UpdateHook(); }
        }

        public event EventHandler<Point>? PrimaryButtonDown
        {
            add { primaryButtonDown += value; UpdateHook(); }
            remove { primaryButtonDown -= value; UpdateHook(); }
        }

        /// <summary>
        /// Raised with true when the secondary button goes down and with false when it comes up,
        /// so one click is reported twice.
        /// </summary>
        public event EventHandler<bool>? SubButtonClick
        {
            add { subButtonClick += value; UpdateHook(); }
            remove { subButtonClick -= value; UpdateHook(); }
        }

        /// <summary>
        /// Position of the latest hooked mouse event, before Windows keeps the cursor on the
        /// desktop: while the pointer is pushed against an outer desktop edge it lies just outside
        /// every screen. Before any event it is the cursor position.
        /// </summary>
        public Point Position => position ?? System.Windows.Forms.Cursor.Position;

        private void UpdateHook()
        {
            dispatcher.Invoke(() =>
            {
                bool needed = mouseMove != null || primaryButtonDown != null || subButtonClick != null;
                if (needed && hook == IntPtr.Zero)
                {
                    hook = SetWindowsHookEx(WH_MOUSE_LL, hookProc, GetModuleHandle(null), 0);
                }
                else if (!needed && hook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(hook);
                    hook = IntPtr.Zero;
                }
            });
        }

        private IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var data = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
                var pt = new Point(data.x, data.y);
                position = pt;

                switch ((int)wParam)
                {
                    case WM_MOUSEMOVE:
                        mouseMove?.Invoke(this, pt);
                        break;
                    case WM_LBUTTONDOWN:
                        primaryButtonDown?.Invoke(this, pt);
                        break;
                    case WM_RBUTTONDOWN:
                        subButtonClick?.Invoke(this, true);
                        break;
                    case WM_RBUTTONUP:
                        subButtonClick?.Invoke(this, false);
                        break;
                }
            }

            return CallNextHookEx(hook, nCode, wParam, lParam);
        }

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT
        {
            public int x;
            public int y;
            public uint mouseData;
            public uint flags;
            public uint time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string? lpModuleName);
    }
}
