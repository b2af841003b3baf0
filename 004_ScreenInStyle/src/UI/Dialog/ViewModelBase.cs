using CommunityToolkit.Mvvm.ComponentModel;

namespace ScreenInStyle.UI.Dialog;

/// <summary>
/// View model that is told whether its view is on screen.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    public bool ViewIsDisplayed { get; set; }
}
