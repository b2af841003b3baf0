/*
 * Builds the MAUI app. It registers App and the Community Toolkit, swaps in the custom Picker
 * handler, and adds the Japanese font. It then hooks iOS WillTerminate to App.OnStop, adds
 * localization, and registers the app's services before Build.
 */
using CommunityToolkit.Maui;
using Microsoft.Maui.LifecycleEvents;

namespace ScreenInStyle;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
			.UseMauiCommunityToolkit()
            .ConfigureMauiHandlers(handlers =>
            {
                // Picker 選択画面の文字サイズを大きくする対策
                // https://github.com/dotnet/maui/issues/21291#issuecomment-2121049513
                var pickerService = handlers.FirstOrDefault(x => x.ServiceType == typeof(Picker));
                // The existing Picker registration is removed first, so MyPickerHandler becomes
                // the only handler for Picker.
                if (pickerService != null)
                    handlers.Remove(pickerService);
                handlers.AddHandler<Picker, UI.Common.MyPickerHandler>();
            })
			.ConfigureFonts(fonts =>
			{
                fonts.AddFont("NotoSansJP-Regular.ttf", "Noto Sans JP Regular");
			})
            .ConfigureLifecycleEvents(evt =>
            {
                evt.AddiOS(ios =>
                {
                    ios.WillTerminate((app) =>
                    {
                        OnTerminateApp();
                    });
                });
            });

        builder.Services.AddLocalization();

        AppServices.SetupServices(builder.Services);

        return builder.Build();
    }

    /// <summary>
    /// Does nothing if Application.Current is null or not an App.
    /// </summary>
    private static void OnTerminateApp()
    {
        (Application.Current as App)?.OnStop();
    }
}
