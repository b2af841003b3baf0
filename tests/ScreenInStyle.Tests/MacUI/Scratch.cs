using Microsoft.Maui.Dispatching;
using ScreenInStyle.Tests.Mac;
using ScreenInStyle.UI.Contents;

namespace ScreenInStyle.Tests.MacUI;

[Collection("emc64")]
public class Scratch : IDisposable
{
    readonly MacMonitors mac_ = new();
    public void Dispose() => mac_.Dispose();

    class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public IDispatcher? GetForCurrentThread() => this;
    }

    class PA(IServiceProvider sp) : IPlatformApplication { public IServiceProvider Services => sp; public IApplication Application => null!; }

    [Fact]
    public async Task Pages()
    {
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        _ = typeof(CommunityToolkit.Maui.Converters.IsNullConverter).Assembly;
        var app = new Microsoft.Maui.Controls.Application();
        var load = typeof(Microsoft.Maui.Controls.Xaml.Extensions).Assembly.GetType("Microsoft.Maui.Controls.Xaml.XamlLoader")!.GetMethod("Load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, [typeof(object), typeof(string), typeof(System.Reflection.Assembly), typeof(bool)])!;
        var src = "/work/wt/macui/004_ScreenInStyle/src/";
        foreach (var f in new[] { "Resources/Styles/Colors.xaml", "source/ss-sisd/Resources/Styles/colorDictionary.xaml", "Resources/Styles/DictionaryConverters.xaml", "Resources/Styles/DictionaryCommon.xaml", "Resources/Styles/DictionaryGrid.xaml", "Resources/Styles/DictionaryHeader.xaml", "Resources/Styles/DictionaryRadioButton.xaml", "Resources/Styles/DictionaryTitle.xaml", "source/ss-sisd/Resources/Styles/DictionaryButton.xaml", "Pos4Up/Pos4Up/Resources/Styles/DictionaryPicker.xaml" })
        {
            try { var rd = new Microsoft.Maui.Controls.ResourceDictionary(); load.Invoke(null, [rd, File.ReadAllText(src + f), typeof(MainPage).Assembly, false]); app.Resources.MergedDictionaries.Add(rd); }
            catch (Exception ex) { Console.WriteLine(f + ": " + ex.Message); throw; }
        }
        Console.WriteLine($"Current: {Microsoft.Maui.Controls.Application.Current}");
        var (service, monitors) = await mac_.StartMonitorService();
        var sc = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
        Microsoft.Extensions.DependencyInjection.LocalizationServiceCollectionExtensions.AddLocalization(sc);
        Microsoft.Extensions.DependencyInjection.LoggingServiceCollectionExtensions.AddLogging(sc);
        var sp = Microsoft.Extensions.DependencyInjection.ServiceCollectionContainerBuilderExtensions.BuildServiceProvider(sc);
        IPlatformApplication.Current = new PA(sp);
        service.Stop();
        Exception? e = null;
        try
        {
            var page = new ScreenInStyle.UI.Contents.MultiMonitorSyncPage(
                new ScreenInStyle.UI.Contents.MultiMonitorSyncVM.MultiMonitorSyncPageViewModel(service, mac_.Settings, null!), null!);
        }
        catch (Exception ex) { e = ex; }
        Assert.Null(e);
    }
}
