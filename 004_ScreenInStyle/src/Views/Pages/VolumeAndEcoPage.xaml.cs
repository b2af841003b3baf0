/*
 * Backs a monitor settings panel for volume and three Eco-View switches: the view model reads each
 * value from the monitor, sends every change back through the monitor controller, and keeps a
 * snapshot for Undo and Save. Update must run first with a monitor; it clears the backing fields
 * so each property setter sees a change, sends the value, and records in SetterLastCanCommunicate
 * whether the send worked, which then sets the matching Adjustable flag. Volume changes after the
 * first one are queued through a subject sampled every 200 ms on the dispatcher. The user control
 * runs Update under the monitor controller's lock when shown and Reset when hidden.
 */
using ScreenInStyle.Libs;
using ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Libs.Libemc;
using ScreenInStyle.Models;
using ScreenInStyle.Properties;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Views.Controls;
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Collections.Generic;

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// Bindable state for the panel; value equality over the settings and flags lets a copy act as
    /// the Undo and Save snapshot.
    /// </summary>
    public class VolumeAndEcoPageViewModel : BindableBase, IDisposable
    {
        /// <summary>
        /// Raised by the Ok command after Save has run.
        /// </summary>
        public event Action OkExecute;

        public ICommand Ok { get; set; }

        public ICommand Undo { get; set; }

        bool _CanCommunicate = false;
        public bool CanCommunicate // モニター設定画面で他の設定項目の有効判定など、この項目を含めて判定するための項目
        {
            get { return _CanCommunicate; }
            private set { SetProperty(ref _CanCommunicate, value); }
        }
        /// <summary>
        /// Each state setter first resets it to false, so it stays false when the value was
        /// unchanged, no monitor is set or the item is not adjustable; Update reads it right after
        /// each assignment.
        /// </summary>
        bool SetterLastCanCommunicate = false; // プロパティのセットの処理の結果を保持する項目

        /// <summary>
        /// Save returns at once and Undo stays disabled when this is false.
        /// </summary>
        public bool CanAdjustable => VolumeAdjustable || AutoEcoViewAdjustable || EcoViewOptimizerAdjustable || EcoViewSenseAdjustable;

        private ulong _CurrentVolume = 0xFFFFFF; // モニターが対応している最大値が0xFFFFFFであると仮定
        public ulong CurrentVolume
        {
            get { return _CurrentVolume; }
            set
            {
                SetterLastCanCommunicate = false; // デフォルト値をセットする
                // SetProperty returns true only when the value changed; nothing is sent otherwise.
                if (SetProperty(ref _CurrentVolume, value))
                {
                    if (targetMonitor != null && VolumeAdjustable)
                    {
                        // The first assignment after construction or Reset is sent synchronously
                        // so Update can read the result at once; later ones, such as slider moves,
                        // are queued and leave SetterLastCanCommunicate false until the sampled
                        // send runs.
                        if (_requestSetVolume)
                        {
                            RequestSetVolume(value);
                        }
                        else
                        {
                            CanCommunicate = App.appController.monitorController.setCurrentVolume(targetMonitor.serial, targetMonitor.product, _CurrentVolume);
                            SetterLastCanCommunicate = CanCommunicate;
                            _requestSetVolume = true;
                        }
                    }
                }
            }
        }

        private bool _VolumeAdjustable = true;
        public bool VolumeAdjustable
        {
            get { return _VolumeAdjustable; }
            set { SetProperty(ref _VolumeAdjustable, value); }
        }

        private OnOffRadioValue _AutoEcoViewState = OnOffRadioValue.None;
        public OnOffRadioValue AutoEcoViewState
        {
            get { return _AutoEcoViewState; }
            set
            {
                SetterLastCanCommunicate = false; // デフォルト値をセットする
                if (SetProperty(ref _AutoEcoViewState, value))
                {
                    if (targetMonitor != null && AutoEcoViewAdjustable)
                    {
                        // Anything other than On is sent as off.
                        bool autoEcoViewState = _AutoEcoViewState == OnOffRadioValue.On;
                        CanCommunicate = App.appController.monitorController.setAutoEcoView(targetMonitor.serial, targetMonitor.product, autoEcoViewState);
                        SetterLastCanCommunicate = CanCommunicate;
                    }
                }
            }
        }

        private bool _AutoEcoViewAdjustable = true;
        public bool AutoEcoViewAdjustable
        {
            get { return _AutoEcoViewAdjustable; }
            set { SetProperty(ref _AutoEcoViewAdjustable, value); }
        }

        private OnOffRadioValue _EcoViewOptimizerState = OnOffRadioValue.None;
        public OnOffRadioValue EcoViewOptimizerState
        {
            get { return _EcoViewOptimizerState; }
            set
            {
                SetterLastCanCommunicate = false; // デフォルト値をセットする
                if (SetProperty(ref _EcoViewOptimizerState, value))
                {
                    if (targetMonitor != null && EcoViewOptimizerAdjustable)
                    {
                        bool ecoViewOptimizerState = _EcoViewOptimizerState == OnOffRadioValue.On;
                        CanCommunicate = App.appController.monitorController.setEcoViewOptimizer(targetMonitor.serial, targetMonitor.product, ecoViewOptimizerState);
                        SetterLastCanCommunicate = CanCommunicate;
                    }
                }
            }
        }


        private bool _EcoViewOptimizerAdjustable = true;
        public bool EcoViewOptimizerAdjustable
        {
            get { return _EcoViewOptimizerAdjustable; }
            set { SetProperty(ref _EcoViewOptimizerAdjustable, value); }
        }

        /// <summary>
        /// Kept apart from EcoViewSenseAdjustable: Update sets both from the monitor's support
        /// flag, but only the Adjustable flag is lowered afterwards when the send fails.
        /// </summary>
        private bool _EcoViewSenseSupported = true;
        public bool EcoViewSenseSupported
        {
            get { return _EcoViewSenseSupported; }
            set { SetProperty(ref _EcoViewSenseSupported, value); }
        }

        private OnOffRadioValue _EcoViewSenseState = OnOffRadioValue.None;
        public OnOffRadioValue EcoViewSenseState
        {
            get { return _EcoViewSenseState; }
            set
            {
                SetterLastCanCommunicate = false; // デフォルト値をセットする
                if (SetProperty(ref _EcoViewSenseState, value))
                {
                    if (targetMonitor != null && EcoViewSenseAdjustable)
                    {
                        bool sense = _EcoViewSenseState == OnOffRadioValue.On;
                        // Save later calls saveEcoViewSense for this item only when the state
                        // differs from the snapshot.
                        CanCommunicate = App.appController.monitorController.setEcoViewSenseWithoutSaving(targetMonitor.serial, targetMonitor.product, sense);
                        SetterLastCanCommunicate = CanCommunicate;
                    }
                }
            }
        }

        private bool _EcoViewSenseAdjustable = true;
        public bool EcoViewSenseAdjustable
        {
            get { return _EcoViewSenseAdjustable; }
            set { SetProperty(ref _EcoViewSenseAdjustable, value); }
        }

        /// <summary>
        /// Null before Update and after Reset, which makes every setter store its value without
        /// sending; snapshots made by the copy constructor also keep it null.
        /// </summary>
        private Monitor targetMonitor = null;
        /// <summary>
        /// Snapshot taken at the end of Update; Undo copies it back and Save compares against it.
        /// </summary>
        private VolumeAndEcoPageViewModel initialModel = null;

        /// <summary>
        /// Carries queued volume values to the sampled subscription set up in the constructor.
        /// </summary>
        private readonly Subject<ulong> _volumeSubject = new Subject<ulong>();
        private IDisposable _volumeSubscription;
        private bool _disposed = false;

        public VolumeAndEcoPageViewModel()
        {
            Ok = new DelegateCommand(
                () =>{
                    Save();
                    OkExecute?.Invoke();
                },
                () =>{
                    return true;
                }
            );
            // Undo copies the snapshot onto this object with targetMonitor set, so the setters
            // send the old values to the monitor again. CanExecute uses the overloaded value
            // inequality, so Undo is only enabled once some item is adjustable, a snapshot exists
            // and a setting or flag differs from it.
            Undo = new DelegateCommand(
                () =>{
                    // 初期状態の書いているモデルに戻す（targetMonitorとinitialModelの設定はUpdateでされているのでその点は再設定する必要はない）                    
                    initialModel.CopyTo(this);
                },
                () =>{
                    // VolumeAdjustable | AutoEcoViewAdjustable || EcoViewOptimizerAdjustable || EcoViewSenseAdjustableの一つでもtrueならtrueを返し
                    // すべてfalseの時にfalseを返す
                    return (CanAdjustable &&
                        initialModel != null && this != initialModel);
                }
            );

            // DispatcherScheduler.Current is taken from the thread that builds the view model, so
            // the volume is sent on that thread's dispatcher; a window in which no new value
            // arrives sends nothing.
            _volumeSubscription = _volumeSubject
                .Sample(TimeSpan.FromMilliseconds(200)) // 200ms間隔で最新の値だけ処理
                .ObserveOn(DispatcherScheduler.Current)
                .Subscribe(value =>
                {
                    SetCurrentVolumeInternal(value);
                });
        }

        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Ends the subscription first and then the subject; _disposed turns a second call into a
        /// no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _volumeSubscription?.Dispose();
                _volumeSubject?.Dispose();
            }
            _disposed = true;
        }

        /// <summary>
        /// The fields are written directly, which skips the setters. Every state below is then
        /// assigned On or Off, which always differs from None, so each assignment counts as a
        /// change and is sent. A volume read of exactly 0xFFFFFF would count as no change and leave
        /// the slider disabled.
        /// </summary>
        public void Update(Monitor targetMonitor)
        {
            // 状態値のデフォルト値のセットする
            _CurrentVolume = 0xFFFFFF;
            _AutoEcoViewState = OnOffRadioValue.None;
            _EcoViewOptimizerState = OnOffRadioValue.None;
            _EcoViewSenseState = OnOffRadioValue.None;
            bool canChange = false; // 画面内の設定が有効なのかどうかを判定するための項目。項目ごとの値の取得がエラーにならない限りは常時trueとする。


            bool communicateSuccess = true; // 通信に成功したかどうかを判定するための項目。常時trueの初期値とする。

            this.targetMonitor = targetMonitor;

            VolumeAdjustable = this.targetMonitor.supportedVolumeAdjustment;
            if (_VolumeAdjustable)
            {
                // Example: a read of 30 keeps VolumeAdjustable true, and assigning 30 differs from
                // 0xFFFFFF, so the setter sends it directly and the send result decides the
                // slider. A null read drops VolumeAdjustable to false, stores 0 without sending
                // and leaves SetterLastCanCommunicate false.
                ulong? cv = App.appController.monitorController.getCurrentVolume(this.targetMonitor.serial, this.targetMonitor.product);
                canChange |= cv.HasValue;
                VolumeAdjustable = cv.HasValue; // 現在値が取得できなかった場合はスライダーを無効化する
                CurrentVolume = cv ?? default(ulong);
                VolumeAdjustable = SetterLastCanCommunicate; // セットの結果、通信が不可の場合はスライダーを無効化する
                canChange |= SetterLastCanCommunicate;
            }
            else
            {
                CurrentVolume = 0; // 通信不可の場合はスライダーを0に戻す
            }

            // 色モードではなく「Auto Eco-View OFF」か「Auto Eco-View ON」かで判定しているのは、モニター側の状態と色モードがずれる可能性があるため
            // 「同文フォント、BT2020、ALBの色モードの場合は[Auto Eco-View]は有効にならない」とのこと
            var cm = App.appController.monitorController.getColorMode(this.targetMonitor.serial, this.targetMonitor.product);
            communicateSuccess &= cm.HasValue; // 色モードが取得できなかった場合はtrueにならないので、切り分けできるように通信判定値に含める
            // A failed read leaves cmVal at 0, which matches none of the modes tested below.
            uint cmVal = cm ?? default(uint);
            bool isCM_SMPTE_C_OR_NTSC_M = (cmVal == 8 || cmVal == 9); // 8:SMPTE-C、9:NTSC-M
            bool isCM_7B_PRO = (cmVal == 2); // 2:7B PRO
            bool isCM_SELF = (cmVal == 36); // 36:Self Am.
                                            // ハードウェアの自動自動エコビューの判定
            if (App.appController.monitorController.IsAutoEcoViewAdjustable(this.targetMonitor.serial, this.targetMonitor.product, cmVal))
            {
                // The flag must be true before the assignment, because the setter sends only while
                // AutoEcoViewAdjustable is set; the send result then replaces it.
                AutoEcoViewAdjustable = true;
                AutoEcoViewState = (this.targetMonitor.autoEcoViewSettings.isAutoEcoViewEnabled == true) ? OnOffRadioValue.On : OnOffRadioValue.Off;
                AutoEcoViewAdjustable = SetterLastCanCommunicate; // セットの結果、通信が不可の場合はスライダーを無効化する
                canChange |= SetterLastCanCommunicate;
            }
            else
            {
                // The flag is lowered first, so the next assignment only sets the shown radio
                // without sending: Off for mode 36, On for any other mode.
                AutoEcoViewAdjustable = false;
                AutoEcoViewState = (isCM_SELF) ? OnOffRadioValue.Off : OnOffRadioValue.On;
            }

            // エコビューオプチマイザーの状態を取得
            // 「SMPTE-C」、「NTSC-M」、「7B PRO」の色モードの場合は無効
            // ハードウェアからの値の取得失敗と色モードを組み合わせて判定
            bool hwEcoViewOptimizerEnable = false;
            // The native call fills hwEcoViewOptimizerEnable by reference, and EmSUCCEEDED turns
            // its status code into a success flag.
            bool emcErr = Libs.Emerror.NativeMethods.EmSUCCEEDED(Libs.Libemc.NativeMethods.EmCtrlGetEcoViewOptimizerStatus(targetMonitor.serial, targetMonitor.product, ref hwEcoViewOptimizerEnable));
            communicateSuccess &= emcErr; // 取得失敗時はEcoViewOptimizerAdjustableとEcoViewOptimizerStateの値が変わらないので、切り分けできるように通信判定値に含める
            hwEcoViewOptimizerEnable &= (!isCM_SMPTE_C_OR_NTSC_M && !isCM_7B_PRO);
            if (emcErr && hwEcoViewOptimizerEnable)
            {
                EcoViewOptimizerAdjustable = true;
                EcoViewOptimizerState = (this.targetMonitor.ecoViewOptimizer == true) ? OnOffRadioValue.On : OnOffRadioValue.Off;
                EcoViewOptimizerAdjustable = SetterLastCanCommunicate; // セットの結果、通信が不可の場合はスライダーを無効化する
                canChange |= SetterLastCanCommunicate;
            }
            else
            {
                // Same order as the Auto Eco-View branch: with the flag already false, the state
                // is only displayed and not sent.
                EcoViewOptimizerAdjustable = false;
                EcoViewOptimizerState = (isCM_SELF) ? OnOffRadioValue.Off : OnOffRadioValue.On;
            }

            // There is no else branch here, so when Eco-View Sense is unsupported its state stays
            // None and nothing is sent.
            EcoViewSenseSupported = EcoViewSenseAdjustable = this.targetMonitor.supportedEcoViewSense;
            if (EcoViewSenseAdjustable)
            {
                bool sense = this.targetMonitor.ecoViewSense; // trueはOn、falseはOff
                EcoViewSenseState = sense ? OnOffRadioValue.On : OnOffRadioValue.Off;
                EcoViewSenseAdjustable = SetterLastCanCommunicate; // セットの結果、通信が不可の場合はスライダーを無効化する
                canChange |= SetterLastCanCommunicate;
            }

            // targetMonitorのサポートを取得して全て無効だった場合は無効状態に、有効だったら通信ができる状態がどうか調べてCanCommunicateを決める
            if (VolumeAdjustable || AutoEcoViewAdjustable || EcoViewOptimizerAdjustable || EcoViewSenseAdjustable)
            {
                // Example: the volume read fails but the Auto Eco-View send succeeds, so canChange
                // is true; CanCommunicate is still false if the color mode or optimizer read
                // failed.
                CanCommunicate = canChange && communicateSuccess;
            }
            else
            {
                CanCommunicate = true; // 全て無効の時はディスプレイとしての通信ができているかどうかにかかわらずCanCommunicateはtrueにしておく(無効状態遷移になる)
            }

            // Built last, so the snapshot records the flags after every send result.
            initialModel = new VolumeAndEcoPageViewModel(this);
        }

        // 値を保存する
        public void Save()
        {
            // The setters have already sent volume and Eco-View Sense to the monitor. Save only
            // asks the controller to persist those two items, and only when they differ from the
            // snapshot. The other switches get no save call here. This relies on Update having set
            // initialModel.
            if (!CanAdjustable) return;

            if (CurrentVolume != initialModel.CurrentVolume)
            {
                App.appController.monitorController.saveCurrentVolume(targetMonitor.serial, targetMonitor.product);
            }

            if (EcoViewSenseState != initialModel.EcoViewSenseState)
            {
                App.appController.monitorController.saveEcoViewSense(targetMonitor.serial, targetMonitor.product);
            }
        }

        /// <summary>
        /// Clearing targetMonitor stops the setters from sending, and clearing _requestSetVolume
        /// makes the first volume assignment in the next Update synchronous. The setting values
        /// themselves are kept.
        /// </summary>
        public void Reset()
        {
            targetMonitor = null;
            initialModel = null;
            _requestSetVolume = false;
        }

        /// <summary>
        /// Builds a detached snapshot: CopyTo runs the setters, but the new object has no
        /// targetMonitor, so nothing is sent.
        /// </summary>
        public VolumeAndEcoPageViewModel(VolumeAndEcoPageViewModel source)
        {
            source.CopyTo(this);
        }
        /// <summary>
        /// The states are copied before the Adjustable flags, so when dest has a monitor, as in
        /// Undo, each setter decides whether to send from dest's current flags. Clearing
        /// _requestSetVolume makes the volume go out at once rather than through the sampler.
        /// </summary>
        private void CopyTo(VolumeAndEcoPageViewModel dest)
        {
            dest._requestSetVolume = false;
            dest.CurrentVolume = CurrentVolume;
            dest.VolumeAdjustable = VolumeAdjustable;
            dest.AutoEcoViewState = AutoEcoViewState;
            dest.EcoViewOptimizerState = EcoViewOptimizerState;
            dest.EcoViewSenseState = EcoViewSenseState;
            dest.AutoEcoViewAdjustable = AutoEcoViewAdjustable;
            dest.EcoViewOptimizerAdjustable = EcoViewOptimizerAdjustable;
            dest.EcoViewSenseSupported = EcoViewSenseSupported;
            dest.EcoViewSenseAdjustable = EcoViewSenseAdjustable;
        }

        /// <summary>
        /// CanCommunicate, targetMonitor and the snapshot are not compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            var model = obj as VolumeAndEcoPageViewModel;
            return model != null &&
                   CurrentVolume == model.CurrentVolume &&
                   VolumeAdjustable == model.VolumeAdjustable &&
                   AutoEcoViewState == model.AutoEcoViewState &&
                   EcoViewOptimizerState == model.EcoViewOptimizerState &&
                   EcoViewSenseState == model.EcoViewSenseState &&
                   AutoEcoViewAdjustable == model.AutoEcoViewAdjustable &&
                   EcoViewOptimizerAdjustable == model.EcoViewOptimizerAdjustable &&
                   EcoViewSenseSupported == model.EcoViewSenseSupported &&
                   EcoViewSenseAdjustable == model.EcoViewSenseAdjustable;
        }

        /// <summary>
        /// Combines the same nine properties as Equals, so equal models produce equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -632005565;
            hashCode = hashCode * -1521134295 + CurrentVolume.GetHashCode();
            hashCode = hashCode * -1521134295 + VolumeAdjustable.GetHashCode();
            hashCode = hashCode * -1521134295 + AutoEcoViewState.GetHashCode();
            hashCode = hashCode * -1521134295 + EcoViewOptimizerState.GetHashCode();
            hashCode = hashCode * -1521134295 + EcoViewSenseState.GetHashCode();
            hashCode = hashCode * -1521134295 + AutoEcoViewAdjustable.GetHashCode();
            hashCode = hashCode * -1521134295 + EcoViewOptimizerAdjustable.GetHashCode();
            hashCode = hashCode * -1521134295 + EcoViewSenseSupported.GetHashCode();
            hashCode = hashCode * -1521134295 + EcoViewSenseAdjustable.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(VolumeAndEcoPageViewModel model1, VolumeAndEcoPageViewModel model2)
        {
            // EqualityComparer.Default checks for null before calling Equals, so comparing with a
            // null snapshot gives false without calling this operator again.
            return EqualityComparer<VolumeAndEcoPageViewModel>.Default.Equals(model1, model2);
        }

        public static bool operator !=(VolumeAndEcoPageViewModel model1, VolumeAndEcoPageViewModel model2)
        {
            return !(model1 == model2);
        }

        public void RequestSetVolume(ulong value)
        {
            _volumeSubject.OnNext(value);
        }

        /// <summary>
        /// When false, the next volume assignment is sent synchronously; the setter switches it to
        /// true after that send.
        /// </summary>
        private bool _requestSetVolume = false;
        /// <summary>
        /// Runs on the dispatcher for each sampled value. It sends the volume held in
        /// _CurrentVolume, which the setter stored before queuing, and records the result the same
        /// way the direct path does. It does nothing after Reset.
        /// </summary>
        private void SetCurrentVolumeInternal(ulong value)
        {
            if (targetMonitor != null)
            {
                CanCommunicate = App.appController.monitorController.setCurrentVolume(targetMonitor.serial, targetMonitor.product, _CurrentVolume);
                SetterLastCanCommunicate = CanCommunicate;
            }
        }
    }
}

namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// VolumeAndEcoPage.xaml の相互作用ロジック
    /// </summary>
    public partial class VolumeAndEcoPage : System.Windows.Controls.UserControl
    {
        /// <summary>Set by the home page before it switches to this page.</summary>
        public Monitor SelectedMonitor;

        /// <summary>
        /// One instance per page; the constructor's subscription binds to the dispatcher of the
        /// thread that creates this page.
        /// </summary>
        private readonly VolumeAndEcoPageViewModel _viewModel = new VolumeAndEcoPageViewModel();

        public VolumeAndEcoPage()
        {
            InitializeComponent();

            usbNotConnectedLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.note_volumeAndEco_usbNotConnected;
            unavailableEcoViewLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.note_volumeAndEco_unavailableEcoView;
            volumeUnavailableLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.note_volumeAndEco_volumeUnavailable;
            audioUsageInformationLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.note_volumeAndEco_audioUsageInformation;
            volumeLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.volume;
            autoEcoViewLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.autoEcoView;
            ecoViewOptimizerLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.ecoViewOptimizer2;
            ecoViewSenseLabel.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.ecoViewSense;
            autoEcoViewOnRadioButton.Content = ecoViewOptimizerOnRadioButton.Content = ecoViewSenseOnRadioButton.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.on;
            autoEcoViewOffRadioButton.Content = ecoViewOptimizerOffRadioButton.Content = ecoViewSenseOffRadioButton.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.off;
            undoButton.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.undoSettings;
            okButton.Content = ScreenInStyleCommon.Resources.Strings.AppStrings.ok;

            // OK saves through the view model and then returns to the home page.
            _viewModel.OkExecute += () => App.appController.windowController.switchPage(Controllers.WindowController.WindowType.Home, true);
            this.DataContext = _viewModel;
        }

        private void UserControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Shown: Update runs inside the monitor controller's lock, so its reads and sends do
            // not interleave with other code that holds the same lock. Hidden: Reset detaches the
            // monitor.
            if ((bool)e.NewValue)
            {
                lock (App.appController.monitorController.lockObject)
                {
                    _viewModel.Update(SelectedMonitor);
                }
            }
            else
            {
                _viewModel.Reset();
            }
        }
    }
}
