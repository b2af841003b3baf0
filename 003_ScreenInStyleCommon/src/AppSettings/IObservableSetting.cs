/*
 * Setting that exposes a change event and a NotifyChange method.
 */
using System;

namespace ScreenInStyleCommon.AppSettings;

public interface IObservableSetting
{
    event EventHandler SettingChanged;

    void NotifyChange();
}
