using log4net;
using System;
using System.Runtime.InteropServices;

namespace ScreenInStyle.Models.Slicer
{
    /// <summary>
    /// Reports windows of any process being dragged, through WinEvent hooks. The move/size hook is
    /// set while WindowDragStarted or WindowDragEnded has a handler, the location hook while
    /// WindowMoved has one. Hooks are set and removed on the thread that adds or removes the
    /// handler, which must run a message loop; the events are raised on that thread.
    /// </summary>
    public static class WinWindowEventManager
    {
        private const uint EVENT_SYSTEM_MOVESIZESTART = 0x000A;
        private const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
        private const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;
        private const uint WINEVENT_OUTOFCONTEXT = 0x0000;
        private const int OBJID_WINDOW = 0;
        private const int CHILDID_SELF = 0;

        public static ILog? Logger { get; set; }

        // Kept in a field so the delegate is not collected while the hooks hold it.
        private static readonly WinEventProc winEventProc = WinEventCallback;
        private static IntPtr moveSizeHook = IntPtr.Zero;
        private static IntPtr locationHook = IntPtr.Zero;
        private static IntPtr draggedHwnd = IntPtr.Zero;

        private static EventHandler<WindowEventArgs>? windowDragStarted;
        private static EventHandler<WindowEventArgs>? windowDragEnded;
        private static EventHandler<WindowEventArgs>? windowMoved;

        public static event EventHandler<WindowEventArgs>? WindowDragStarted
        {
            add { windowDragStarted += value; UpdateHooks(); }
            remove { windowDragStarted -= value; UpdateHooks(); }
        }

        public static event EventHandler<WindowEventArgs>? WindowDragEnded
        {
            add { windowDragEnded += value; UpdateHooks(); }
            remove { windowDragEnded -= value; UpdateHooks(); }
        }

        /// <summary>
        /// Raised while the window whose drag started last moves.
        /// </summary>
        public static event EventHandler<WindowEventArgs>? WindowMoved
        {
            add { windowMoved += value; UpdateHooks(); }
            remove { windowMoved -= value; UpdateHooks(); }
        }

        private static void UpdateHooks()
        {
            moveSizeHook = UpdateHook(moveSizeHook, windowDragStarted != null || windowDragEnded != null, EVENT_SYSTEM_MOVESIZESTART, EVENT_SYSTEM_MOVESIZEEND);
            locationHook = UpdateHook(locationHook, windowMoved != null, EVENT_OBJECT_LOCATIONCHANGE, EVENT_OBJECT_LOCATIONCHANGE);
        }

        private static IntPtr UpdateHook(IntPtr hook, bool needed, uint eventMin, uint eventMax)
        {
            if (needed && hook == IntPtr.Zero)
            {
                hook = SetWinEventHook(eventMin, eventMax, IntPtr.Zero, winEventProc, 0, 0, WINEVENT_OUTOFCONTEXT);
                if (hook == IntPtr.Zero)
                {
                    Logger?.Error($"SetWinEventHook failed, event=0x{eventMin:X}");
                }
            }
            else if (!needed && hook != IntPtr.Zero)
            {
                UnhookWinEvent(hook);
                hook = IntPtr.Zero;
            }
            return hook;
        }

        private static void WinEventCallback(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            // An exception must not leave this callback, which the system calls.
            try
            {
                switch (eventType)
                {
                    case EVENT_SYSTEM_MOVESIZESTART:
                        draggedHwnd = hwnd;
                        windowDragStarted?.Invoke(null, new WindowEventArgs(hwnd));
                        break;
                    case EVENT_SYSTEM_MOVESIZEEND:
                        draggedHwnd = IntPtr.Zero;
                        windowDragEnded?.Invoke(null, new WindowEventArgs(hwnd));
                        break;
                    case EVENT_OBJECT_LOCATIONCHANGE:
                        // Location changes of every object (the cursor too) arrive here; only the
                        // dragged window itself counts.
                        if (hwnd != IntPtr.Zero && hwnd == draggedHwnd && idObject == OBJID_WINDOW && idChild == CHILDID_SELF)
                        {
                            windowMoved?.Invoke(null, new WindowEventArgs(hwnd));
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Logger?.Error("Window event handler failed.", e);
            }
        }

        private delegate void WinEventProc(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventProc lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);
    }
}
