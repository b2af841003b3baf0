/*
 * Polls a set of monitors on a timer and raises MonitorStateChanged with the power and picture
 * settings that differ from the last reading. The timer's Elapsed handler, RefreshStates, runs
 * only while started and while the event has at least one handler. It reads every ObserveStates
 * value for every observed monitor in parallel and compares each reading with latest_states_. The
 * first reading of a monitor and state is only stored as a baseline and raises nothing.
 * SetObserveMonitors and IgnoreStateChanges drop stored readings, so the next poll sets a new
 * baseline instead of reporting a change.
 */
using ZenlaLio;
using static ZenlaLio.Emc;
using ZenlaLio.MInfo2;
using NLog;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ScreenInStyle.Common;
using ScreenInStyle.Mac.Framework;
using RotationM = (ZenlaLio.Rotation Md, ZenlaLio.Rotation Dsp);
using Screen = ScreenInStyle.MonitorManagement.Screen;
namespace ScreenInStyle.MonitorManagement
{
  internal class MonitorStateObserver : IMonitorStateObserver
  {
    event EventHandler<IEnumerable<ChangedState>>? MonitorStateChanged_;

    public event EventHandler<IEnumerable<ChangedState>> MonitorStateChanged
    {
      add
      {
        lock (event_locker)
        {
          MonitorStateChanged_ += value;
          // has_receiver_ is recomputed under the lock on every add and remove, so RefreshStates
          // can skip polling by reading one flag.
          has_receiver_ = MonitorStateChanged_.HasReceiver();
        }
      }
      remove
      {
        lock (event_locker)
        {
          MonitorStateChanged_ -= value;
          has_receiver_ = MonitorStateChanged_.HasReceiver();
        }
      }
    }

    static readonly NLog.ILogger logger_ = LogManager.GetCurrentClassLogger();

    readonly ScreenInStyle.Common.ITimer scheduler_;
    readonly object monitor_list_locker = new();
    readonly object event_locker = new();
    bool active_ = false;
    bool has_receiver_ = false;
    /// <summary>
    /// Guarded by monitor_list_locker, which RefreshStates holds for the whole poll, so the list
    /// cannot change during a poll.
    /// </summary>
    readonly List<IEvsatorMonitor> observe_monitors_ = [];
    // Monitor identifier: 状態
    readonly Dictionary<ObserveStates, ConcurrentDictionary<string, object>> latest_states_;

    public MonitorStateObserver(ScreenInStyle.Common.ITimer scheduler)
    {
      scheduler_ = scheduler;
      scheduler_.Elapsed += RefreshStates;

      // One dictionary per ObserveStates value is built up front, so indexing
      // latest_states_[state] never misses. Each is keyed by IdentifiableName and holds the boxed
      // last reading.
      latest_states_ = Enum.GetValues<ObserveStates>().ToDictionary(state => state, state => new ConcurrentDictionary<string, object>());
    }

    /// <summary>
    /// 監視を開始する.
    /// </summary>
    public void Start()
    {
      lock (event_locker)
      {
        active_ = true;
        scheduler_.Start();
      }
    }
    /// <summary>
    /// 監視を停止する.
    /// </summary>
    public void Stop()
    {
      lock (event_locker)
      {
        active_ = false;
        scheduler_.Stop();
      }
    }

    /// <summary>
    /// 監視対象のモニターを設定する.
    /// </summary>
    /// <param name="observe_monitors"></param>
    public void SetObserveMonitors(IEnumerable<IEvsatorMonitor> observe_monitors)
    {
      lock (monitor_list_locker)
      {
        observe_monitors_.Clear();
        observe_monitors_.AddRange(observe_monitors);

        // 監視対象のモニターが変わったら、最後に記録した状態を削除する.
        foreach (var data in latest_states_.Values)
        {
          foreach (var monitor in data.Keys)
          {
            // Only monitors no longer observed lose their readings. A monitor that is later
            // re-added starts from a fresh baseline.
            if (!observe_monitors_.Any(x => x.IdentifiableName == monitor))
            {
              data.TryRemove(monitor, out var _);
            }
          }
        }
      }
    }

    /// <summary>
    /// 変更を無視するモニターを設定する.
    /// </summary>
    /// <param name="monitors"></param>
    public void IgnoreStateChanges(IEnumerable<IEvsatorMonitor> monitors, IEnumerable<ObserveStates> states)
    {
      lock (monitor_list_locker)
      {
        foreach (var state in states)
        {
          foreach (var monitor in monitors)
          {
            // Removing the stored reading means the next poll stores the current value as a
            // baseline and reports nothing. A change made right now is absorbed instead of raised.
            latest_states_[state].TryRemove(monitor.IdentifiableName, out var _);
          }
        }

        logger_.Debug($"Ignore state changes: {string.Join(", ", states)} for {string.Join(", ", monitors.Select(x => x.IdentifiableName))}");
      }
    }

    /// <summary>
    /// 状態更新のタイミングでモニタから状態を取得しに行くメソッド.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="a"></param>
    void RefreshStates(object? sender, EventArgs a)
    {
      // Both flags are read without a lock, so a tick can still run just after Stop or after the
      // last handler is removed.
      if (!active_ || !has_receiver_)
      {
        return;
      }

      lock (monitor_list_locker)
      {
        // PLINQ spreads monitors across threads, and each monitor checks every ObserveStates value
        // in turn. The result order is not guaranteed to follow observe_monitors_.
        var changed_states = observe_monitors_.AsParallel().SelectMany(monitor => Enum.GetValues<ObserveStates>()
          .Select(state => (state, IsValueChanged(monitor, state)))
          .Where(result => result.Item2.isChanged)
          .Select(x => new ChangedState(x.state, monitor, x.Item2.value))).ToList();

        if (changed_states.Count > 0)
        {
          var text = string.Join(", ", changed_states.Select(x => $"{x.Monitor.IdentifiableName} {x.State}: {x.NewValue}"));
          logger_.Info($"State changed: {text}");

          // The event is raised while monitor_list_locker is still held. Handlers that call
          // SetObserveMonitors or IgnoreStateChanges from another thread will wait until they
          // return.
          MonitorStateChanged_?.Invoke(this, changed_states);
        }
      }
    }

    // 設定した状態になっているか検査するやつ.
    // getter で EMC から状態を取得し、latest_data の値と異なるか調べる.
    // logger エラーログ吐いてisChanged=false で return.
    (bool isChanged, object? value) IsValueChanged(IEvsatorMonitor monitor, ObserveStates state)
    {
      // Power is read directly, while the other settings are read only when the monitor reports
      // power on and a known signal. A state without a case throws.
      switch (state)
      {
        case ObserveStates.Power:
          {
            var (isChanged, value) = IsValueChanged(monitor, () => monitor.Power, latest_states_[ObserveStates.Power]);
            return (isChanged, value);
          }
        case ObserveStates.FineContrast:
          {
            var (isChanged, value) = IsValueChangedWithPowerCheck(monitor, () => monitor.FineContrast, latest_states_[ObserveStates.FineContrast]);
            return (isChanged, value);
          }
        case ObserveStates.Brightness:
          {
            var (isChanged, value) = IsValueChangedWithPowerCheck(monitor, () => monitor.Brightness, latest_states_[ObserveStates.Brightness]);
            return (isChanged, value);
          }
        case ObserveStates.Contrast:
          {
            var (isChanged, value) = IsValueChangedWithPowerCheck(monitor, () => monitor.Contrast, latest_states_[ObserveStates.Contrast]);
            return (isChanged, value);
          }
        case ObserveStates.ColorTemperature:
          {
            var (isChanged, value) = IsValueChangedWithPowerCheck(monitor, () => monitor.ColorTemperature, latest_states_[ObserveStates.ColorTemperature]);
            return (isChanged, value);
          }
        case ObserveStates.Gamma:
          {
            var (isChanged, value) = IsValueChangedWithPowerCheck(monitor, () => monitor.Gamma, latest_states_[ObserveStates.Gamma]);
            return (isChanged, value);
          }
        default:
          throw new NotImplementedException("Unknown state.");
      }
    }
    ValueTuple<bool, T?> IsValueChanged<T>(IEvsatorMonitor monitor, Func<T> getter, ConcurrentDictionary<string, object> latest_data) where T : struct
    {
      try
      {
        T new_value = getter();

        // The first reading is stored and returns (false, null), so a change is never reported for
        // a monitor's first poll.
        if (!latest_data.ContainsKey(monitor.IdentifiableName))
        {
          latest_data[monitor.IdentifiableName] = new_value;
          return (false, null);
        }
        else
        {
          // For example, with 50 stored, a reading of 60 stores 60 and returns (true, 60). A
          // reading of 50 falls through to (false, null).
          if (latest_data[monitor.IdentifiableName] is T oldValue)
          {
            if (!EqualityComparer<T>.Default.Equals(oldValue, new_value))
            {
              latest_data[monitor.IdentifiableName] = new_value;
              return (true, new_value);
            }
          }
          else
          {
            // A stored value of another type throws here, is caught below, and is logged. The
            // result is (false, null) and the stored value is left as it was.
            throw new InvalidOperationException("Type mismatch.");
          }
        }
      }
      catch (EmcException e)
      {
        // Failures are logged and reported as unchanged, so one monitor's error does not stop the
        // poll for the others.
        logger_.Error($"Command failed: {e.Command} ({e.Detail})");
      }
      catch (Exception e)
      {
        logger_.Error(e, "Unknown error.");
      }

      return (false, null);
    }
    // ストラクチャを指定すること
    ValueTuple<bool, T?> IsValueChangedWithPowerCheck<T>(IEvsatorMonitor monitor, Func<T> getter, ConcurrentDictionary<string, object> latest_data) where T : struct
    {
      try
      {
        // When the check is false, the getter is not called and the stored reading stays as it
        // was. A change made while the monitor is off is reported at the first poll after it comes
        // back.
        if (monitor.IsPowerOnAndSignalNotUnknown)
        {
          var (isChanged, value) = IsValueChanged(monitor, getter, latest_data);
          return (isChanged, value);
        }
      }
      catch (EmcException e)
      {
        // This also catches errors thrown by the power and signal check itself.
        logger_.Error($"Command failed: {e.Command} ({e.Detail})");
      }
      catch (Exception e)
      {
        logger_.Error("Unknown error: {0}", e.Message);
      }

      return (false, null);
    }
  }
}
