/*
 * Shows a transparent, borderless window with a label over a given screen rectangle, then closes
 * it automatically after a set time. The constructor sets up the bound content, position and size.
 * ShowWindow opens the window on the dispatcher and starts a timer. CloseWindow can be reached
 * from that timer or from the bound command, and it closes the window at most once.
 */
using CommunityToolkit.Mvvm.Input;

namespace ScreenInStyle.UI.Contents.Slicer;

public class IdentifyWindow : FramelessWindow {

	private readonly IWindowService window_service_;
	private bool closed_ = false;

	public IdentifyWindow(string label_text, Rect window_rect, IWindowService window_service) : base(new ContentPage(), true) {

		// ウィンドウサービスを取得
		window_service_ = window_service;

		// ページの背景を指定して、完全な透明ウィンドウとする
		Page.BackgroundColor = Colors.Transparent;

		// ページの内容を設定
		(Page as ContentPage)!.Content = new IdentifyView() {
			BindingContext = new {
				LabelText = label_text,
				CloseWindow = new RelayCommand(CloseWindow)
			},
		};

		// ウィンドウを確定した位置に移動
		SetWindowPosition(window_rect.Location);

		// ウィンドウのサイズを設定
		SetWindowSize(window_rect.Size);

		// 透明設定を適用
		TransparentWindow = true;

		// 最小化と最大化を無効化
		MinimizeButtonEnabled = false;
		MaximizeButtonEnabled = false;

	}

	public void ShowWindow(TimeSpan show_duration) {

		// ウィンドウの表示と自動閉じを実行
		Dispatcher.Dispatch(() => {

			// ウィンドウを開く
			window_service_.OpenWindow(this);

			// 自動閉じタイマーを起動
			Dispatcher.StartTimer(show_duration, () => {
				CloseWindow();
				// Returning false stops the timer, so it fires only once.
				return false;
			});

		});

	}

	public void CloseWindow() {

		// ウィンドウを閉じる
		Dispatcher.Dispatch(() => {

			// 既に閉じる命令はしている場合は、何もしない
			if(closed_) {
				return;
			}

			// 既に閉じる命令をした状態を記録
			closed_ = true;

			window_service_.CloseWindow(this);

		});

	}

}
