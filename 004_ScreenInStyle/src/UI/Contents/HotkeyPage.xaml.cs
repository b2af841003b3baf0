using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace ScreenInStyle.UI.Contents
{
    using Common;
    using Common.Settings;
    using Common.Settings.Hotkey;
    using Common.UiElements;

    [XamlFilePath("UI/Contents/Hotkey/HotkeyPage.xaml")]
    public partial class HotkeyPage : SisContentPage
    {
    }
}
