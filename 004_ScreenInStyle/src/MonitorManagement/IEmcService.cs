#nullable enable

using static ZenlaLio.Emc;
using Microsoft.Extensions.Logging;
using ScreenInStyle.AppSettings.Capability;

namespace ScreenInStyle.MonitorManagement;

/// <summary>
/// EIZOの機能を実装するインターフェイス
/// </summary>
/// <remarks>
/// サポート有無があるときはトライエラーパターンでインスタンスを生成し、
/// そのインスタンスが実装しているインターフェイスはサポートありとして判断するのを推奨します。
/// </remarks>
public interface IEmcService
{
    /// <summary>
    /// EIZOの機能構築のログ出力先を指定する
    /// </summary>
    /// <param name="logger">マルチスレッドセーフではないので注意</param>
    void SetLogger(ILogger logger);

    /// <summary>
    /// マルチスレッドセーフではないので注意
    /// </summary>
    void SetThreadUnsafeOption(bool disable_thread_safety);

    /// <summary>
    /// EIZO制御コマンド実行インタフェースのバージョンを取得します。
    /// </summary>
    /// <returns>バージョン</returns>
    uint Version();

    /// <summary>
    /// 通信路を検索し、該当製品が見つかった数を返します。
    /// </summary>
    /// <param name="pass">通信路情報</param>
    /// <param name="pass_size">通信路情報構造体のサイズ</param>
    /// <returns>見つかった対象製品の数</returns>
    uint CtrlFind(EmCtrlCommunicationPass pass, uint pass_size);

    /// <summary>
    /// 通信路の検索を行った際に確保した全てのリソースを開放します。
    /// </summary>
    void CtrlRelease();

    /// <summary>
    /// 機器情報取得用の製品情報を取得
    /// </summary>
    /// <param name="index">製品情報（構造体）配列の添字</param>
    /// <returns>機器シリアル番号と製品コードのタプル</returns>
    (string Serial, string Product) GetSerialProduct(uint index);

    /// <summary>
    /// 現在の表示状態で操作可能な入力信号制御パラメータのうち全ての入力パラメータを保存し対象モードの設定は終了する。
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="parameter">保存するパラメータの指定情報</param>
    void Save(string serial, string product, SaveParameter parameter);

    /// <summary>
    /// 選択したパラメータの値を、工場出荷時のデフォルト値に戻す
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="parameter">初期化するパラメータの指定情報</param>
    void Reset(string serial, string product, ResetParameter parameter);

    /// <summary>
    /// 入力端子選択機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>入力端子選択機能のサポート状態</returns>
    FunctionSupport IsInputPortSupported(string serial, string product);

    /// <summary>
    /// 入力端子選択機能の現在の設定入力端子を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>入力端子選択機能の現在の設定入力端子</returns>
    InputPort GetInputPort(string serial, string product);

    /// <summary>
    /// 入力端子選択機能で使用する入力端子を指定する
    ///   指定した入力端子に入力信号があるかどうかは、IsInputSignalModeSupportedを参照してください。
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="port">設定入力端子</param>
    void SetInputPort(string serial, string product, InputPort port);

    /// <summary>
    /// 入力信号処理状態が取得可能であるかをを確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>入力信号処理状態のサポート状態</returns>
    FunctionSupport IsInputSignalModeSupported(string serial, string product);

    /// <summary>
    /// 入力端子毎の入力信号処理状態を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>入腕端子毎の入力信号処理状態</returns>
    InputSignalMode GetInputSignalMode(string serial, string product);

    /// <summary>
    /// 分割表示モード機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>分割表示モード機能のサポート状態</returns>
    FunctionSupport IsSplitDisplayModeSupported(string serial, string product);

    /// <summary>
    /// 分割表示モードを取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>分割表示モード</returns>
    /// <remarks>SetInputPortの結果も反映する。</remarks>
    SplitDisplayMode GetSplitDisplayMode(string serial, string product);

    /// <summary>
    /// 分割表示モードを設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    void SetSplitDisplayMode(string serial, string product, SplitDisplayMode value);

    /// <summary>
    /// ホールウィンドウの設定機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>ホールウィンドウの設定機能のサポート状態</returns>
    FunctionSupport IsEnableWholeWindowColorSettingSupported(string serial, string product);

    /// <summary>
    /// ホールウィンドウを制御できる状態か確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>ホールウィンドウの設定状態</returns>
    bool GetEnableWholeWindowColorSetting(string serial, string product);

    /// <summary>
    /// ホールウィンドウを制御できる状態にする
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    void SetEnableWholeWindowColorSetting(string serial, string product, bool enabled);

    /// <summary>
    /// フレーム機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>フレーム機能のサポート状態</returns>
    FunctionSupport IsEVActiveWindowSupported(string serial, string product);

    /// <summary>
    /// フレームの状態を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>フレームの状態</returns>
    EVActiveWindow GetEVActiveWindow(string serial, string product);

    /// <summary>
    /// フレームの状態を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="window">フレームの状態</param>
    void SetEVActiveWindow(string serial, string product, EVActiveWindow window);

    /// <summary>
    /// 表示モードでサポートしているSplitDisplaySettings情報にUSBウィンドウの実装が含まれているかどうかを確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    bool GetSupportedSplitDisplaySettingsUSBWindow(string serial, string product);

    //-----------------------------------------------

    /// <summary>
    /// モニター本体の表示調整モード機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>表示調整モード機能のサポート状態</returns>
    FunctionSupport IsFineContrastSupported(string serial, string product);

    /// <summary>
    /// 対応する表示調整モード情報を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>対応する表示調整モード情報</returns>
    IReadOnlyCollection<FineContrast> GetAvailableFineContrasts(string serial, string product);

    /// <summary>
    /// 指定した表示調整モードの詳細情報を取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="mode">表示調整モード</param>
    /// <returns>指定した表示調整モードの詳細情報</returns>
    FineContrastInformation GetFCInformation(string serial, string product, FineContrast mode);

    /// <summary>
    /// 実装している全ての表示調整モードの詳細情報を取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>対応する表示調整モードの詳細情報の配列</returns>
    Dictionary<FineContrast, FineContrastInformation> GetAllFCInformation(string serial, string product);

    /// <summary>
    /// 表示調整モードを取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>表示調整モードの設定情報</returns>
    FineContrast GetFineContrast(string serial, string product);

    /// <summary>
    /// 表示調整モードを変更
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="mode">表示調整モードの設定情報</param>
    void SetFineContrast(string serial, string product, FineContrast mode);

    /// <summary>
    /// 現在の表示レベルから明るさを調整するか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>明るさ調整機能のサポート状態</returns>
    FunctionSupport IsBrightnessSupported(string serial, string product);

    /// <summary>
    /// ステップ値による明るさ（ブライトネス）を取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>取得できる明るさ(cd/m2)</returns>
    uint GetBrightnessForStep(string serial, string product);

    /// <summary>
    /// ステップ値による明るさ（ブライトネス）を変更
    /// </summary>
    /// <remarks>
    /// Type Dではこれが設定可能な最小値、最大値になります。
    /// </remarks>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">設定する明るさ(cd/m2)</param>
    void SetBrightnessForStep(string serial, string product, uint value);

    /// <summary>
    /// パーセント表示の明るさ（ブライトネス）を取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>取得できるパーセント表示の明るさ</returns>
    double GetBrightnessForPercentage(string serial, string product);

    /// <summary>
    /// パーセント表示の明るさ（ブライトネス）を設定
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">明るさ</param>
    void SetBrightnessForPercentage(string serial, string product, double value);

    /// <summary>
    /// 現在の表示レベルからコントラストを調整するか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>コントラスト調整機能のサポート状態</returns>
    FunctionSupport IsContrastSupported(string serial, string product);

    /// <summary>
    /// 有効なコントラスト値の最小値、最大値、ステップを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>取得できるコントラスト値</returns>
    (uint Min, uint Max, uint Step) GetContrastRangeForStep(string serial, string product);

    /// <summary>
    /// ステップ値によるコントラストを取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>取得できるコントラスト値</returns>
    /// <remarks>Type Dではこれが設定可能な最小値、最大値になります。</remarks>
    uint GetContrastForStep(string serial, string product);

    /// <summary>
    /// ステップ値によるコントラストを変更
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="contrast">コントラスト値</param>
    void SetContrastForStep(string serial, string product, uint contrast);

    /// <summary>
    /// パーセント表示のコントラストを取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>コントラスト値</returns>
    double GetContrastForPercentage(string serial, string product);

    /// <summary>
    /// パーセント表示のコントラストを設定
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="contrast">コントラスト</param>
    void SetContrastForPercentage(string serial, string product, double contrast);

    /// <summary>
    /// 色温度設定機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色温度設定機能のサポート状態</returns>
    FunctionSupport IsColorTemperatureSupported(string serial, string product);

    /// <summary>
    /// 色温度設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色温度設定</returns>
    /// <remarks>設定値は5000から11000です。</remarks>
    uint GetColorTemperature(string serial, string product);

    /// <summary>
    /// 色温度設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">色温度設定</param>
    /// <remarks>設定値は5000から11000です。</remarks>
    void SetColorTemperature(string serial, string product, uint value);

    /// <summary>
    /// ガンマ表示機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>ガンマ表示機能のサポート状態</returns>
    FunctionSupport IsGammaSupported(string serial, string product);

    /// <summary>
    /// 利用可能なガンマを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>利用可能なガンマの配列</returns>
    IReadOnlyCollection<double> GetAvailableGamma(string serial, string product);

    /// <summary>
    /// ガンマ設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>ガンマ値</returns>
    double GetGamma(string serial, string product);

    /// <summary>
    /// ガンマ設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">ガンマ値</param>
    void SetGamma(string serial, string product, double value);

    /// <summary>
    /// 色強度（ゲイン）設定機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色強度（ゲイン）設定機能のサポート状態</returns>
    FunctionSupport IsGainSupported(string serial, string product);

    /// <summary>
    /// 利用可能な色強度（ゲイン）の範囲の配列を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>利用可能な色強度（ゲイン）の範囲の配列</returns>
    (int Min, int Max) GetGainRange(string serial, string product);

    /// <summary>
    /// 色強度（ゲイン）設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="selector">色情報のセレクタ</param>
    /// <returns>指定された色情報での色強度（ゲイン）</returns>
    /// <remarks>設定値はSetGainの設定した値に依存するので、絶対値が同じかどうかの比較のみで使った方がいい。</remarks>
    uint GetGain(string serial, string product, RGBSelector selector);

    /// <summary>
    /// 色強度（ゲイン）設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">色強度（ゲイン）</param>
    /// <param name="selector">色情報のセレクタ</param>
    void SetGain(string serial, string product, uint value, RGBSelector selector);

    /// <summary>
    /// 色強度（ゲイン）設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色強度（ゲイン）</returns>
    Gain GetGain(string serial, string product);

    /// <summary>
    /// 色強度（ゲイン）設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="gain">色強度（ゲイン）</param>
    void SetGain(string serial, string product, Gain gain);

    /// <summary>
    /// 色強度（ゲイン）設定のRGB値の定義をサポートが利用できるか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色強度（ゲイン）設定のRGB値の定義のサポート状態</returns>
    FunctionSupport IsGainDefinitionSupported(string serial, string product);

    /// <summary>
    /// 色強度（ゲイン）設定のRGB値の定義のリストを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>色強度（ゲイン）設定のRGB値の定義のリスト</returns>
    IReadOnlyCollection<GainDefinition> GetGainDefinitions(string serial, string product);

    //-----------------------------------------------

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能がサポートされているかどうかを示します
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能のサポート状態</returns>
    FunctionSupport IsAutoEcoViewSupported(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能のオン・オフを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能のオン・オフの値</returns>
    bool GetAutoEcoView(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="enabled">周囲の明るさに合わせて画面を調整する機能のオン・オフの値</param>
    void SetAutoEcoView(string serial, string product, bool enabled);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定がサポートされているかどうかを示します
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能のサポート状態</returns>
    FunctionSupport IsAutoEcoViewSettingsSupported(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能の設定情報</returns>
    AutoEcoViewSettings GetAutoEcoViewSettings(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="settings">周囲の明るさに合わせて画面を調整する機能の設定情報</param>
    void SetAutoEcoViewSettings(string serial, string product, AutoEcoViewSettings settings);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定（Version2）がサポートされているかどうかを示します
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能（Version2）のサポート状態</returns>
    FunctionSupport IsAutoEcoViewSettingsV2Supported(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定(Version2）を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の明るさに合わせて画面を調整する機能の設定（Version2）情報</returns>
    AutoEcoViewSettingsV2 GetAutoEcoViewSettingsV2(string serial, string product);

    /// <summary>
    /// 周囲の明るさに合わせて画面を調整する機能の設定（Version2）を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="settings">周囲の明るさに合わせて画面を調整する機能の設定（Version2）情報</param>
    void SetAutoEcoViewSettingsV2(string serial, string product, AutoEcoViewSettingsV2 settings);

    /// <summary>
    /// 周囲の色に最適化された画面にする機能がサポートされているかどうか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の色に最適化された画面にする機能のサポート状態</returns>
    FunctionSupport IsEcoViewOptimizerSupported(string serial, string product);

    /// <summary>
    /// 周囲の色に最適化された画面にする機能が有効になっているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の色に最適化された画面にする機能（オン・オフ）の値</returns>
    bool GetEcoViewOptimizer(string serial, string product);

    /// <summary>
    /// 周囲の色に最適化された画面にする機能の有効化を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="enabled">周囲の色に最適化された画面にする機能（オン・オフ）の値</param>
    void SetEcoViewOptimizer(string serial, string product, bool enabled);

    /// <summary>
    /// 周囲の色に最適化された画面にする機能が操作できる画面であるか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>周囲の色に最適化された画面にする機能の状態</returns>
    bool GetEcoViewOptimizerStatus(string serial, string product);

    /// <summary>
    /// 対象物の有無に合わせて画面を調整する機能がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>対象物の有無に合わせて画面を調整する機能のサポート状態</returns>
    FunctionSupport IsEcoViewSenseSupported(string serial, string product);

    /// <summary>
    /// 対象物の有無に合わせて画面を調整する機能が有効になっているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>対象物の有無に合わせて画面を調整する機能（オン・オフ）の値</returns>
    bool GetEcoViewSense(string serial, string product);

    /// <summary>
    /// 対象物の有無に合わせて画面を調整する機能の有効化を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">対象物の有無に合わせて画面を調整する機能（オン・オフ）の値</param>
    void SetEcoViewSense(string serial, string product, bool value);

    /// <summary>
    /// 出力音量の設定機能がサポートされているかどうか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>出力音量の設定機能のサポート状態</returns>
    FunctionSupport IsAudioVolumeSupporetd(string serial, string product);

    /// <summary>
    /// 出力音量の値を取得
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>出力音量</returns>
    uint GetAudioVolume(string serial, string product);

    /// <summary>
    /// 出力音量の値を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">出力音量</param>
    void SetAudioVolume(string serial, string product, uint value);

    /// <summary>
    /// 電源オン・オフの機能がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>電源オン・オフの機能のサポート状態</returns>
    FunctionSupport IsPowerSupported(string serial, string product);

    /// <summary>
    /// 電源オン・オフを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>電源オン・オフ（オン・オフ）の値</returns>
    bool GetPower(string serial, string product);

    /// <summary>
    /// 電源オン・オフを設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">電源オン・オフ（オン・オフ）の値</param>
    void SetPower(string serial, string product, bool value);

    /// <summary>
    /// 省電力(内蔵スピーカーのOFF操作)がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>省電力(内蔵スピーカーのOFF操作)のサポート状態</returns>
    FunctionSupport IsPowerSaveSettingSupported(string serial, string product);

    /// <summary>
    /// 省電力(内蔵スピーカーのOFF操作)を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>省電力(内蔵スピーカーのOFF操作)（オン・オフ）の値</returns>
    bool GetPowerSaveSetting(string serial, string product);

    /// <summary>
    /// 省電力(内蔵スピーカーのOFF操作)を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">省電力(内蔵スピーカーのOFF操作)（オン・オフ）の値</param>
    void SetPowerSaveSetting(string serial, string product, bool value);

    /// <summary>
    /// 互換機能がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>互換機能のサポート状態</returns>
    FunctionSupport IsCompatibilityModeSupported(string serial, string product);

    /// <summary>
    /// 互換機能を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>互換機能（オン・オフ）の値</returns>
    bool GetCompatibilityMode(string serial, string product);

    /// <summary>
    /// 互換機能を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="value">互換機能（オン・オフ）の値</param>
    void SetCompatibilityMode(string serial, string product, bool value);

    /// <summary>
    /// USB PD(Power Delivery)機能がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>USB Power Deliveryのサポート状態</returns>
    FunctionSupport IsUSBPowerDeliveryTypeSupported(string serial, string product);

    /// <summary>
    /// USB PD (Power Delivery)を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>USB Power Deliveryの値</returns>
    /// <remarks>機種での実装により戻り値が異なるので、モニタの対応リストを参照してください。</remarks>
    USBPowerDelivery GetUSBPowerDeliveryType(string serial, string product);

    /// <summary>
    /// ロック中に変更しようとした調整メニュー操作キーのいずれかをタッチすると操作可能なキーに対応している指標を表示する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>操作指標状態の値</returns>
    KeyLockState ShowIndicatorOSD(string serial, string product);

    /// <summary>
    /// 全ての非表示を指示する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="key_lock_state">操作指標状態の値</param>
    void HideIndicatorOSD(string serial, string product, KeyLockState key_lock_state);

    /// <summary>
    /// 組込みソフトウェアによる画面表示のオン・オフを制御する機能がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>組込みソフトウェアによる画面表示のオン・オフを制御する機能のサポート状態</returns>
    FunctionSupport IsKeyLockSupported(string serial, string product);

    /// <summary>
    /// 操作の組込みソフトウェアによる画面表示のオン・オフを制御する機能の状態を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>操作の組込みソフトウェアによる画面表示のオン・オフを制御する機能の状態</returns>
    KeyLockState GetKeyLockState(string serial, string product);

    /// <summary>
    /// 操作の組込みソフトウェアによる画面表示のオン・オフを制御する機能の状態を設定する。
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="state">操作の組込みソフトウェアによる画面表示のオン・オフを制御する機能の状態</param>
    void SetKeyLockState(string serial, string product, KeyLockState state);

    /// <summary>
    /// パネルの基準値、プリセットのモード値を変更する機能がサポートされているか
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>パネルの基準値、プリセットのモード値を変更する機能の状態</returns>
    FunctionSupport IsFactoryPanelLuminanceSupported(string serial, string product);

    /// <summary>
    /// パネルの基準値、プリセットのモード値を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>パネルの基準値、プリセットのモード値の値</returns>
    /// <remarks>SetInputPortの結果も反映する。EV値対応でのみ実装されている。</remarks>
    FactoryPanelLuminance GetFactoryPanelLuminance(string serial, string product);

    /// <summary>
    /// 入力端子名を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="port">入力端子</param>
    /// <returns>指定した入力端子の名称。ない場合nullを返す。</returns>
    string GetPortName(string serial, string product, InputPort port);

    /// <summary>
    /// 入力端子名を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="ports">入力端子</param>
    IEnumerable<(InputPort Port, string Name)> GetPortNames(string serial, string product, IEnumerable<InputPort> ports);

    /// <summary>
    /// 輝度特性をカーブで計測したモニタなら<see cref="BrightnessCurveType.Curve"/>、そうでなければ<see cref="BrightnessCurveType.Linear"/>を返します。
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>輝度特性の種類<see cref="BrightnessCurveType"/> </returns>
    BrightnessCurveType GetBrightnessCurveType(string serial, string product);

    /// <summary>
    /// 輝度特性の特異点の計算結果の取得がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>輝度特性の特異点の計算結果の取得のサポート状態</returns>
    FunctionSupport IsBrightnessTableSupported(string serial, string product);

    /// <summary>
    /// 輝度特性がカーブで計測したモニタに対して、32個の特異点（<see cref="ILM_CURVE_SIZE"/>）の計算結果を取得します。
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>get_a[ILM_CURVE_SIZE] = get_fgamma_a(waku[ILM_CURVE_SIZE])の値</returns>
    Dictionary<uint, double> GetBrightnessTable(string serial, string product);

    /// <summary>
    /// 個の送信時の分割表示レイアウトを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="mode">分割表示モード</param>
    /// <returns>１個の送信時の分割表示レイアウト情報</returns>
    SplitDisplayLayout GetSupportedSplitDisplayLayout(string serial, string product, SplitDisplayMode mode);

    /// <summary>
    /// 複数個の送信時の分割表示レイアウトを取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>複数個の送信時の分割表示レイアウト情報</returns>
    Dictionary<SplitDisplayMode, SplitDisplayLayout> GetSupportedSplitDisplayLayouts(string serial, string product);

    /// <summary>
    /// 分割表示の詳細設定がサポートされているか確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <returns>分割表示の詳細設定のサポート状態</returns>
    FunctionSupport IsSplitDisplaySettingsSupported(string serial, string product);

    /// <summary>
    /// 分割表示の詳細設定を取得する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="mode">分割表示モード</param>
    /// <returns>分割表示の詳細設定</returns>
    (SplitDisplaySettings Settings, IEnumerable<InputPort> Ports) GetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode);

    /// <summary>
    /// 分割表示の詳細設定を設定する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="mode">分割表示モード</param>
    /// <param name="settings">分割表示サイズ指定</param>
    /// <param name="ports">分割表示に割り当てる入力ポート</param>
    void SetSplitDisplaySettings(string serial, string product, SplitDisplayMode mode, SplitDisplaySettings settings, IEnumerable<InputPort> ports);

    /// <summary>
    /// 指定した表示調整モードで、指定した機能がサポートされているかどうかを確認する
    /// </summary>
    /// <param name="serial">機器シリアル番号</param>
    /// <param name="product">機器の製品コード</param>
    /// <param name="fcMode">表示調整モード</param>
    /// <param name="fcFunc">確認する機能</param>
    /// <returns>サポートされている場合はtrue</returns>
    bool IsSupportedFCFunction(string serial, string product, FineContrast fcMode, FCFunction fcFunc);
}
