/*
 * Exposes the static ZenlaLio.Emc monitor-control API as an instance type implementing
 * IEmcService, so callers can receive it by dependency injection. Every method passes its
 * arguments unchanged to the Emc member of the same name and returns that member's result as is.
 * There is no validation, caching or exception handling, so any EmcException reaches the caller.
 * The class has no fields: the logger, the thread-safety option and the current search result live
 * in the static library, and every EmcService instance shares them with code that calls Emc
 * directly, such as MonitorDataCollector.
 */
using static ZenlaLio.Emc;

using EMC = ZenlaLio.Emc;


namespace ScreenInStyle.MonitorManagement
{
    /// <summary>Evsator モニタ制御ライブラリ「EVSATOR Monitor Configuration」手段の DI サービス。</summary>
    public class EmcService : IEmcService
    {
        /// <summary>ロガーをセットする。</summary>
        public void SetLogger(Microsoft.Extensions.Logging.ILogger logger)
        {
            // The logger goes into the static library, so it replaces the logger for every
            // EmcService instance and for direct Emc calls, not just for this object.
            EMC.SetLogger(logger);
        }

        /// <summary>スレッドセーフを無効にする。</summary>
        public void SetThreadUnsafeOption(bool disable_thread_safety)
        {
            // The option is stored in the static library, so it affects every caller of Emc. That
            // includes the PLINQ query in MonitorDataCollector, which may call GetSerialProduct
            // from several threads at once.
            EMC.SetThreadUnsafeOption(disable_thread_safety);
        }

        /// <summary>Monitor Configuration を用いてモニタを制御するライブラリのバージョン番号を取得する。</summary>
        public uint Version()
        {
            // The library's number is returned unchanged, with no parsing or formatting.
            return EMC.Version();
        }

        /// <summary>接続している USB ケーブルで接続可能なモニタを検索する。</summary>
        public uint CtrlFind(EmCtrlCommunicationPass pass, uint pass_size)
        {
            // MonitorDataCollector passes USB with a size of 1 and treats the returned value as
            // the count of search indices. It then calls GetSerialProduct for each index from 0 to
            // count minus 1.
            return EMC.CtrlFind(pass, pass_size);
        }

        /// <summary>モニタ検索結果を破棄する。</summary>
        public void CtrlRelease()
        {
            // This acts on the search result held inside the static library, not on anything in
            // this object. MonitorDataCollector calls it before each new search and ignores an
            // EmcException from it.
            EMC.CtrlRelease();
        }

        /// <summary>モニタ検索のインデックスからモニタのシリアル番号と製品名を取得する。</summary>
        public (string Serial, string Product) GetSerialProduct(uint index)
        {
            // The index refers to the most recent CtrlFind result. The returned Serial and Product
            // strings are the pair that every per-monitor method below takes, serial first.
            return EMC.GetSerialProduct(index);
        }

        /// <summary>調整内容をモニタのフラッシュメモリに保存する。</summary>
        public void Save(string serial, string product, SaveParameter parameter)
        {
            // The SaveParameter value is handed over unchanged. Which settings end up in flash
            // memory is decided by the library.
            EMC.Save(serial, product, parameter);
        }

        /// <summary>モニタを初期化する。</summary>
        public void Reset(string serial, string product, ResetParameter parameter)
        {
            // The ResetParameter passes through as is. No state in this class needs clearing
            // afterwards.
            EMC.Reset(serial, product, parameter);
        }

        /// <summary>入力切替機能対応情報を取得する。</summary>
        public FunctionSupport IsInputPortSupported(string serial, string product)
        {
            // Like every Is...Supported method here, this reports support as a FunctionSupport
            // value and does not read the setting itself. MonitorDataCollector shows the intended
            // order: check for FunctionSupport.Available, then call the matching getter.
            return EMC.IsInputPortSupported(serial, product);
        }

        /// <summary>入力切替設定を取得する。</summary>
        public InputPort GetInputPort(string serial, string product)
        {
            // This returns the InputPort enum itself. The numeric command codes made by
            // ToUsbCommandInputPort in MonitorDataCollector are not used by this service.
            return EMC.GetInputPort(serial, product);
        }

        /// <summary>入力切替設定をセットする。</summary>
        public void SetInputPort(string serial, string product, InputPort port)
        {
            // The port is passed as an InputPort enum value, not as a numeric command code.
            EMC.SetInputPort(serial, product, port);
        }

        /// <summary>入力映像信号情報取得機能対応情報を取得する。</summary>
        public FunctionSupport IsInputSignalModeSupported(string serial, string product)
        {
            return EMC.IsInputSignalModeSupported(serial, product);
        }

        /// <summary>入力映像信号情報を取得する。</summary>
        public InputSignalMode GetInputSignalMode(string serial, string product)
        {
            // The signal information comes back as the library's InputSignalMode value,
            // unconverted.
            return EMC.GetInputSignalMode(serial, product);
        }

        /// <summary>2画面表示モード対応情報を取得する。</summary>
        public FunctionSupport IsSplitDisplayModeSupported(string serial, string product)
        {
            return EMC.IsSplitDisplayModeSupported(serial, product);
        }

        /// <summary>2画面表示モードを取得する。</summary>
        public SplitDisplayMode GetSplitDisplayMode(string serial, string product)
        {
            // The mode read here is the same SplitDisplayMode type that
            // GetSupportedSplitDisplayLayout and GetSplitDisplaySettings take as a key.
            return EMC.GetSplitDisplayMode(serial, product);
        }

        /// <summary>2画面表示モードを設定する。</summary>
        public void SetSplitDisplayMode(string serial, string product, SplitDisplayMode value)
        {
            // The value goes straight to the monitor. Whether a layout exists for it can be
            // checked first with GetSupportedSplitDisplayLayout.
            EMC.SetSplitDisplayMode(serial, product, value);
        }

        /// <summary>画面全体の色調整の有効/無効設定対応情報を取得する。</summary>
        public FunctionSupport IsEnableWholeWindowColorSettingSupported(string serial, string product)
        {
            return EMC.IsEnableWholeWindowColorSettingSupported(serial, product);
        }

        /// <summary>画面全体の色調整の有効/無効設定を取得する。</summary>
        public bool GetEnableWholeWindowColorSetting(string serial, string product)
        {
            // Unlike the support query above, this returns a plain bool for the current on/off
            // state.
            return EMC.GetEnableWholeWindowColorSetting(serial, product);
        }

        /// <summary>画面全体の色調整の有効/無効を設定する。</summary>
        public void SetEnableWholeWindowColorSetting(string serial, string product, bool enabled)
        {
            EMC.SetEnableWholeWindowColorSetting(serial, product, enabled);
        }

        /// <summary>有効領域指定機能対応情報を取得する。</summary>
        public FunctionSupport IsEVActiveWindowSupported(string serial, string product)
        {
            return EMC.IsEVActiveWindowSupported(serial, product);
        }

        /// <summary>有効領域指定を取得する。</summary>
        public EVActiveWindow GetEVActiveWindow(string serial, string product)
        {
            // The EVActiveWindow object is returned as the library creates it.
            return EMC.GetEVActiveWindow(serial, product);
        }

        /// <summary>有効領域指定を設定する。</summary>
        public void SetEVActiveWindow(string serial, string product, EVActiveWindow window)
        {
            // The window object is passed through without range checks.
            EMC.SetEVActiveWindow(serial, product, window);
        }

        /// <summary>機種固有の高度な2画面表示モードで、[お客様設定値]の[USB]が利用可能かを取得する。</summary>
        public bool GetSupportedSplitDisplaySettingsUSBWindow(string serial, string product)
        {
            // Unlike the Is...Supported methods, this answers with a bool rather than a
            // FunctionSupport value.
            return EMC.GetSupportedSplitDisplaySettingsUSBWindow(serial, product);
        }

        /// <summary>色補正モード対応情報を取得する。</summary>
        public FunctionSupport IsFineContrastSupported(string serial, string product)
        {
            return EMC.IsFineContrastSupported(serial, product);
        }

        /// <summary>利用可能な色補正モードの一覧を取得する。</summary>
        public IReadOnlyCollection<FineContrast> GetAvailableFineContrasts(string serial, string product)
        {
            // The modes are returned as a read-only collection. Each element can be used as a key
            // for GetFCInformation or GetFineContrast.
            return EMC.GetAvailableFineContrasts(serial, product);
        }

        /// <summary>色補正モードの情報を取得する。</summary>
        public FineContrastInformation GetFCInformation(string serial, string product, FineContrast mode)
        {
            // This returns information for one mode, whereas GetAllFCInformation below returns a
            // dictionary keyed by every mode.
            return EMC.GetFCInformation(serial, product, mode);
        }

        /// <summary>色補正モードの全情報を取得する。</summary>
        public Dictionary<FineContrast, FineContrastInformation> GetAllFCInformation(string serial, string product)
        {
            return EMC.GetAllFCInformation(serial, product);
        }

        /// <summary>現在の色補正モードを取得する。</summary>
        public FineContrast GetFineContrast(string serial, string product)
        {
            // The current mode is one FineContrast value, the same type used as the key in
            // GetAllFCInformation.
            return EMC.GetFineContrast(serial, product);
        }

        /// <summary>現在の色補正モードを変更する。</summary>
        public void SetFineContrast(string serial, string product, FineContrast mode)
        {
            // The mode is passed unchecked. IsSupportedFCFunction can test a mode and function
            // pair beforehand.
            EMC.SetFineContrast(serial, product, mode);
        }

        /// <summary>輝度対応情報を取得する。</summary>
        public FunctionSupport IsBrightnessSupported(string serial, string product)
        {
            return EMC.IsBrightnessSupported(serial, product);
        }

        /// <summary>輝度を取得する。</summary>
        public uint GetBrightnessForStep(string serial, string product)
        {
            // Brightness has two accessor pairs: this one in uint steps and the ForPercentage pair
            // in double. Which unit the monitor stores internally is up to the library.
            return EMC.GetBrightnessForStep(serial, product);
        }

        /// <summary>輝度をセットする。</summary>
        public void SetBrightnessForStep(string serial, string product, uint value)
        {
            // The value is forwarded without clamping. Out-of-range handling is left to the
            // library.
            EMC.SetBrightnessForStep(serial, product, value);
        }

        /// <summary>輝度を取得する。</summary>
        public double GetBrightnessForPercentage(string serial, string product)
        {
            // This is the percentage view of brightness, returned as a double.
            return EMC.GetBrightnessForPercentage(serial, product);
        }

        /// <summary>輝度をセットする。</summary>
        public void SetBrightnessForPercentage(string serial, string product, double value)
        {
            // The double value is forwarded unchanged, without rounding to a step.
            EMC.SetBrightnessForPercentage(serial, product, value);
        }

        /// <summary>コントラスト対応情報を取得する。</summary>
        public FunctionSupport IsContrastSupported(string serial, string product)
        {
            return EMC.IsContrastSupported(serial, product);
        }

        /// <summary>コントラストの範囲を取得する。</summary>
        public (uint Min, uint Max, uint Step) GetContrastRangeForStep(string serial, string product)
        {
            // This returns a Min, Max and Step tuple that bounds the step-based contrast accessors
            // below.
            return EMC.GetContrastRangeForStep(serial, product);
        }

        /// <summary>コントラストを取得する。</summary>
        public uint GetContrastForStep(string serial, string product)
        {
            // This is the step view of contrast, in the units described by
            // GetContrastRangeForStep.
            return EMC.GetContrastForStep(serial, product);
        }

        /// <summary>コントラストをセットする。</summary>
        public void SetContrastForStep(string serial, string product, uint contrast)
        {
            // The contrast is not checked against GetContrastRangeForStep here.
            EMC.SetContrastForStep(serial, product, contrast);
        }

        /// <summary>コントラストを取得する。</summary>
        public double GetContrastForPercentage(string serial, string product)
        {
            // This is the percentage view of contrast, returned as a double.
            return EMC.GetContrastForPercentage(serial, product);
        }

        /// <summary>コントラストをセットする。</summary>
        public void SetContrastForPercentage(string serial, string product, double contrast)
        {
            // The double is passed through unchanged.
            EMC.SetContrastForPercentage(serial, product, contrast);
        }

        /// <summary>色温度対応情報を取得する。</summary>
        public FunctionSupport IsColorTemperatureSupported(string serial, string product)
        {
            return EMC.IsColorTemperatureSupported(serial, product);
        }

        /// <summary>色温度の選択番号を取得する。</summary>
        public uint GetColorTemperature(string serial, string product)
        {
            // The result is a selection number (uint), not a temperature value.
            return EMC.GetColorTemperature(serial, product);
        }

        /// <summary>色温度の選択番号を設定する。</summary>
        public void SetColorTemperature(string serial, string product, uint value)
        {
            // The selection number is forwarded as is.
            EMC.SetColorTemperature(serial, product, value);
        }

        /// <summary>ガンマ対応情報を取得する。</summary>
        public FunctionSupport IsGammaSupported(string serial, string product)
        {
            return EMC.IsGammaSupported(serial, product);
        }
        
        /// <summary>利用可能なガンマ値を取得する。</summary>
        public IReadOnlyCollection<double> GetAvailableGamma(string serial, string product)
        {
            // The allowed gamma values come back as a read-only collection of doubles.
            return EMC.GetAvailableGamma(serial, product);
        }

        /// <summary>ガンマ値を取得する。</summary>
        public double GetGamma(string serial, string product)
        {
            // The current gamma is a double, comparable with the values from GetAvailableGamma.
            return EMC.GetGamma(serial, product);
        }

        /// <summary>ガンマ値を設定する。</summary>
        public void SetGamma(string serial, string product, double value)
        {
            // The gamma value is not matched against GetAvailableGamma before it is sent.
            EMC.SetGamma(serial, product, value);
        }

        /// <summary>ゲイン対応情報を取得する。</summary>
        public FunctionSupport IsGainSupported(string serial, string product)
        {
            return EMC.IsGainSupported(serial, product);
        }

        /// <summary>ゲインの範囲を取得する。</summary>
        public (int Min, int Max) GetGainRange(string serial, string product)
        {
            // The range is a signed int Min and Max pair, while the per-channel GetGain below
            // returns uint.
            return EMC.GetGainRange(serial, product);
        }

        /// <summary>独立したゲイン値を取得する。</summary>
        public uint GetGain(string serial, string product, RGBSelector selector)
        {
            // The RGBSelector chooses one channel. The overload without a selector reads all
            // channels together as a Gain object.
            return EMC.GetGain(serial, product, selector);
        }

        /// <summary>独立したゲイン値をセットする。</summary>
        public void SetGain(string serial, string product, uint value, RGBSelector selector)
        {
            // The parameter order differs from GetGain: the value comes before the selector.
            EMC.SetGain(serial, product, value, selector);
        }

        /// <summary>独立したゲイン値を同時に取得する。</summary>
        public Gain GetGain(string serial, string product)
        {
            // This overload reads all channels in one call instead of one call per RGBSelector.
            return EMC.GetGain(serial, product);
        }

        /// <summary>独立したゲイン値を同時にセットする。</summary>
        public void SetGain(string serial, string product, Gain gain)
        {
            // The whole Gain object is sent in one call.
            EMC.SetGain(serial, product, gain);
        }

        /// <summary>ゲイン値の定義対応情報を取得する。</summary>
        public FunctionSupport IsGainDefinitionSupported(string serial, string product)
        {
            return EMC.IsGainDefinitionSupported(serial, product);
        }

        /// <summary>ゲイン値の定義の詳細を取得する。</summary>
        public IReadOnlyCollection<GainDefinition> GetGainDefinitions(string serial, string product)
        {
            // The gain definitions are returned as a read-only collection. Support is checked
            // separately through IsGainDefinitionSupported.
            return EMC.GetGainDefinitions(serial, product);
        }

        /// <summary>EcoView対応情報を取得する。</summary>
        public FunctionSupport IsAutoEcoViewSupported(string serial, string product)
        {
            return EMC.IsAutoEcoViewSupported(serial, product);
        }

        /// <summary>EcoViewの有効/無効を取得する。</summary>
        public bool GetAutoEcoView(string serial, string product)
        {
            // The on/off state is a bool, separate from the detailed settings read by
            // GetAutoEcoViewSettings.
            return EMC.GetAutoEcoView(serial, product);
        }

        /// <summary>EcoViewの有効/無効を設定する。</summary>
        public void SetAutoEcoView(string serial, string product, bool enabled)
        {
            EMC.SetAutoEcoView(serial, product, enabled);
        }

        /// <summary>EcoView対応情報を取得する。</summary>
        public FunctionSupport IsAutoEcoViewSettingsSupported(string serial, string product)
        {
            return EMC.IsAutoEcoViewSettingsSupported(serial, product);
        }

        /// <summary>EcoViewの設定を取得する。</summary>
        public AutoEcoViewSettings GetAutoEcoViewSettings(string serial, string product)
        {
            // The V1 settings type has its own support check. The V2 variant below uses a
            // different type and a different check.
            return EMC.GetAutoEcoViewSettings(serial, product);
        }

        /// <summary>EcoViewの設定をセットする。</summary>
        public void SetAutoEcoViewSettings(string serial, string product, AutoEcoViewSettings settings)
        {
            EMC.SetAutoEcoViewSettings(serial, product, settings);
        }

        /// <summary>EcoViewの設定V2対応情報を取得する。</summary>
        public FunctionSupport IsAutoEcoViewSettingsV2Supported(string serial, string product)
        {
            return EMC.IsAutoEcoViewSettingsV2Supported(serial, product);
        }

        /// <summary>EcoViewの設定V2を取得する。</summary>
        public AutoEcoViewSettingsV2 GetAutoEcoViewSettingsV2(string serial, string product)
        {
            // The V2 settings use AutoEcoViewSettingsV2 and are checked with
            // IsAutoEcoViewSettingsV2Supported, independently of V1.
            return EMC.GetAutoEcoViewSettingsV2(serial, product);
        }

        /// <summary>EcoViewの設定V2をセットする。</summary>
        public void SetAutoEcoViewSettingsV2(string serial, string product, AutoEcoViewSettingsV2 settings)
        {
            EMC.SetAutoEcoViewSettingsV2(serial, product, settings);
        }

        /// <summary>EcoView Optimizer対応情報を取得する。</summary>
        public FunctionSupport IsEcoViewOptimizerSupported(string serial, string product)
        {
            return EMC.IsEcoViewOptimizerSupported(serial, product);
        }

        /// <summary>EcoView Optimizerの有効/無効を取得する。</summary>
        public bool GetEcoViewOptimizer(string serial, string product)
        {
            // The on/off setting is a bool, distinct from the status bool returned by
            // GetEcoViewOptimizerStatus.
            return EMC.GetEcoViewOptimizer(serial, product);
        }

        /// <summary>EcoView Optimizerの有効/無効を設定する。</summary>
        public void SetEcoViewOptimizer(string serial, string product, bool enabled)
        {
            EMC.SetEcoViewOptimizer(serial, product, enabled);
        }

        /// <summary>画面の明るさ状態を表すEcoView Optimizerのステータスを取得する。</summary>
        public bool GetEcoViewOptimizerStatus(string serial, string product)
        {
            // This reads a status flag, not the enable setting read by GetEcoViewOptimizer.
            return EMC.GetEcoViewOptimizerStatus(serial, product);
        }

        /// <summary>EcoView Sense対応情報を取得する。</summary>
        public FunctionSupport IsEcoViewSenseSupported(string serial, string product)
        {
            return EMC.IsEcoViewSenseSupported(serial, product);
        }

        /// <summary>EcoView Senseの有効/無効を取得する。</summary>
        public bool GetEcoViewSense(string serial, string product)
        {
            return EMC.GetEcoViewSense(serial, product);
        }

        /// <summary>EcoView Senseの有効/無効をセットする。</summary>
        public void SetEcoViewSense(string serial, string product, bool value)
        {
            EMC.SetEcoViewSense(serial, product, value);
        }

        /// <summary>音量調整対応情報を取得する。</summary>
        public FunctionSupport IsAudioVolumeSupporetd(string serial, string product)
        {
            // The member name has the same spelling as the library member it forwards to. It also
            // implements the IEmcService member of that name, so renaming it means changing the
            // interface too.
            return EMC.IsAudioVolumeSupporetd(serial, product);
        }

        /// <summary>音量を取得する。</summary>
        public uint GetAudioVolume(string serial, string product)
        {
            return EMC.GetAudioVolume(serial, product);
        }

        /// <summary>音量をセットする。</summary>
        public void SetAudioVolume(string serial, string product, uint value)
        {
            EMC.SetAudioVolume(serial, product, value);
        }

        /// <summary>電源対応情報を取得する。</summary>
        public FunctionSupport IsPowerSupported(string serial, string product)
        {
            return EMC.IsPowerSupported(serial, product);
        }

        /// <summary>電源状態を取得する。</summary>
        public bool GetPower(string serial, string product)
        {
            // The power state is reported as a bool.
            return EMC.GetPower(serial, product);
        }

        /// <summary>電源状態を設定する。</summary>
        public void SetPower(string serial, string product, bool value)
        {
            // The bool is forwarded unchanged.
            EMC.SetPower(serial, product, value);
        }

        /// <summary>パワーセーブ対応情報を取得する。</summary>
        public FunctionSupport IsPowerSaveSettingSupported(string serial, string product)
        {
            return EMC.IsPowerSaveSettingSupported(serial, product);
        }

        /// <summary>パワーセーブの有効/無効を取得する。</summary>
        public bool GetPowerSaveSetting(string serial, string product)
        {
            return EMC.GetPowerSaveSetting(serial, product);
        }

        /// <summary>パワーセーブの有効/無効を設定する。</summary>
        public void SetPowerSaveSetting(string serial, string product, bool value)
        {
            EMC.SetPowerSaveSetting(serial, product, value);
        }

        /// <summary>互換モード対応情報を取得する。</summary>
        public FunctionSupport IsCompatibilityModeSupported(string serial, string product)
        {
            return EMC.IsCompatibilityModeSupported(serial, product);
        }

        /// <summary>互換モードの有効/無効を取得する。</summary>
        public bool GetCompatibilityMode(string serial, string product)
        {
            return EMC.GetCompatibilityMode(serial, product);
        }

        /// <summary>互換モードの有効/無効を設定する。</summary>
        public void SetCompatibilityMode(string serial, string product, bool value)
        {
            EMC.SetCompatibilityMode(serial, product, value);
        }

        /// <summary>USBポートの給電対応情報を取得する。</summary>
        public FunctionSupport IsUSBPowerDeliveryTypeSupported(string serial, string product)
        {
            return EMC.IsUSBPowerDeliveryTypeSupported(serial, product);
        }

        /// <summary>USBポートの給電設定状態を取得する。</summary>
        public USBPowerDelivery GetUSBPowerDeliveryType(string serial, string product)
        {
            // Only a getter and a support query exist here for USB power delivery. The
            // USBPowerDelivery value is returned unchanged.
            return EMC.GetUSBPowerDeliveryType(serial, product);
        }

        /// <summary>リモコンインジケータ転送(OSDの表示)をおこなう。</summary>
        public KeyLockState ShowIndicatorOSD(string serial, string product)
        {
            // This returns a KeyLockState, the same type HideIndicatorOSD takes, so a caller can
            // keep the value from this call and pass it to the hide call.
            return EMC.ShowIndicatorOSD(serial, product);
        }

        /// <summary>リモコンインジケータ転送(OSDの非表示)をおこなう。</summary>
        public void HideIndicatorOSD(string serial, string product, KeyLockState key_lock_state)
        {
            // The key_lock_state argument is handed to the library unchanged, typically the value
            // obtained from ShowIndicatorOSD.
            EMC.HideIndicatorOSD(serial, product, key_lock_state);
        }

        /// <summary>キーロック対応情報を取得する。</summary>
        public FunctionSupport IsKeyLockSupported(string serial, string product)
        {
            return EMC.IsKeyLockSupported(serial, product);
        }

        /// <summary>キーロック状態を取得する。</summary>
        public KeyLockState GetKeyLockState(string serial, string product)
        {
            // This returns the same KeyLockState type used by the indicator OSD pair.
            return EMC.GetKeyLockState(serial, product);
        }

        /// <summary>キーロックを行う。</summary>
        public void SetKeyLockState(string serial, string product, KeyLockState state)
        {
            // The requested state is passed through without a support check.
            EMC.SetKeyLockState(serial, product, state);
        }

        /// <summary>FactoryPanelLuminance対応情報を取得する。</summary>
        public FunctionSupport IsFactoryPanelLuminanceSupported(string serial, string product)
        {
            return EMC.IsFactoryPanelLuminanceSupported(serial, product);
        }

        /// <summary>FactoryPanelLuminanceを取得する。</summary>
        public FactoryPanelLuminance GetFactoryPanelLuminance(string serial, string product)
        {
            // The FactoryPanelLuminance object is returned as the library creates it.
            return EMC.GetFactoryPanelLuminance(serial, product);
        }

        #region 便利メソッド

        /// <summary> 入力端子の表記名を取得する </summary>
        public string GetPortName(string serial, string product, InputPort port)
        {
            // This returns the display name for one port. GetPortNames below does the same for
            // several ports in one call.
            return EMC.GetPortName(serial, product, port);
        }

        /// <summary> 入力端子の表記名を一括取得する </summary>
        public IEnumerable<(InputPort Port, string Name)> GetPortNames(string serial, string product, IEnumerable<InputPort> ports)
        {
            // Only the ports passed in are queried. MonitorDataCollector passes every InputPort
            // value and turns the returned pairs into a dictionary.
            return EMC.GetPortNames(serial, product, ports);
        }

        /// <summary> 輝度値の補正種別を取得する </summary>
        public BrightnessCurveType GetBrightnessCurveType(string serial, string product)
        {
            // MonitorDataCollector maps Linear and GammaCurve to its own MeasureType and maps any
            // other value to Unknown.
            return EMC.GetBrightnessCurveType(serial, product);
        }

        /// <summary> バックライト値(％)と測定器で測定した輝度値([cd/m²])の対応リストの対応情報を取得する </summary>
        public FunctionSupport IsBrightnessTableSupported(string serial, string product)
        {
            // MonitorDataCollector skips a monitor unless this returns FunctionSupport.Available.
            return EMC.IsBrightnessTableSupported(serial, product);
        }

        /// <summary> バックライト値(％)と測定器で測定した輝度値([cd/m²])の対応リストを取得する </summary>
        public Dictionary<uint, double> GetBrightnessTable(string serial, string product)
        {
            // The keys are backlight values in percent and the values are measured luminance in
            // cd/m². MonitorDataCollector stores the table as its "normal" measurement.
            return EMC.GetBrightnessTable(serial, product);
        }

        /// <summary>2画面表示がサポートするレイアウトを取得する。</summary>
        public SplitDisplayLayout GetSupportedSplitDisplayLayout(string serial, string product, SplitDisplayMode mode)
        {
            // MonitorDataCollector treats a layout of 0 as a single screen, and an EmcException
            // from this call as a single screen too.
            return EMC.GetSupportedSplitDisplayLayout(serial, product, mode);
        }

        /// <summary>すべての 2 画面表示モードに対し 2 画面表示がサポートするレイアウトを取得する。</summary>
        public Dictionary<SplitDisplayMode, SplitDisplayLayout> GetSupportedSplitDisplayLayouts(string serial, string product)
        {
            // This returns a layout for every split display mode, keyed by mode, instead of one
            // call per mode.
            return EMC.GetSupportedSplitDisplayLayouts(serial, product);
        }

        /// <summary>2画面表示の機能設定の対応情報を取得する。</summary>
        public FunctionSupport IsSplitDisplaySettingsSupported(string serial, string product)
        {
            return EMC.IsSplitDisplaySettingsSupported(serial, product);
        }

        /// <summary>2画面表示の機能設定情報を取得する。</summary>
        public (SplitDisplaySettings Settings, IEnumerable<InputPort> Ports) GetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode)
        {
            // This returns the settings together with their ports as a tuple, the same pair that
            // the SplitDisplayLayoutDetail record holds.
            return EMC.GetSplitDisplaySettings(serial, product, mode);
        }

        /// <summary>2画面表示の機能設定情報を変更する。</summary>
        public void SetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode, SplitDisplaySettings settings, IEnumerable<InputPort> ports)
        {
            // The mode selects which configuration is changed. The settings and ports are passed
            // as separate arguments.
            EMC.SetSplitDisplaySettings(serial, product, mode, settings, ports);
        }

        /// <summary>色補正モード機能対応情報を取得する。</summary>
        public bool IsSupportedFCFunction(string serial, string product, FineContrast fcMode, FCFunction fcFunc)
        {
            // This checks one FCFunction for one FineContrast mode and returns a bool, not a
            // FunctionSupport value.
            return EMC.IsSupportedFCFunction(serial, product, fcMode, fcFunc);
        }

        #endregion
    }
}
