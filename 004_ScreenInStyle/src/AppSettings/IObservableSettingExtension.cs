/*
 * Turns an IObservableSetting's SettingChanged event into an observable. Subscribing attaches a
 * handler, disposing detaches it, and the sender and arguments are dropped.
 */
using System.Reactive.Linq;

namespace ScreenInStyle.AppSettings
{
    internal static class IObservableSettingExtension
    {
        public static IObservable<EventArgs> SettingChangedAsObservable(
            this IObservableSetting observable)
        {
            return Observable.FromEventPattern(
                h => observable.SettingChanged += h,
                h => observable.SettingChanged -= h).
                Select(_ => EventArgs.Empty);
        }
    }
}
