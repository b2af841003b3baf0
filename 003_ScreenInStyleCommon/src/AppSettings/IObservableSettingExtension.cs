/*
 * Wraps a setting's SettingChanged event as an observable stream; each raise yields
 * EventArgs.Empty, subscribing attaches the handler and disposing detaches it.
 */
using System;
using System.Reactive.Linq;

namespace ScreenInStyleCommon.AppSettings;

public static class IObservableSettingExtension
{
    public static IObservable<EventArgs> SettingChangedAsObservable(this IObservableSetting observable) =>
        Observable
        .FromEventPattern(h => observable.SettingChanged += h, h => observable.SettingChanged -= h)
        .Select(_ => EventArgs.Empty);
}
