/*
 * Part of SlicerPage: on initialization it loads the registered setting items from a JSON setting,
 * subscribes to changes so every change trims the list and writes it back, hooks application state
 * changes and starts the recorder thread. Unloading closes any open popups. Dispose unsubscribes
 * from state changes, closes popups, saves slicer data and flags the recorder thread to stop. A
 * Startup state asks the active window to open a new SlicerWindow.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using ScreenInStyle.Extensions;
using ScreenInStyle.Slicer.Fetchers;
using ScreenInStyle.Slicer.Layout;
using ScreenInStyle.StManagers;
using ScreenInStyle.StManagers.Events;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Common.Messages;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using static ScreenInStyle.ApplicationValues;

namespace ScreenInStyle.UI.Contents{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SlicerPage : SisContentPage{

		public ObservableCollection<Slicer.RegisteredSettingItem> Items { get; private set; }

		protected override void OnInitialized() {
			VManager.LogVideoDevices();
			VManager.LogXimeaV2();

			// 設定から設定アイテムを作成
			Settings.RegisteredSettingsSaveData saveData;
			try {
				string json = SettingManager.GetSetting(SettingManager.SettingKeys.SlicerPage_RegisteredSettings);
				// An empty setting yields one default item whose layout shows the two fetcher keys
				// twice across four full frames.
				if (json.IsNullOrEmpty()) {
					Items = [
						Slicer.RegisteredSettingItem.Create1x2(
							"Display1","Display2", "Layout1",
							x => SlicerLayoutParser.Create4FullFrame(x.FetcherOctKey1, x.FetcherOctKey2, x.FetcherOctKey1, x.FetcherOctKey2)
						),
					];
				}
				else {
					saveData = new(); 
					// A JSON null deserializes to null, so the fallback adds nothing and Items
					// ends up empty.
					saveData.AddRange(JsonConvert.DeserializeObject<Collection<Settings.RegisteredSettingSaveData>>(json) ?? []);
					Items = new(saveData.Select(x => x.ToRegisteredSettingItem()));
				}
			}
			catch (Exception ex) {
				logger.LogError(ex, $"読み込み");
				// Any read or parse failure leaves an empty list, not the default item.
				Items = [];
			}

			// The handler is attached to the instance just assigned, so it must follow every
			// branch above.
			Items.CollectionChanged += OnItemsChanged;

			StStates.StateChanged += OnStateChanged;

			recorderThread.Start();

			IsInitialized = true;


			void OnItemsChanged(object? sender, NotifyCollectionChangedEventArgs e) {
				// 最大要素数制限
				while(Items.Count > Settings.SlicerPage.MaxRegisterCount) {
					Items.RemoveAt(Items.Count - 1);
				}

				// 設定の上書き
				try {
					using MemoryStream ms = new();
					using StreamWriter sw = new(ms);
					JsonSerializer js = new();
					// Reassigning the captured saveData keeps the outer variable holding the
					// latest saved snapshot.
					js.Serialize(sw, saveData = new(Items.Select(x => x.ToSimpleData())));
					// Flush moves buffered text into the stream before ToArray reads it; without
					// it the JSON could be cut short.
					sw.Flush();
					string newJson = Encoding.UTF8.GetString(ms.ToArray());
					if (!SettingManager.TrySetSetting(SettingManager.SettingKeys.SlicerPage_RegisteredSettings, newJson)) {
						logger.LogWarning("Gang of fourLayoutLink のセーブに失敗しました");
					}
				}
				catch (Exception ex) {
					logger.LogError(ex, "シリアライズ");
				}

			}
		}
		protected override async void OnUnloaded(object? sender, EventArgs e) {
			base.OnUnloaded(sender, e);

			// 前のウィンドウが残っていると動作がおかしくなるので閉じておく
			_ = await CloseCurrentPopup();
		}
		async ValueTask<bool> CloseCurrentPopup([CallerMemberName] string? callerMemberName = null) {
			bool result = false;
			// Dispatch queues the loop without waiting, so the returned value reflects only what
			// had run by then.
			Application.Current?.Dispatcher.Dispatch(() => {
				while (true) {
					// Closing repeats while the top of the modal stack is a Popup and stops at an
					// empty stack or a non-popup page.
					if (Application.Current?.ActiveWindow?.Page?.Navigation.ModalStack.LastOrDefault() is Popup currentPopup) {
						logger.LogInformation($"[{callerMemberName}] Close Popup: '{currentPopup.GetType().Name}'");
						currentPopup.Close();
						result = true;
					}
					else {
						break;
					}
				}
			});

			// ポップアップが表示されているときはさすがに戻るが他はなんでも戻る
			Application.Current?.ActiveWindow?.Page?.SendBackButtonPressed();
			// A popup still on the root page's modal stack after the back press makes the result
			// false.
			if (Application.Current?.ActiveWindow?.Page is NavigationPage navigationPage
				&& navigationPage.RootPage.Navigation.ModalStack.LastOrDefault() is Popup) {
				return false;
			}
			return result;
		}

		protected override void OnDispose(bool disposing) {
			logger.LogInformation($"[{GetType().Name}] OnDispose");

			StStates.StateChanged -= OnStateChanged;

			// スリッパーデータのセーブ
			_ = SaveSlicerData();
			async ValueTask SaveSlicerData() {
				try {
					_ = await CloseCurrentPopup();
					StmApp.SaveSlicerData();
				}
				catch(Exception ex) {
					// Save failures are only logged as warnings, so dispose continues.
					logger.LogWarning($"[{GetType().Name}] スリッパーデータのセーブ中に{ex.Message}");
				}
			}

			recorderThread.StopFlag = true;
		}

		void OnStateChanged(ApplicationStates state) {
			// ActiveWindow が製作されるタイミングと自分の画面が表示されるタイミングがずれている
			if(state == ApplicationStates.Startup) {
				// The active window may not exist yet at Startup, so the request is skipped when
				// it is null.
				ViewManager.DispatchIfRequired(() => WindowManager.ActiveWindow?.AddNewWindowRequested(new SlicerWindow()));
			}
		}
	}
}
