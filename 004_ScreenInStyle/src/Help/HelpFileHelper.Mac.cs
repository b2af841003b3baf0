/*
 * Opens the bundled HTML help page in the external browser, picking the Japanese or English file
 * from the current UI culture.
 */
using Microsoft.Maui.ApplicationModel;
using System.Threading.Tasks;
using Foundation;

namespace ScreenInStyle.Help
{
    public class HelpFileHelper
    {
        public static async Task OpenHelp()
        {
            // 言語コードを取得
            var language = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja" ? "ja" : "en";

            // ヘルプファイル名
            var encodedFileName = $"help_{language}.html";

            // ローカルHelpディレクトリへの絶対パス
            var helpDir = Path.Combine(NSBundle.MainBundle.BundlePath, "Contents/Resources/Help");

            // 解決済みのヘルプファイルパス
            var filePath = Path.Combine(helpDir, encodedFileName);

            // ローカルURI生成
            var uri = new Uri("file://" + filePath);

            if (uri != null)
            {
                // ブラウザで開く
                await Browser.Default.OpenAsync(uri.ToString(), BrowserLaunchMode.External);
            }

        }
    }
}
