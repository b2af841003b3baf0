/*
 * Reads the packaged Capabilities/app.json as UTF-8 text and deserializes it with Json.NET into an
 * AppCapability, blocking the caller until the read completes.
 */
using Newtonsoft.Json;
using System.Text;

namespace ScreenInStyle.AppSettings.Capability
{
	/// <summary>
	/// アプリケーション設定情報の読み込みクラス
	/// </summary>
	internal class AppCapabilityLoader
	{
		/// <summary>
		/// アプリケーションの機能情報をロードする
		/// </summary>
		public static AppCapability Load()
		{
			var json = LoadAppCapabilityJson().Result;

			// A null deserialization result, for example from a file containing only "null",
			// becomes an exception instead of a null capability.
			return JsonConvert.DeserializeObject<AppCapability>(json) ?? throw new Exception("Invalid app capability file.");
		}

		/// <summary>
		/// アプリケーションの機能情報ファイルを読み込む
		/// </summary>
		public static async Task<string> LoadAppCapabilityJson()
		{
			// ConfigureAwait(false) on both awaits keeps the read from needing the caller's
			// synchronization context, which Load blocks through Result.
			using var stream = await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("Capabilities/app.json").ConfigureAwait(false);
			using var reader = new StreamReader(stream, Encoding.UTF8);
			return await reader.ReadToEndAsync().ConfigureAwait(false);
		}
	}
}
