namespace ScreenInStyle.AppSettings
{
    /// <summary>
    /// Implementers raise SettingChanged to tell listeners that the setting's values have changed.
    /// </summary>
    public interface IObservableSetting
    {
        public event EventHandler? SettingChanged;
    }
}
