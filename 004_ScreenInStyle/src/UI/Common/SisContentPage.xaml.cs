/*
 * A base page for the app's screens that provides bindable flags for the home button, logo and
 * help key, Mac Catalyst layout corrections, and the relay commands GoToHome and ShowHelp. Every
 * constructor ends up in the one taking an INavigationService, which loads the XAML and keeps the
 * service for GoToHome. Overloads that take a view model set it as the binding context after that
 * chain finishes.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Handlers;
using ScreenInStyle.Common;
using ScreenInStyle.Help;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.UI.Common;

public partial class SisContentPage : ContentPage
{
    /// <summary>
    /// Defaults to true, so the home button shows unless a page sets it to false.
    /// </summary>
    public static readonly BindableProperty IsHomeButtonVisibleProperty =
    BindableProperty.Create(nameof(IsHomeButtonVisible), typeof(bool), typeof(SisContentPage), true);

    /// <summary>
    /// Defaults to false, so the logo is hidden unless a page turns it on.
    /// </summary>
    public static readonly BindableProperty IsLogoVisibleProperty =
    BindableProperty.Create(nameof(IsLogoVisible), typeof(bool), typeof(SisContentPage), false);

    public static readonly BindableProperty HelpKeyProperty =
        BindableProperty.Create(
            nameof(HelpKey),
            typeof(string),
            typeof(SisContentPage),
            null);

    // XAMLバインド用プロパティ
    public bool IsHomeButtonVisible
    {
        get => (bool)GetValue(IsHomeButtonVisibleProperty);
        set => SetValue(IsHomeButtonVisibleProperty, value);
    }

    public bool IsLogoVisible
    {
        get => (bool)GetValue(IsLogoVisibleProperty);
        set => SetValue(IsLogoVisibleProperty, value);
    }

    public string HelpKey
    {
        get => (string)GetValue(HelpKeyProperty);
        set => SetValue(HelpKeyProperty, value);
    }

    private INavigationService navigation_;

    public Thickness RootMargin
    {
        // On Mac Catalyst the content is moved up by 70 units (top margin -70); other platforms
        // get a zero margin.
        get => OperatingSystem.IsMacCatalyst()
            ? new Thickness(0, -70, 0, 0)  // MacCatalyst用補正
            : new Thickness(0, 0, 0, 0);    // それ以外はデフォルト;
    }

    public Thickness TitlebarPadding
    {
        // On Mac Catalyst the title bar content starts 80 units from the left; other platforms get
        // no padding.
        get => OperatingSystem.IsMacCatalyst()
            ? new Thickness(80, 0, 0, 0)  // MacCatalyst用補正
            : new Thickness(0, 0, 0, 0);    // それ以外はデフォルト;
    }

    /// <summary>
    /// Reads the virtual DispCloseButton, so a subclass override reaches XAML bindings through this
    /// property.
    /// </summary>
    public bool IsCloseButtonVisible => DispCloseButton;

    /// <summary>
    /// Whether the page shows its close button; pages may override it.
    /// </summary>
    protected virtual bool DispCloseButton => !OperatingSystem.IsMacCatalyst(); // MacCatalyst が false の場合に表示

    /// <summary>
    /// The page's view model (its binding context).
    /// </summary>
    public object ViewModel
    {
        get => BindingContext;
        set => BindingContext = value;
    }

    public SisContentPage(INavigationService navigation)
    {
        InitializeComponent();
        navigation_ = navigation;
    }

    /// <summary>
    /// For pages that don't take the navigation service: it comes from the application's services.
    /// </summary>
    public SisContentPage() : this(ServiceLocator.GetService<INavigationService>()!)
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the navigation service is fetched from
    /// ServiceLocator before the view model becomes the BindingContext.
    /// </summary>
    public SisContentPage(object viewModel, ILogger logger) : this()
    {
        ViewModel = viewModel;
    }

    public SisContentPage(ILoggerFactory loggerFactory, IStringLocalizer<AppStrings> localizer, object viewModel) : this()
    {
        ViewModel = viewModel;
    }

    [RelayCommand]
    public async Task GoToHome()
    {
        await navigation_.GoToAsync("//MainPage");
    }

    [RelayCommand]
    public async Task ShowHelp()
    {
        await HelpFileHelper.OpenHelp();
    }
}
