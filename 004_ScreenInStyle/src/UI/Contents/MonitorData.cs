using CommunityToolkit.Mvvm.ComponentModel;
using ZenlaLio;
using ScreenInStyle.MonitorManagement;

namespace ScreenInStyle.UI.Contents;

/// <summary>
/// モニタ画面データ。
/// </summary>
public partial class MonitorData : ObservableObject
{
	/// <summary>
	/// 通信可能か。
	/// </summary>
	public bool IsCommunicatable
	{
		get;
		private set;
	} = true;

	/// <summary>
	/// モニタ。
	/// </summary>
	public IGeneralMonitor Monitor
	{
		get;
		init;
	}

	/// <summary>
	/// 特別な情報が表示されているか。
	/// </summary>
	public bool IsSpecialInformationVisible
	{
		get;
		private set;
	}

	/// <summary>
	/// キーが保護されているか。
	/// </summary>
	public bool IsKeyLocked
	{
		get;
		private set;
	}

	/// <summary>
	/// AutoEcoView の状態。
	/// </summary>
	[ObservableProperty]
	string autoEcoViewStatusText = "";

	/// <summary>
	/// 情報テキスト。
	/// </summary>
	[ObservableProperty]
	string informationText = "";

	/// <summary>
	/// AutoEcoView の連動条件。
	/// </summary>
	public Condition? AEVCondition
	{
		get;
		private set;
	}

	/// <summary>
	/// モニタ画面データを初期化する。
	/// </summary>
	/// <param name="monitor">
	/// モニタ。
	/// </param>
	public MonitorData(IGeneralMonitor monitor)
	{
		Monitor = monitor;
	}

	/// <summary>
	/// リフレッシュする。
	/// </summary>
	public void Refresh()
	{
		bool supported,
			connected,
			evsator,
			available;

		// Null when the monitor is not an IEvsatorMonitor; the null-conditional reads then leave
		// empty text, an unlocked key and a null AEVCondition.
		var monitor = Monitor as IEvsatorMonitor;

		try
        {
			// If reading the monitor throws, the catch resets status and lock and marks it
			// non-communicating; AEVCondition then keeps its previous value.
			AutoEcoViewStatusText = monitor?.AutoEcoView switch
			{
				Condition.Off => Resources.Strings.AppStrings.off,
				Condition.On => monitor.FineContrast == Emc.FineContrast.Off
					? Resources.Strings.AppStrings.off
					: Resources.Strings.AppStrings.on,
				_ => "",
			};
			IsCommunicatable = true;
			IsKeyLocked = monitor?.IsKeyLocked ?? false;
			AEVCondition = monitor?.AutoEcoView;
		}
        catch (Exception)
        {
			AutoEcoViewStatusText = "";
			IsCommunicatable = false;
			IsKeyLocked = false;
		}
		
		(supported, connected, evsator, available) = (
			Monitor.IsEvsatorMonitor,
			Monitor.IsSupported,
			Monitor is IEvsatorMonitor,
			Monitor is IEvsatorMonitor && IsCommunicatable);

		// Note that supported is taken from IsEvsatorMonitor and connected from IsSupported.
		// Example: IsEvsatorMonitor true, IsSupported true, IEvsatorMonitor but the read failed,
		// so the monitor-off message shows; an empty text means nothing needs reporting.
		InformationText = supported switch
		{
			true => connected switch
			{
				true => evsator switch
				{
					true => available switch
					{
						true => "",
						false => Resources.Strings.AppStrings.monitorInfo_monitorOff,
					},
					false => Resources.Strings.AppStrings.monitorInfo_usbNotConnected,
				},
				false => evsator switch
				{
					true => Resources.Strings.AppStrings.monitorInfo_notSupported,
					false => Resources.Strings.AppStrings.monitorInfo_usbNotConnected,
				},
			},
			false => Resources.Strings.AppStrings.monitorInfo_notSupported,
		};
	}

	/// <summary>
	/// 特別な情報を表示する。
	/// </summary>
	/// <param name="notify_state_changed">
	/// 状態変更通知メソッド。
	/// </param>
	/// <returns>
	/// 非同期タスク。
	/// </returns>
	public async Task ShowSpecialInformation(Action notify_state_changed)
	{
		if (Monitor is not IEvsatorMonitor monitor)
		{
			return;
		}

		// Set and announced before the wait so the UI can reflect the visible state while the
		// information is shown.
		IsSpecialInformationVisible = true;
		notify_state_changed();

		// Runs on a worker so the three-second wait and monitor calls do not block the caller; any
		// exception is swallowed so the flag below is always cleared.
		await Task.Run(
			async () =>
			{
				try
				{
					monitor.ShowSpecialInformation();
					await Task.Delay(TimeSpan.FromSeconds(3));
					monitor.HideSpecialInformation();
				}
				catch
				{ }
			});

		IsSpecialInformationVisible = false;
		notify_state_changed();
	}
}
