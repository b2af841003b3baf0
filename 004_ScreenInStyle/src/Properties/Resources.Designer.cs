namespace ScreenInStyle.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder が ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScreenInStyle.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string _language {
            get {
                return ResourceManager.GetString("_language", resourceCulture);
            }
        }

        public static string aboutApp {
            get {
                return ResourceManager.GetString("aboutApp", resourceCulture);
            }
        }
        
        public static string add {
            get {
                return ResourceManager.GetString("add", resourceCulture);
            }
        }
        
        public static string adjustScreenResolution {
            get {
                return ResourceManager.GetString("adjustScreenResolution", resourceCulture);
            }
        }
        
        public static string allMonitor {
            get {
                return ResourceManager.GetString("allMonitor", resourceCulture);
            }
        }
        
        public static string allSerialNumber {
            get {
                return ResourceManager.GetString("allSerialNumber", resourceCulture);
            }
        }

        public static string anySerialMonitor {
            get {
                return ResourceManager.GetString("anySerialMonitor", resourceCulture);
            }
        }

        public static string appName {
            get {
                return ResourceManager.GetString("appName", resourceCulture);
            }
        }

        public static string audioEco {
            get {
                return ResourceManager.GetString("audioEco", resourceCulture);
            }
        }

        public static string audioEcoTip {
            get {
                return ResourceManager.GetString("audioEcoTip", resourceCulture);
            }
        }

        public static string autoColorMode {
            get {
                return ResourceManager.GetString("autoColorMode", resourceCulture);
            }
        }

        public static string autoColorModeEnabled {
            get {
                return ResourceManager.GetString("autoColorModeEnabled", resourceCulture);
            }
        }

        public static string autoColorModeTip {
            get {
                return ResourceManager.GetString("autoColorModeTip", resourceCulture);
            }
        }
        
        public static string autoEcoView {
            get {
                return ResourceManager.GetString("autoEcoView", resourceCulture);
            }
        }
        
        public static string autoEcoViewExplanation {
            get {
                return ResourceManager.GetString("autoEcoViewExplanation", resourceCulture);
            }
        }
        
        public static string autoEcoViewSync {
            get {
                return ResourceManager.GetString("autoEcoViewSync", resourceCulture);
            }
        }
        
        public static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }

        public static string brightness {
            get {
                return ResourceManager.GetString("brightness", resourceCulture);
            }
        }
        
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        public static string changeLog {
            get {
                return ResourceManager.GetString("changeLog", resourceCulture);
            }
        }
        
        public static string changeTextSize {
            get {
                return ResourceManager.GetString("changeTextSize", resourceCulture);
            }
        }
        
        public static string checkUpdate {
            get {
                return ResourceManager.GetString("checkUpdate", resourceCulture);
            }
        }
        
        public static string circadian {
            get {
                return ResourceManager.GetString("circadian", resourceCulture);
            }
        }
        
        public static string circadianEnabled {
            get {
                return ResourceManager.GetString("circadianEnabled", resourceCulture);
            }
        }
        
        public static string circadianTip {
            get {
                return ResourceManager.GetString("circadianTip", resourceCulture);
            }
        }
        
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }

        public static string colorAdjust {
            get {
                return ResourceManager.GetString("colorAdjust", resourceCulture);
            }
        }

        public static string colorAdjustTip {
            get {
                return ResourceManager.GetString("colorAdjustTip", resourceCulture);
            }
        }

        public static string colorMode {
            get {
                return ResourceManager.GetString("colorMode", resourceCulture);
            }
        }
        
        public static string colorTemperature {
            get {
                return ResourceManager.GetString("colorTemperature", resourceCulture);
            }
        }

        public static string compatibilityModeConfirmation {
            get {
                return ResourceManager.GetString("compatibilityModeConfirmation", resourceCulture);
            }
        }

        public static string contrast {
            get {
                return ResourceManager.GetString("contrast", resourceCulture);
            }
        }
        
        public static string controlPanelExplanation {
            get {
                return ResourceManager.GetString("controlPanelExplanation", resourceCulture);
            }
        }
        
        public static string currentVersionIs {
            get {
                return ResourceManager.GetString("currentVersionIs", resourceCulture);
            }
        }
        
        public static string custom {
            get {
                return ResourceManager.GetString("custom", resourceCulture);
            }
        }

        public static string customLayoutAddFromPresetTip {
            get {
                return ResourceManager.GetString("customLayoutAddFromPresetTip", resourceCulture);
            }
        }

        public static string customLayoutAddTip {
            get {
                return ResourceManager.GetString("customLayoutAddTip", resourceCulture);
            }
        }

        public static string customLayoutDeleteTip {
            get {
                return ResourceManager.GetString("customLayoutDeleteTip", resourceCulture);
            }
        }

        public static string customLayoutEditTip {
            get {
                return ResourceManager.GetString("customLayoutEditTip", resourceCulture);
            }
        }

        public static string defaultColorModeEnabled {
            get {
                return ResourceManager.GetString("defaultColorModeEnabled", resourceCulture);
            }
        }
        
        public static string desktopShortcutDescription {
            get {
                return ResourceManager.GetString("desktopShortcutDescription", resourceCulture);
            }
        }
        
        public static string desktopShortcutName {
            get {
                return ResourceManager.GetString("desktopShortcutName", resourceCulture);
            }
        }

        public static string disabledMenuTip {
            get {
                return ResourceManager.GetString("disabledMenuTip", resourceCulture);
            }
        }
        
        public static string done {
            get {
                return ResourceManager.GetString("done", resourceCulture);
            }
        }

        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }

        public static string downloadingUpdate {
            get {
                return ResourceManager.GetString("downloadingUpdate", resourceCulture);
            }
        }
        
        public static string ecoViewOptimizer2 {
            get {
                return ResourceManager.GetString("ecoViewOptimizer2", resourceCulture);
            }
        }
        
        public static string ecoViewSense {
            get {
                return ResourceManager.GetString("ecoViewSense", resourceCulture);
            }
        }
        
        public static string ecoViewSenseSync {
            get {
                return ResourceManager.GetString("ecoViewSenseSync", resourceCulture);
            }
        }
        
        public static string enableAutomaticUpdateCheck {
            get {
                return ResourceManager.GetString("enableAutomaticUpdateCheck", resourceCulture);
            }
        }
        
        public static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        
        public static string exitAndInstallUpdate {
            get {
                return ResourceManager.GetString("exitAndInstallUpdate", resourceCulture);
            }
        }
        
        public static string gain {
            get {
                return ResourceManager.GetString("gain", resourceCulture);
            }
        }
        
        public static string gamma {
            get {
                return ResourceManager.GetString("gamma", resourceCulture);
            }
        }
        
        public static string generateLayout {
            get {
                return ResourceManager.GetString("generateLayout", resourceCulture);
            }
        }

        public static string help {
            get {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }

        public static string home {
            get {
                return ResourceManager.GetString("home", resourceCulture);
            }
        }
        
        public static string hotkey {
            get {
                return ResourceManager.GetString("hotkey", resourceCulture);
            }
        }

        public static string hotkeyTitle {
            get {
                return ResourceManager.GetString("hotkeyTitle", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap icon_Screen_InStyle_B {
            get {
                object obj = ResourceManager.GetObject("icon_Screen_InStyle_B", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string identify {
            get {
                return ResourceManager.GetString("identify", resourceCulture);
            }
        }
        
        public static string identifyTip {
            get {
                return ResourceManager.GetString("identifyTip", resourceCulture);
            }
        }
        
        public static string import {
            get {
                return ResourceManager.GetString("import", resourceCulture);
            }
        }

        public static string importConnectionFile {
            get {
                return ResourceManager.GetString("importConnectionFile", resourceCulture);
            }
        }

        public static string info {
            get {
                return ResourceManager.GetString("info", resourceCulture);
            }
        }
        
        public static string inputPort {
            get {
                return ResourceManager.GetString("inputPort", resourceCulture);
            }
        }
        
        public static string inputPortSwitch {
            get {
                return ResourceManager.GetString("inputPortSwitch", resourceCulture);
            }
        }
        
        public static string inputPortSwitchEnabled {
            get {
                return ResourceManager.GetString("inputPortSwitchEnabled", resourceCulture);
            }
        }
        
        public static string inputPortSwitchTip {
            get {
                return ResourceManager.GetString("inputPortSwitchTip", resourceCulture);
            }
        }
        
        public static string install {
            get {
                return ResourceManager.GetString("install", resourceCulture);
            }
        }
        
        public static string latestVersionIs {
            get {
                return ResourceManager.GetString("latestVersionIs", resourceCulture);
            }
        }
        
        public static string layout {
            get {
                return ResourceManager.GetString("layout", resourceCulture);
            }
        }

        public static string lockAfterMonitorOff {
            get {
                return ResourceManager.GetString("lockAfterMonitorOff", resourceCulture);
            }
        }

        public static string lockTimer {
            get {
                return ResourceManager.GetString("lockTimer", resourceCulture);
            }
        }
        
        public static string max {
            get {
                return ResourceManager.GetString("max", resourceCulture);
            }
        }

        public static string memo_custom_layout_edit_dialog_1 {
            get {
                return ResourceManager.GetString("memo_custom_layout_edit_dialog_1", resourceCulture);
            }
        }

        public static string memo_custom_layout_edit_dialog_2_1 {
            get {
                return ResourceManager.GetString("memo_custom_layout_edit_dialog_2_1", resourceCulture);
            }
        }

        public static string memo_custom_layout_edit_dialog_2_2 {
            get {
                return ResourceManager.GetString("memo_custom_layout_edit_dialog_2_2", resourceCulture);
            }
        }

        public static string memo_custom_layout_edit_dialog_3 {
            get {
                return ResourceManager.GetString("memo_custom_layout_edit_dialog_3", resourceCulture);
            }
        }

        public static string memo_custom_layout_edit_dialog_4 {
            get {
                return ResourceManager.GetString("memo_custom_layout_edit_dialog_4", resourceCulture);
            }
        }
        
        public static string min {
            get {
                return ResourceManager.GetString("min", resourceCulture);
            }
        }

        public static string minute0 {
            get {
                return ResourceManager.GetString("minute0", resourceCulture);
            }
        }

        public static string minutes {
            get {
                return ResourceManager.GetString("minutes", resourceCulture);
            }
        }
        
        public static string monitor {
            get {
                return ResourceManager.GetString("monitor", resourceCulture);
            }
        }

        public static string monitorInfo_monitorOff {
            get {
                return ResourceManager.GetString("monitorInfo_monitorOff", resourceCulture);
            }
        }

        public static string monitorInfo_notSupported {
            get {
                return ResourceManager.GetString("monitorInfo_notSupported", resourceCulture);
            }
        }

        public static string monitorInfo_usbNotConnected {
            get {
                return ResourceManager.GetString("monitorInfo_usbNotConnected", resourceCulture);
            }
        }

        public static string monitorOff {
            get {
                return ResourceManager.GetString("monitorOff", resourceCulture);
            }
        }

        public static string monitorOffDesktopShortcut {
            get {
                return ResourceManager.GetString("monitorOffDesktopShortcut", resourceCulture);
            }
        }
        
        public static string mpu {
            get {
                return ResourceManager.GetString("mpu", resourceCulture);
            }
        }

        public static string mpuGuideTip {
            get {
                return ResourceManager.GetString("mpuGuideTip", resourceCulture);
            }
        }
        
        public static string mpuPointerPosisionIndicatorEnabled {
            get {
                return ResourceManager.GetString("mpuPointerPosisionIndicatorEnabled", resourceCulture);
            }
        }
        
        public static string mpuShoothPointerEnabled {
            get {
                return ResourceManager.GetString("mpuShoothPointerEnabled", resourceCulture);
            }
        }
        
        public static string mpuWarpPointerEnabled {
            get {
                return ResourceManager.GetString("mpuWarpPointerEnabled", resourceCulture);
            }
        }

        public static string multiMonitorSync {
            get {
                return ResourceManager.GetString("multiMonitorSync", resourceCulture);
            }
        }

        public static string multiMonitorSyncExplanation {
            get {
                return ResourceManager.GetString("multiMonitorSyncExplanation", resourceCulture);
            }
        }

        public static string multiMonitorSyncTip {
            get {
                return ResourceManager.GetString("multiMonitorSyncTip", resourceCulture);
            }
        }

        public static string myColorSetting {
            get {
                return ResourceManager.GetString("myColorSetting", resourceCulture);
            }
        }
        
        public static string myColorSettingApply {
            get {
                return ResourceManager.GetString("myColorSettingApply", resourceCulture);
            }
        }
        
        public static string myColorSettingAutoApply {
            get {
                return ResourceManager.GetString("myColorSettingAutoApply", resourceCulture);
            }
        }

        public static string myColorSettingBrightnessControlledByAutoEcoView {
            get {
                return ResourceManager.GetString("myColorSettingBrightnessControlledByAutoEcoView", resourceCulture);
            }
        }
        
        public static string myColorSettingEnabled {
            get {
                return ResourceManager.GetString("myColorSettingEnabled", resourceCulture);
            }
        }
        
        public static string myColorSettingNotificationDICOM {
            get {
                return ResourceManager.GetString("myColorSettingNotificationDICOM", resourceCulture);
            }
        }
        
        public static string myColorSettingNotificationKeyLock {
            get {
                return ResourceManager.GetString("myColorSettingNotificationKeyLock", resourceCulture);
            }
        }
        
        public static string myColorSettingNotificationTitle {
            get {
                return ResourceManager.GetString("myColorSettingNotificationTitle", resourceCulture);
            }
        }
        
        public static string myColorSettingTip {
            get {
                return ResourceManager.GetString("myColorSettingTip", resourceCulture);
            }
        }
        
        public static string myColorSettingToBeApplied {
            get {
                return ResourceManager.GetString("myColorSettingToBeApplied", resourceCulture);
            }
        }
        
        public static string networkConnections {
            get {
                return ResourceManager.GetString("networkConnections", resourceCulture);
            }
        }
        
        public static string next {
            get {
                return ResourceManager.GetString("next", resourceCulture);
            }
        }

        public static string note_autoColorMode_usbNotConnected {
            get {
                return ResourceManager.GetString("note_autoColorMode_usbNotConnected", resourceCulture);
            }
        }

        public static string note_circadian_usbNotConnected {
            get {
                return ResourceManager.GetString("note_circadian_usbNotConnected", resourceCulture);
            }
        }

        public static string note_circadian_user2 {
            get {
                return ResourceManager.GetString("note_circadian_user2", resourceCulture);
            }
        }

        public static string note_colorAdjust_changeColorMode {
            get {
                return ResourceManager.GetString("note_colorAdjust_changeColorMode", resourceCulture);
            }
        }

        public static string note_colorAdjust_disable_brightness_if_aev_active {
            get {
                return ResourceManager.GetString("note_colorAdjust_disable_brightness_if_aev_active", resourceCulture);
            }
        }

        public static string note_colorAdjust_disable_coltemp_and_gain_if_circadian_active {
            get {
                return ResourceManager.GetString("note_colorAdjust_disable_coltemp_and_gain_if_circadian_active", resourceCulture);
            }
        }

        public static string note_colorAdjust_reset {
            get {
                return ResourceManager.GetString("note_colorAdjust_reset", resourceCulture);
            }
        }

        public static string note_colorAdjust_usbNotConnected {
            get {
                return ResourceManager.GetString("note_colorAdjust_usbNotConnected", resourceCulture);
            }
        }
        
        public static string note_daisyChain_SignalSwtich {
            get {
                return ResourceManager.GetString("note_daisyChain_SignalSwtich", resourceCulture);
            }
        }
        
        public static string note_home_appNotSupported {
            get {
                return ResourceManager.GetString("note_home_appNotSupported", resourceCulture);
            }
        }
        
        public static string note_home_autoEcoViewEnableMonitorNotFound {
            get {
                return ResourceManager.GetString("note_home_autoEcoViewEnableMonitorNotFound", resourceCulture);
            }
        }
        
        public static string note_home_collidingAutoEcoView {
            get {
                return ResourceManager.GetString("note_home_collidingAutoEcoView", resourceCulture);
            }
        }
        
        public static string note_home_collidingEcoViewSense {
            get {
                return ResourceManager.GetString("note_home_collidingEcoViewSense", resourceCulture);
            }
        }
        
        public static string note_home_ecoViewSenseEnableMonitorNotFound {
            get {
                return ResourceManager.GetString("note_home_ecoViewSenseEnableMonitorNotFound", resourceCulture);
            }
        }

        public static string note_home_selectLockedMonitor {
            get {
                return ResourceManager.GetString("note_home_selectLockedMonitor", resourceCulture);
            }
        }
        
        public static string note_home_usbNotConnected {
            get {
                return ResourceManager.GetString("note_home_usbNotConnected", resourceCulture);
            }
        }
        
        public static string note_multiMonitorSync_autoEcoViewMonitorNotFound {
            get {
                return ResourceManager.GetString("note_multiMonitorSync_autoEcoViewMonitorNotFound", resourceCulture);
            }
        }
        
        public static string note_multiMonitorSync_usbNotConnected {
            get {
                return ResourceManager.GetString("note_multiMonitorSync_usbNotConnected", resourceCulture);
            }
        }

        public static string note_myColorSetting_DICOMmode {
            get {
                return ResourceManager.GetString("note_myColorSetting_DICOMmode", resourceCulture);
            }
        }

        public static string note_myColorSetting_howToApply1 {
            get {
                return ResourceManager.GetString("note_myColorSetting_howToApply1", resourceCulture);
            }
        }

        public static string note_myColorSetting_howToApply2 {
            get {
                return ResourceManager.GetString("note_myColorSetting_howToApply2", resourceCulture);
            }
        }

        public static string note_myColorSetting_usbNotConnected {
            get {
                return ResourceManager.GetString("note_myColorSetting_usbNotConnected", resourceCulture);
            }
        }

        public static string note_myColorSetting_useOSD {
            get {
                return ResourceManager.GetString("note_myColorSetting_useOSD", resourceCulture);
            }
        }

        public static string note_myColorSetting_usingAutoEcoView {
            get {
                return ResourceManager.GetString("note_myColorSetting_usingAutoEcoView", resourceCulture);
            }
        }
        
        public static string note_pbyp_pinp_setting_layoutselect {
            get {
                return ResourceManager.GetString("note_pbyp_pinp_setting_layoutselect", resourceCulture);
            }
        }
        
        public static string note_pbyp_pinp_setting_portselect_1 {
            get {
                return ResourceManager.GetString("note_pbyp_pinp_setting_portselect_1", resourceCulture);
            }
        }
        
        public static string note_pbyp_pinp_setting_portselect_2 {
            get {
                return ResourceManager.GetString("note_pbyp_pinp_setting_portselect_2", resourceCulture);
            }
        }
        
        public static string note_pbyp_pinp_setting_portselect_3 {
            get {
                return ResourceManager.GetString("note_pbyp_pinp_setting_portselect_3", resourceCulture);
            }
        }
        
        public static string note_power_ecoViewSenseMonitorNotFound {
            get {
                return ResourceManager.GetString("note_power_ecoViewSenseMonitorNotFound", resourceCulture);
            }
        }
        
        public static string note_power_screenSaverPassword {
            get {
                return ResourceManager.GetString("note_power_screenSaverPassword", resourceCulture);
            }
        }
        
        public static string note_power_usbNotConnected {
            get {
                return ResourceManager.GetString("note_power_usbNotConnected", resourceCulture);
            }
        }

        public static string note_screenLauout_guide {
            get {
                return ResourceManager.GetString("note_screenLauout_guide", resourceCulture);
            }
        }
        
        public static string note_serverSettings_connectionError {
            get {
                return ResourceManager.GetString("note_serverSettings_connectionError", resourceCulture);
            }
        }
        
        public static string note_serverSettings_connectionFileError {
            get {
                return ResourceManager.GetString("note_serverSettings_connectionFileError", resourceCulture);
            }
        }
        
        public static string note_serverSettings_connectionSuccess {
            get {
                return ResourceManager.GetString("note_serverSettings_connectionSuccess", resourceCulture);
            }
        }
        
        public static string note_serverSettings_serverNotFound {
            get {
                return ResourceManager.GetString("note_serverSettings_serverNotFound", resourceCulture);
            }
        }

        public static string note_volumeAndEco_audioUsageInformation {
            get {
                return ResourceManager.GetString("note_volumeAndEco_audioUsageInformation", resourceCulture);
            }
        }

        public static string note_volumeAndEco_unavailableEcoView {
            get {
                return ResourceManager.GetString("note_volumeAndEco_unavailableEcoView", resourceCulture);
            }
        }
        
        public static string note_volumeAndEco_usbNotConnected {
            get {
                return ResourceManager.GetString("note_volumeAndEco_usbNotConnected", resourceCulture);
            }
        }

        public static string note_volumeAndEco_volumeUnavailable {
            get {
                return ResourceManager.GetString("note_volumeAndEco_volumeUnavailable", resourceCulture);
            }
        }
        
        public static string note_windowsGuide_connectionError {
            get {
                return ResourceManager.GetString("note_windowsGuide_connectionError", resourceCulture);
            }
        }
        
        public static string off {
            get {
                return ResourceManager.GetString("off", resourceCulture);
            }
        }
        
        public static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }

        public static string on {
            get {
                return ResourceManager.GetString("on", resourceCulture);
            }
        }

        public static string open {
            get {
                return ResourceManager.GetString("open", resourceCulture);
            }
        }
        
        public static string pbyp_pinp {
            get {
                return ResourceManager.GetString("pbyp_pinp", resourceCulture);
            }
        }

        public static string pbyp_pinp_hotkey_guide {
            get {
                return ResourceManager.GetString("pbyp_pinp_hotkey_guide", resourceCulture);
            }
        }
        
        public static string pbyp_pinp_setting_1 {
            get {
                return ResourceManager.GetString("pbyp_pinp_setting_1", resourceCulture);
            }
        }
        
        public static string pbyp_pinp_setting_2 {
            get {
                return ResourceManager.GetString("pbyp_pinp_setting_2", resourceCulture);
            }
        }
        
        public static string pbyp_pinp_small_window_size {
            get {
                return ResourceManager.GetString("pbyp_pinp_small_window_size", resourceCulture);
            }
        }
        
        public static string pbyp_pinp_small_window_size_large {
            get {
                return ResourceManager.GetString("pbyp_pinp_small_window_size_large", resourceCulture);
            }
        }
        
        public static string pbyp_pinp_small_window_size_small {
            get {
                return ResourceManager.GetString("pbyp_pinp_small_window_size_small", resourceCulture);
            }
        }

        public static string power {
            get {
                return ResourceManager.GetString("power", resourceCulture);
            }
        }

        public static string powerButtonSync {
            get {
                return ResourceManager.GetString("powerButtonSync", resourceCulture);
            }
        }

        public static string powerExplanation {
            get {
                return ResourceManager.GetString("powerExplanation", resourceCulture);
            }
        }
        
        public static string powerOptions {
            get {
                return ResourceManager.GetString("powerOptions", resourceCulture);
            }
        }

        public static string powerTip {
            get {
                return ResourceManager.GetString("powerTip", resourceCulture);
            }
        }
        
        public static string preview {
            get {
                return ResourceManager.GetString("preview", resourceCulture);
            }
        }
        
        public static string registeredApp {
            get {
                return ResourceManager.GetString("registeredApp", resourceCulture);
            }
        }
        
        public static string remove {
            get {
                return ResourceManager.GetString("remove", resourceCulture);
            }
        }
        
        public static string reset {
            get {
                return ResourceManager.GetString("reset", resourceCulture);
            }
        }

        public static string screen {
            get {
                return ResourceManager.GetString("screen", resourceCulture);
            }
        }

        public static string screenLayout {
            get {
                return ResourceManager.GetString("screenLayout", resourceCulture);
            }
        }

        public static string screenLayoutEnabled {
            get {
                return ResourceManager.GetString("screenLayoutEnabled", resourceCulture);
            }
        }

        public static string screenLayoutRightClickControlEnabled {
            get {
                return ResourceManager.GetString("screenLayoutRightClickControlEnabled", resourceCulture);
            }
        }

        public static string screenLayoutTip {
            get {
                return ResourceManager.GetString("screenLayoutTip", resourceCulture);
            }
        }

        public static string screenPosition {
            get {
                return ResourceManager.GetString("screenPosition", resourceCulture);
            }
        }
        
        public static string screensaver {
            get {
                return ResourceManager.GetString("screensaver", resourceCulture);
            }
        }
        
        public static string sensorMonitor {
            get {
                return ResourceManager.GetString("sensorMonitor", resourceCulture);
            }
        }
        
        public static string serverAddress {
            get {
                return ResourceManager.GetString("serverAddress", resourceCulture);
            }
        }
        
        public static string serverConnectionEnabled {
            get {
                return ResourceManager.GetString("serverConnectionEnabled", resourceCulture);
            }
        }
        
        public static string serverSettings {
            get {
                return ResourceManager.GetString("serverSettings", resourceCulture);
            }
        }
        
        public static string serverSettingsTip {
            get {
                return ResourceManager.GetString("serverSettingsTip", resourceCulture);
            }
        }
        
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        public static string signal {
            get {
                return ResourceManager.GetString("signal", resourceCulture);
            }
        }
        
        public static string sleep {
            get {
                return ResourceManager.GetString("sleep", resourceCulture);
            }
        }

        public static string sleepPassword {
            get {
                return ResourceManager.GetString("sleepPassword", resourceCulture);
            }
        }

        public static string softwareUpdateDownloadFailedMessage {
            get {
                return ResourceManager.GetString("softwareUpdateDownloadFailedMessage", resourceCulture);
            }
        }

        public static string softwareUpdateIsAvailable {
            get {
                return ResourceManager.GetString("softwareUpdateIsAvailable", resourceCulture);
            }
        }

        public static string softwareUpdateNotificationTitle {
            get {
                return ResourceManager.GetString("softwareUpdateNotificationTitle", resourceCulture);
            }
        }
        
        public static string sound {
            get {
                return ResourceManager.GetString("sound", resourceCulture);
            }
        }
        
        public static string soundDevice {
            get {
                return ResourceManager.GetString("soundDevice", resourceCulture);
            }
        }

        public static string testConnection {
            get {
                return ResourceManager.GetString("testConnection", resourceCulture);
            }
        }

        public static string time {
            get {
                return ResourceManager.GetString("time", resourceCulture);
            }
        }
        
        public static string timer {
            get {
                return ResourceManager.GetString("timer", resourceCulture);
            }
        }

        public static string timerExplanation {
            get {
                return ResourceManager.GetString("timerExplanation", resourceCulture);
            }
        }
        
        public static string undoSettings {
            get {
                return ResourceManager.GetString("undoSettings", resourceCulture);
            }
        }
        
        public static string unregisteredApp {
            get {
                return ResourceManager.GetString("unregisteredApp", resourceCulture);
            }
        }
        
        public static string updateNow {
            get {
                return ResourceManager.GetString("updateNow", resourceCulture);
            }
        }
        
        public static string updateStatusChecking {
            get {
                return ResourceManager.GetString("updateStatusChecking", resourceCulture);
            }
        }
        
        public static string updateStatusFailed {
            get {
                return ResourceManager.GetString("updateStatusFailed", resourceCulture);
            }
        }

        public static string updateStatusNewUpdateAvailable {
            get {
                return ResourceManager.GetString("updateStatusNewUpdateAvailable", resourceCulture);
            }
        }

        public static string updateStatusNoUpdateAvailable {
            get {
                return ResourceManager.GetString("updateStatusNoUpdateAvailable", resourceCulture);
            }
        }

        public static string usb {
            get {
                return ResourceManager.GetString("usb", resourceCulture);
            }
        }
        
        public static string version {
            get {
                return ResourceManager.GetString("version", resourceCulture);
            }
        }
        
        public static string versionTip {
            get {
                return ResourceManager.GetString("versionTip", resourceCulture);
            }
        }
        
        public static string volume {
            get {
                return ResourceManager.GetString("volume", resourceCulture);
            }
        }
        
        public static string whiteBackground {
            get {
                return ResourceManager.GetString("whiteBackground", resourceCulture);
            }
        }
        
        public static string whiteBackgroundTip {
            get {
                return ResourceManager.GetString("whiteBackgroundTip", resourceCulture);
            }
        }

        public static string windowsGuide {
            get {
                return ResourceManager.GetString("windowsGuide", resourceCulture);
            }
        }

        public static string windowsGuideTip {
            get {
                return ResourceManager.GetString("windowsGuideTip", resourceCulture);
            }
        }
        
        public static string windowsTips {
            get {
                return ResourceManager.GetString("windowsTips", resourceCulture);
            }
        }
        
        public static string windowsTipsExplanation {
            get {
                return ResourceManager.GetString("windowsTipsExplanation", resourceCulture);
            }
        }
    }
}
