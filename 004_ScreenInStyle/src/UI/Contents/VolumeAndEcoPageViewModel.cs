/*
 * View model for a page that shows and edits a monitor's volume and two eco settings.
 * ApplyQueryAttributes takes the monitor from the navigation query, and InitializePageData reads
 * each setting and whether it is adjustable, then keeps a snapshot of the starting values. Each
 * property change is written to the monitor on a background thread through
 * HandleCommunicationErrorAsync. Undo restores the snapshot. Exit undoes unless Ok ran first, and
 * Enter and Exit pair Suppress with Unsuppress on the token.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZenlaLio;
using static ZenlaLio.Emc;
using Microsoft.Maui.Controls;
using NLog;
using ScreenInStyle.MonitorManagement;
using System.Diagnostics.CodeAnalysis;

namespace ScreenInStyle.UI.Contents
{
    public partial class VolumeAndEcoPageViewModel : ObservableObject, IQueryAttributable
    {
        //-------------------
        // フィールド
        //-------------------

        [ObservableProperty]
        private bool volumeAdjustable;

        /// <summary>
        /// Changing the volume re-evaluates whether Undo is enabled, because HasChanges compares
        /// the volume with the snapshot.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
        private uint currentVolume;

        [ObservableProperty]
        private bool autoEcoViewAdjustable;

        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
        private Condition? autoEcoViewState;

        [ObservableProperty]
        private bool ecoViewOptimizerAdjustable;

        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
        private Condition? ecoViewOptimizerState;

        /// <summary>
        /// Starts true and is set false after any failed monitor call; while false, Save does
        /// nothing and HasChanges reports no changes.
        /// </summary>
        [ObservableProperty, NotifyCanExecuteChangedFor(nameof(UndoCommand))]
        private bool canCommunicate = true;

        private static ILogger logger_ = LogManager.GetCurrentClassLogger();

        private INavigationService navigation_;
        private ISuppressToken suppress_token_;
        private bool require_undo = true;

        private IEvsatorMonitor? Monitor;

        /// <summary>
        /// 初回起動時に取得した初期値
        /// モニタ初回アクセス制限の対応で、取得失敗時には値が保持できていないことを表すデータを入れたものをViewへ張り付け
        /// </summary>
        private Values? initial_data_;

        /// <summary>
        /// A null member means that value was never read: it is unsupported, it is blocked by the
        /// picture mode, or the read failed.
        /// </summary>
        private record Values(
            uint? Volume,
            Condition? AutoEcoView,
            Condition? EcoViewOptimizer);

        //--------------------
        // プロパティ通知
        //--------------------

        [SuppressMessage("SonarLint", "S1066")]
        async partial void OnCurrentVolumeChanged(uint value)
        {
            // Unlike the eco handlers, this does not check VolumeAdjustable. Any assignment that
            // changes CurrentVolume is written to the monitor, including those from
            // InitializePageData and Undo.
            if (Monitor is not null)
            {
                await HandleCommunicationErrorAsync(() =>
                {
                    Monitor.Volume = value;
                });
            }
        }

        [SuppressMessage("SonarLint", "S1066")]
        async partial void OnAutoEcoViewStateChanged(Condition? value)
        {
            // Values shown only for the current mode are set while the matching Adjustable flag is
            // false, so this guard keeps them from being sent. A null value is also skipped.
            if (AutoEcoViewAdjustable && Monitor is not null && value is not null)
            {
                await HandleCommunicationErrorAsync(() =>
                {
                    Monitor.AutoEcoView = value ?? Condition.Off;
                });
            }
        }

        [SuppressMessage("SonarLint", "S1066")]
        async partial void OnEcoViewOptimizerStateChanged(Condition? value)
        {
            if (EcoViewOptimizerAdjustable && Monitor is not null && value is not null)
            {
                await HandleCommunicationErrorAsync(() =>
                {
                    Monitor.EcoViewOptimizer = value ?? Condition.Off;
                });
            }
        }

        //--------------------
        // コマンド
        //--------------------

        [RelayCommand]
        private void Enter()
        {
            // Pairs with Unsuppress in Exit.
            suppress_token_.Suppress();
        }

        [RelayCommand]
        private void Exit()
        {
            // Reverting through Undo assigns the properties, and their change handlers write the
            // starting values back to the monitor.
            if (require_undo)
                Undo();

            suppress_token_.Unsuppress();
        }

        [RelayCommand]
        private async Task Ok()
        {
            // Cleared before saving so that a later Exit keeps the applied values instead of
            // reverting them.
            require_undo = false;
            await Save();
            await navigation_.GoToAsync("//MainPage");
        }

        /// <summary>
        /// Undo is enabled only while HasChanges returns true.
        /// </summary>
        [RelayCommand(CanExecute = nameof(HasChanges))]
        private void Undo()
        {
            // Only values captured at startup are restored; a null member leaves that setting as
            // it is.
            if (initial_data_?.Volume is not null)
                CurrentVolume = initial_data_.Volume.Value;
            if (initial_data_?.AutoEcoView is not null)
                AutoEcoViewState = initial_data_.AutoEcoView;
            if (initial_data_?.EcoViewOptimizer is not null)
                EcoViewOptimizerState = initial_data_.EcoViewOptimizer;
        }

        //--------------------
        // コンストラクタ
        //--------------------

        public VolumeAndEcoPageViewModel(INavigationService navigation, ISuppressToken suppress_token)
        {
            navigation_ = navigation;
            suppress_token_ = suppress_token;
        }

        //--------------------
        // 公開メソッド
        //--------------------

        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            //送信属性パラメータが存在することをチェック
            if (query.TryGetValue("Monitor", out object? source_monitor))
            {
                // An EmcException thrown outside InitializePageData's per-setting catches, such as
                // reading FineContrast, ends up here. CanCommunicate then stays true only if some
                // setting had already been marked adjustable.
                try
                {
                    // A query value of another type gives null here, and InitializePageData then
                    // returns without changing anything.
                    Monitor = source_monitor as IEvsatorMonitor;

                    //ページを初期化
                    InitializePageData();
                }
                catch (EmcException e)
                {
                    //エラー発生
                    CanCommunicate = VolumeAdjustable || AutoEcoViewAdjustable || EcoViewOptimizerAdjustable;
                    logger_.Error(e);
                }
            }
        }

        //--------------------
        // 内部メソッド
        //--------------------

        private async Task Save()
        {
            if (Monitor is not null && CanCommunicate)
            {
                if ((VolumeAdjustable) &&
                    (CurrentVolume != initial_data_?.Volume))
                {
                    await HandleCommunicationErrorAsync(() =>
                    {
                        // Only a volume change leads to this profile save; eco setting changes on
                        // their own do not call it.
                        Monitor.Save(SaveParameter.SaveToUsersProfile);
                    });
                }
            }
        }

        private bool HasChanges()
        {
            // Without a snapshot there is nothing to compare against, so nothing counts as
            // changed.
            if (!CanCommunicate || initial_data_ is null)
            {
                return false;
            }

            // For example, if the volume started at 30 and is now 35 with VolumeAdjustable true,
            // this returns true. A difference in a setting that is not adjustable is ignored.
            return
                (VolumeAdjustable && CurrentVolume != initial_data_?.Volume) ||
                (AutoEcoViewAdjustable && AutoEcoViewState != initial_data_?.AutoEcoView) ||
                (EcoViewOptimizerAdjustable && EcoViewOptimizerState != initial_data_?.EcoViewOptimizer);
        }

        private void InitializePageData()
        {
            if (Monitor is null)
            {
                return;
            }

            // The mode is read once and decides the eco settings: sRGB modes block the optimizer,
            // and HDTV shows On for any eco setting that cannot be adjusted.
            var mode = Monitor.FineContrast;
            bool is_srgb = (mode is FineContrast.Srgb or FineContrast.SrgbVideo);
            bool is_hdtv = (mode is FineContrast.Hdtv);

            uint? volume_at_start = null;
            VolumeAdjustable = Monitor.IsVolumeSupported;
            if (VolumeAdjustable)
            {
                //ボリューム属性初期値
                try
                {
                    CurrentVolume = Monitor.Volume;
                    // The starting value is recorded only after a successful read; on failure it
                    // stays null, so Undo leaves the volume alone.
                    volume_at_start = CurrentVolume;
                }
                catch (EmcException e)
                {
                    logger_.Error(e);
                    VolumeAdjustable = false;
                }
            }

            //事前条件を満たしていないエコビューを処理
            Condition? eco_view_at_start = null;
            if (Monitor.IsAutoEcoViewAdjustable(mode))
            {
                //エコビュー初期値
                try
                {
                    // The flag is set before the state, so the change handler runs with the flag
                    // on and writes the value it just read back to the monitor.
                    AutoEcoViewAdjustable = true;
                    AutoEcoViewState = Monitor.AutoEcoView;
                    eco_view_at_start = AutoEcoViewState;
                }
                catch (EmcException e)
                {
                    logger_.Error(e);
                    AutoEcoViewAdjustable = false;
                }
            }
            else
            {
                AutoEcoViewAdjustable = false;
                // Display-only value: On for HDTV, otherwise Off. It is not sent to the monitor,
                // and the snapshot member stays null, so Undo and HasChanges ignore it.
                AutoEcoViewState = is_hdtv ? Condition.On : Condition.Off;
            }

            Condition? eveo_at_start = null;
            // The optimizer can be adjusted only when the monitor supports it and the mode is not
            // an sRGB mode.
            if (
                Monitor.IsEcoViewOptimizerAdjustable &&
                !is_srgb)
            {
                //エコビューオプティマイザ初期値
                try
                {
                    EcoViewOptimizerAdjustable = true;
                    EcoViewOptimizerState = Monitor.EcoViewOptimizer;
                    eveo_at_start = EcoViewOptimizerState;
                }
                catch (EmcException e)
                {
                    logger_.Error(e);
                    EcoViewOptimizerAdjustable = false;
                }
            }
            else
            {
                EcoViewOptimizerAdjustable = false;
                EcoViewOptimizerState = is_hdtv ? Condition.On : Condition.Off;
            }


            // Members stay null for settings that were skipped or failed to read.
            initial_data_ = new(volume_at_start, eco_view_at_start, eveo_at_start);
            // initial_data_ is a plain field, so Undo's enabled state has to be refreshed by hand
            // once the snapshot exists.
            UndoCommand.NotifyCanExecuteChanged();
        }

        private async Task HandleCommunicationErrorAsync(Action action)
        {
            try
            {
                // The monitor call runs off the UI thread; awaiting it rethrows an EmcException
                // here so it can be caught.
                await Task.Run(() =>
                {
                    action();
                });
            }
            catch (EmcException e)
            {
                // A single failure turns off communication for the whole page, which disables Save
                // and Undo.
                CanCommunicate = false;
                logger_.Error(e);
            }
        }

    }   //partial class VolumeAndEcoPageViewModel : ObservableObject, IQueryAttributable 
}   // namespace ScreenInStyle.UI.Contents
