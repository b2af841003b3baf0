/*
 * A reusable title bar view offers bindable flags for showing the logo, home and close buttons,
 * and bindable home and help commands. A pan handler hands window dragging to the hosting window
 * when that window is a GeneralWindow.
 */
using ScreenInStyle.Common.Localization;
using System.Windows.Input;

namespace ScreenInStyle.UI.Components;

public partial class Titlebar : ContentView
{
	/// <summary>
	/// The three visibility flags default to true, so every part shows unless a page turns it off;
	/// all five properties bind two-way by default.
	/// </summary>
	public static readonly BindableProperty IsLogoVisibleProperty = BindableProperty.Create(nameof(IsLogoVisible), typeof(Boolean), typeof(Titlebar), true, BindingMode.TwoWay);
	public static readonly BindableProperty IsHomeButtonVisibleProperty = BindableProperty.Create(nameof(IsHomeButtonVisible), typeof(Boolean), typeof(Titlebar), true, BindingMode.TwoWay);
	public static readonly BindableProperty IsCloseButtonVisibleProperty = BindableProperty.Create(nameof(IsCloseButtonVisible), typeof(Boolean), typeof(Titlebar), true, BindingMode.TwoWay);
	/// <summary>
	/// Both commands default to null until a page binds one.
	/// </summary>
	public static readonly BindableProperty HomeButtonClickedProperty = BindableProperty.Create(nameof(HomeButtonClicked), typeof(ICommand), typeof(Titlebar), null, BindingMode.TwoWay);
    public static readonly BindableProperty HelpButtonClickedProperty = BindableProperty.Create(nameof(HelpButtonClicked), typeof(ICommand), typeof(Titlebar), null, BindingMode.TwoWay);

    public bool IsLogoVisible
    {
        get { return (bool)GetValue(IsLogoVisibleProperty); }
        set { SetValue(IsLogoVisibleProperty, value); }
    }
    public bool IsHomeButtonVisible { 
        get {  return (bool)GetValue(IsHomeButtonVisibleProperty); } 
        set {  SetValue(IsHomeButtonVisibleProperty, value); } 
    }
    public bool IsCloseButtonVisible
    {
        get { return (bool)GetValue(IsCloseButtonVisibleProperty); }
        set { SetValue(IsCloseButtonVisibleProperty, value); }
    }

    public ICommand HomeButtonClicked
    {
        get => (ICommand)GetValue(HomeButtonClickedProperty);
        set => SetValue(HomeButtonClickedProperty, value);
    }

    public ICommand HelpButtonClicked
    {
        get => (ICommand)GetValue(HelpButtonClickedProperty);
        set => SetValue(HelpButtonClickedProperty, value);
    }

   

    public void OnPanUpdated(object sender, PanUpdatedEventArgs args)
	{
		// Only the start of a pan acts; Running, Completed and Canceled updates are ignored, so
		// one gesture asks for one drag.
		if (args.StatusType == GestureStatus.Started)
		{
			// Window is null before the view is attached and may be some other window type; in
			// both cases the pan does nothing.
			if (this.Window is GeneralWindow) 
			{
				GeneralWindow w = (GeneralWindow)this.Window;
				w.DragWindow();
			}
			
		}
	}

	public Titlebar()
	{
		InitializeComponent();
	}
}
