using ScreenInStyle.AppSettings.Capability;
using static ZenlaLio.Emc;

namespace ScreenInStyle.MonitorManagement;

/// <summary>
/// オートエコーの個別情報を表すインターフェイス。
/// </summary>
public interface AutoEcoViewDetailSettings
{
    /// <summary>
    /// オートエコーの種類列挙型の値を取得します。
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    AutoEcoViewType Type { get; }
}

/// <summary>
/// オートエコーの種類の列挙型
/// </summary>
public enum AutoEcoViewType
{
    /// <summary>
    /// 不明またはサポート外
    /// </summary>
    Unknown,
    /// <summary>
    /// 3点のオートエコービュー
    /// </summary>
    T_3Points,
    /// <summary>
    /// 新しいオートエコービュー
    /// </summary>
    Version2
}

/// <summary>
/// オプションの条件状態の列挙型
/// </summary>
public enum Condition
{
    /// <summary>
    /// オフ
    /// </summary>
    Off = 0,
    /// <summary>
    /// オン
    /// </summary>
    On
}

/// <summary>
/// カラー設定用モードの列挙型
/// </summary>
public enum ColorParams
{
    /// <summary>
    /// 明るさ
    /// </summary>
    Brightness,
    /// <summary>
    /// コントラスト
    /// </summary>
    Contrast,
    /// <summary>
    /// 色温度
    /// </summary>
    ColorTemperature,
    /// <summary>
    /// ガンマ
    /// </summary>
    Gamma,
    /// <summary>
    /// 彩度
    /// </summary>
    Saturation,
    /// <summary>
    /// 色相
    /// </summary>
    Hue,
    /// <summary>
    /// 明るさの増幅率
    /// </summary>
    Gain,
    /// <summary>
    /// 外部(EX)コントラスト設定
    /// </summary>
    EXContrast,
    /// <summary>
    /// シャープネス
    /// </summary>
    Sharpness,
    /// <summary>
    /// 黒レベル
    /// </summary>
    BlackLevel,
    /// <summary>
    /// 6軸色調調整
    /// </summary>
    SixColorAdjustment,
    /// <summary>
    /// リセット
    /// </summary>
    Reset
}

/// <summary>
/// EIZO製モニタの機能を定義をするインターフェイス
/// </summary>
/// <remarks>
/// <para>オプションのプロパティは本インタフェースに準拠する機種は必ずサポートしているプロパティです。</para>
/// </remarks> 
public interface IEvsatorMonitor : IMonitor, IGeneralMonitor
{
    /// <summary>
    /// 入力ポートの機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsInputPortSupported { get; }
    /// <summary>
    /// 入力ポートを取得または設定します。
    /// </summary>
    InputPort InputPort { get; set; }

    /// <summary>
    /// SplitDisplayModeの機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsSplitDisplayModeSupported { get; }
    /// <summary>
    /// 分割表示モードを取得または設定します。
    /// </summary>
    SplitDisplayMode SplitDisplayMode { get; set; }

    /// <summary>
    /// ホールウィンドウを制御できるかどうかを示す値を取得します。
    /// </summary>
    bool IsWholeWindowColorSettingSupported { get; }
    /// <summary>
    /// ホールウィンドウを制御できる状態にあるかどうかを取得または設定します。
    /// </summary>
    Condition WholeWindowColorSetting { get; set; }

    /// <summary>
    /// フレーム設定機能がサポートされているかどうかを示す値を取得します。
    /// </summary>
    bool IsActiveWindowSupported { get; }
    /// <summary>
    /// フレーム設定オプションの値を取得または設定します。
    /// </summary>
    EVActiveWindow ActiveWindow { get; set; }

    /// <summary>
    /// 分割表示の詳細設定がサポートされているかどうかを示す値を取得します。
    /// </summary>
    bool IsSplitDisplaySettingsSupported { get; }
    /// <summary>
    /// 指定した分割表示モードのレイアウト情報を取得します。
    /// </summary>
    /// <param name="split_mode">分割表示モード</param>
    /// <returns>指定した分割表示モードのレイアウト情報</returns>
    SplitDisplayLayoutDetail GetSplitDisplaySettings(SplitDisplayMode split_mode);
    /// <summary>
    /// 指定した分割表示モードに対応した分割表示レイアウトを設定します。
    /// </summary>
    /// <param name="split_mode">分割表示モード</param>
    /// <param name="layout">レイアウト詳細情報</param>
    void SetSplitDisplaySettings(SplitDisplayMode split_mode, SplitDisplayLayoutDetail layout);

    /// <summary>
    /// 表示モードで実装している分割表示モードのレイアウト情報のリストを取得します。
    /// </summary>
    IReadOnlyDictionary<SplitDisplayMode, SplitDisplayLayout> AvailableSplitDisplayLayouts { get; }

    /// <summary>
    /// FineContrastの機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsFineContrastSupported { get; }
    /// <summary>
    /// ColorモードのFineContrast情報を設定または取得します。
    /// </summary>
    /// <remarks>
    /// FineContrastの指定しているプロパティです。
    /// Enumはパラメータ階層をフラット化した階層にしています。
    /// </remarks>
    FineContrast FineContrast { get; set; }

    /// <summary>
    /// 本インスタンスが対応しているFineContrast情報のリストを取得します。
    /// </summary>
    IReadOnlyCollection<FineContrast> AvailableFineContrasts { get; }
    /// <summary>
    /// 本インスタンスが対応しているFineContrast情報を取得します。
    /// </summary>
    IReadOnlyDictionary<FineContrast, FineContrastInformation> FineContrastInformation { get; }

    /// <summary>
    /// 輝度の変更機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsBrightnessSupported { get; }
    /// <summary>
    /// ステップ値による輝度を設定もしくはその取得します。
    /// </summary>
    uint Brightness { get; set; }
    /// <summary>
    /// Brightnessの最小値、最大値を取得します。
    /// </summary>
    /// <returns>Brightnessの最小値、最大値の配列</returns>
    (uint Min, uint Max) BrightnessRange { get; }
    /// <summary>
    /// パーセント表示の輝度を設定もしくはその取得します。
    /// </summary>
    double BrightnessPercentage { get; set; }

    /// <summary>
    /// コントラストの変更機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsContrastSupported { get; }
    /// <summary>
    /// ステップ値によるコントラストを設定もしくはその取得します。
    /// </summary>
    uint Contrast { get; set; }
    /// <summary>
    /// Contarsetの最小値、最大値、ステップの範囲を取得します。
    /// </summary>
    /// <returns>Contrastの最小値、最大値、ステップの配列</returns>
    (uint Min, uint Max, uint Step) ContrastRangeForStep { get; }
    /// <summary>
    /// パーセント表示のコントラストを設定もしくはその取得します。
    /// </summary>
    double ContrastPercentage { get; set; }

    /// <summary>
    /// 色温度設定機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsColorTemperatureSupported { get; }
    /// <summary>
    /// 色温度設定を設定または取得します。
    /// </summary>
    /// <remarks>
    /// 設定値は5000から11000です。
    /// </remarks>
    uint ColorTemperature { get; set; }

    /// <summary>
    /// ガンマ表示機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsGammaSupported { get; }
    /// <summary>
    /// 利用可能なガンマをリストで取得します。
    /// </summary>
    IReadOnlyCollection<double> AvailableGammas { get; }
    /// <summary>
    /// ガンマ設定を設定または取得します。
    /// </summary>
    /// <remarks>
    /// 設定可能な値はAvailableGammasから1個取得した値です。
    /// </remarks>
    double Gamma { get; set; }

    /// <summary>
    /// ゲイン設定機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsGainSupported { get; }
    /// <summary>
    /// 利用可能な色強度（ゲイン）の範囲の配列を取得します。
    /// </summary>
    (int Min, int Max) GainRange { get; }
    /// <summary>
    /// 色強度（ゲイン）を設定または取得します。
    /// </summary>
    Gain Gain { get; set; }
    /// <summary>
    /// ゲイン設定のRGB値の定義のリストを取得します。
    /// </summary>
    IReadOnlyCollection<GainDefinition> GainDefinitions { get; }

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能がサポートされているかどうかを示します
    /// </summary>
    bool IsAutoEcoViewSupported { get; }
    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能のオン・オフを設定または取得します。
    /// </summary>
    Condition AutoEcoView { get; set; }
    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の種類
    /// </summary>
    AutoEcoViewType AutoEcoViewType { get; }

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定がサポートされているかどうかを示します。
    /// </summary>
    bool IsAutoEcoViewSettingsSupported { get; }
    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定を設定または取得します。
    /// </summary>
    AutoEcoViewDetailSettings AutoEcoViewSettings { get; set; }

    /// <summary>
    /// カラーモードが指定のモードの実装で周囲の明るさに合わせて画面を調整する機能がサポートされているかどうかを示す値です。
    /// </summary>
    /// <param name="mode">カラーモード指定</param>
    /// <returns>指定のカラーモードをサポートしているかどうかを示す値</returns>
    bool IsAutoEcoViewAdjustable(FineContrast mode);

    /// <summary>
    /// 周囲の色に最適化された画面にする機能がサポートされているかどうかを示す値を取得します。
    /// </summary>
    bool IsEcoViewOptimizerSupported { get; }
    /// <summary>
    /// 周囲の色に最適化された画面にする機能のオン・オフを設定または取得します。
    /// </summary>
    Condition EcoViewOptimizer { get; set; }

    /// <summary>
    /// 周囲の色に最適化された画面にする機能の状態が操作可能であるかどうかを示す値を取得します。
    /// </summary>
    bool IsEcoViewOptimizerAdjustable { get; }

    /// <summary>
    /// 対象物の有無に合わせて画面を調整する機能がサポートされているかどうかを示す値を取得します。
    /// </summary>
    bool IsEcoViewSenseSupported { get; }
    /// <summary>
    /// 対象物の有無に合わせて画面を調整する機能のオンオフを設定または取得します。
    /// </summary>
    /// <remarks>
    /// Enumはパラメータ階層をフラット化した階層にしています。
    /// </remarks>
    Condition EcoViewSense { get; set; }

    /// <summary>
    /// 出力音量の変更機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsVolumeSupported { get; }
    /// <summary>
    /// 出力音量を設定もしくはその取得します。
    /// </summary>
    /// <remarks>
    /// setterはサポート外なら変更は失敗します。ただしUIでは300%かどうかを確認してから、設定を行ってください。
    /// </remarks>
    uint Volume { get; set; }

    /// <summary>
    /// 電源オン・オフの機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsPowerSupported { get; }
    /// <summary>
    /// 電源の状態を設定もしくはその取得を行います。
    /// </summary>
    Condition Power { get; set; }

    /// <summary>
    /// 省電力の機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsPowerSaveSupported { get; }
    /// <summary>
    /// 省電力の状態を設定する設定もしくはその取得を行います。
    /// </summary>
    Condition PowerSave { get; set; }

    /// <summary>
    /// USB PD(Power Delivery)の機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsPowerDeliveryTypeSupported { get; }
    /// <summary>
    /// USB PD(Power Delivery)タイプ
    /// </summary>
    /// <remarks>
    /// モニタ毎に実装が異なるので、機種リストを参照してください。
    /// 戻り値がnullの時は機能未サポートです。
    /// </remarks>
    USBPowerDeliveryType? PowerDeliveryType { get; }

    /// <summary>
    /// 互換モードの機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsCompatibilityModeSupported { get; }
    /// <summary>
    /// 互換モードの状態を設定もしくはその取得を行います。
    /// </summary>
    Condition CompatibilityMode { get; set; }

    /// <summary>
    /// モニタの操作のロックの状態を示します。
    /// </summary>
    bool IsKeyLocked { get; }

    /// <summary>
    /// パネルの基準値、プリセットのモード値を変更の機能がサポートされているかどうかを示します。
    /// </summary>
    bool IsFactoryPanelLuminanceSupported { get; }
    /// <summary>
    /// パネルの基準値、プリセットのモード値を取得を行います。
    /// </summary>
    FactoryPanelLuminance FactoryPanelLuminance { get; }

    /// <summary>
    /// モニタ機能を得る
    /// </summary>
    /// <returns>モニタ機能</returns>
    MonitorCapability MonitorCapability { get; }

    /// <summary>
    /// 現在バックライト制御値(gain)から推定できる表示可能な最大輝度(cd/m2)値を取得する
    /// </summary>
    double MaxCandelaForCurrentGain { get; }

    /// <summary>
    /// 電源ONの状態かつ、シグナルステートが不明でないことを示す値を取得します（内部処理のため公開）
    /// </summary>
    bool IsPowerOnAndSignalNotUnknown { get; }

    /// <summary>
    /// USBウィンドウが設定可能かどうかを示す値を取得します。
    /// </summary>
    bool IsSplitDisplaySettingsUsbWindowSupported { get; }

    /// <summary>
    /// 指定のカラーモードの設定をサポートしているかどうかを示す値を取得します。
    /// </summary>
    /// <param name="mode">カラーモード</param>
    /// <returns>指定のカラーモードをサポートしているかどうかを示す値</returns>
    bool IsColorModeSupported(FineContrast mode);

    /// <summary>
    /// 指定した項目パラメータが、指定したカラーモードで調整をサポートしているかどうかを示す値を取得します。
    /// </summary>
    /// <param name="mode">カラーモード</param>
    /// <param name="param">項目パラメータ</param>
    /// <returns>指定した項目パラメータが、指定したカラーモードで調整をサポートしているかどうかを示す値</returns>
    bool IsColorParamAdjustable(FineContrast mode, ColorParams param);

    /// <summary>
    /// 指定したパラメータを保存し対象モードの設定は終了します。
    /// </summary>
    /// <param name="parameter">保存パラメータ</param>
    void Save(SaveParameter parameter);

    /// <summary>
    /// 指定したパラメータを工場出荷時の値に戻します。
    /// </summary>
    /// <param name="parameter">リセットパラメータ</param>
    void Reset(ResetParameter parameter);

    /// <summary>
    /// モニタ本体のボタンを無効にして入力ポートやEV値の変更をしているなどの特別な情報の表示を指示をする
    /// </summary>
    void ShowSpecialInformation();

    /// <summary>
    /// モニタ本体のボタンを有効にして入力ポートやEV値の変更をしているなどの特別な情報の表示を中止を指示をする
    /// </summary>
    void HideSpecialInformation();

    /// <summary>
    /// モニタ本体のボタンを有効にして表示するOSDの非表示を指示をする
    /// </summary>
    void HideOSD();

    /// <summary>
    /// モニタの機能を利用するのに必要なセットアップを行います。
    /// </summary>
    /// <param name="skip_compatibility_mode">
    /// 互換機能対象のモニタで互換機能をスキップするかどうかを示す値。
    /// </param>
    /// <exception cref="InvalidOperationException">モニタが非EIZO製品のとき</exception>
    void SetupMonitor(bool skip_compatibility_mode);
}
