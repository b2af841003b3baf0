namespace ScreenInStyle.UI.Components;

/// <summary>
/// Value of an <see cref="OnOffRadioButton"/>; None checks neither button.
/// </summary>
public enum OnOffRadioValue
{
    None,
    On,
    Off,
}
