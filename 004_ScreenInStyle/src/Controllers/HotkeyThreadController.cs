/*
 * Coordinates hotkey actions through shared static state. addWork tags each request with a fresh
 * GUID, queues it and maps it to its hotkey event id. For input port switches it also stores the
 * monitor list and daisy-chain count, then runs a HotkeyThreadWorker synchronously on the calling
 * thread. When the worker finishes, HotkeyThreadCallback removes that id and dequeues the oldest
 * queued id to choose the next running event.
 */
using ScreenInStyle.Models;

using System.Collections.Generic;

namespace ScreenInStyle.Controllers
{
    // HotkeyThreadController class
    public static class HotkeyThreadController
    {
        public static Queue<string> threadIdQueue = new Queue<string>();
        public static string runningHotkeyEventId = string.Empty;
        public static Dictionary<string, string> threadIdMap = new Dictionary<string, string>();

        public static List<Monitor> supportedMonitorList = null;
        public static int supportedDaizyChainMonitorCount = 0;

        /// <summary>
        /// Milliseconds each new worker sleeps. It is copied into the worker when the worker is
        /// built, so a later change does not reach a worker already made.
        /// </summary>
        public static int waitTime = 0;

        // addWork
        public static void addWork(List<Monitor> monitorList, string hotkeyEventID, HotkeyAction action, bool signalCheckFlg = true)
        {
            string newThreadID = System.Guid.NewGuid().ToString();

            // With an empty queue, the new event becomes the running one immediately.
            if(threadIdQueue.Count <= 0)
            {
                runningHotkeyEventId = hotkeyEventID;
            }

            threadIdQueue.Enqueue(newThreadID);
            threadIdMap.Add(newThreadID, hotkeyEventID);

            if(action.actionType == HotkeyAction.ActionType.InputPortSwitch)
            {
                supportedMonitorList = monitorList;
                supportedDaizyChainMonitorCount = App.appController.monitorController.supportedDaizyChainMonitorList().Count;
            }

            HotkeyThreadWorker thread = new HotkeyThreadWorker(hotkeyEventID, newThreadID, action, signalCheckFlg, waitTime, new HotkeyThreadWokerCallback(HotkeyThreadCallback));
            thread.doWork();
        }

        // HotkeyThreadCallback
        public static void HotkeyThreadCallback(string threadID)
        {
            threadIdMap.Remove(threadID);

            var nextThreadID = threadIdQueue.Dequeue();
            string nextHotkeyEventId = string.Empty;
            
            threadIdMap.TryGetValue(nextThreadID, out nextHotkeyEventId);

            runningHotkeyEventId = nextHotkeyEventId;
        }
    }
}
