namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// State of an On/Off radio button pair; None while the value has not been read from the
    /// monitor.
    /// </summary>
    public enum OnOffRadioValue
    {
        None,
        On,
        Off,
    }
}
