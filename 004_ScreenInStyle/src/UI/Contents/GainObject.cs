/*
 * Keeps one monitor RGB gain in three linked forms: the raw CurrentGain, a percentage copy in
 * Percentage, and a marker position on an a*b* diagram that spans -20 to 20 on each axis. Gain
 * becomes Lab by scaling each channel against the largest one, fixing luminance to the BT.709
 * white and keeping only a and b. The reverse path builds Lab at L=100 and rescales so the
 * strongest channel keeps the previous maximum percentage. Moving the marker, editing a Percentage
 * channel or receiving a new CurrentGain updates the other forms, and the disable_map_update_ and
 * ignore_position_changed_ flags stop those updates from feeding back into each other. Each change
 * made through the marker or a Percentage channel is pushed to a subject that GainChanged samples
 * every 500 ms.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZenlaLio.Colour;
using static ZenlaLio.Emc;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ScreenInStyle.UI.Contents
{
    /// <summary>
    /// GainPanelViewModelの設定をGainに変換してGainChanged経由で通知する
    /// </summary>
    public partial class GainObject : ObservableObject
    {
        /// <summary>
        /// r=g=bのとき`(a, b) == (0, 0)`を返すようにした
        /// </summary>
        public static (double a, double b) MonitorGainToLab(uint gain_r, uint gain_g, uint gain_b)
        {
            // モニタ側でのMixGain対応
            // RGBそれぞれのMixGain値が同じ値のとき、モニター上はRGBそれぞれの低輝度時の色度が異なる可能性がある。
            // MixGain機能を有効にした場合、RGBそれぞれで最大となる値を調整して、その他の値が同じ比率となるように制御される
            // そのため、調整結果を表示する際も、RGBそれぞれで最大となる値を基準に表示する
            uint max_gain = Math.Max(gain_r, Math.Max(gain_g, gain_b));
            // Weights are relative to the largest channel, so (255, 204, 255) gives (1, 0.8, 1)
            // and any equal triple gives (1, 1, 1), the reference white.
            double weight_r = (double)gain_r / max_gain;
            double weight_g = (double)gain_g / max_gain;
            double weight_b = (double)gain_b / max_gain;

            XYZ xyz_w = reference_white_;
            var rgb = new RGB(weight_r, weight_g, weight_b);
            // Only the chromaticity xy is kept from the mixed colour.
            XYZ xyY = rgb.RGB2XYZ(ConversionMatrix.BT709_RGB2XYZ).XYZ2xy();
            // Luminance is replaced by the white's Y, so every gain lands on the same lightness
            // and only a and b vary; with equal channels the result equals the white and a = b =
            // 0.
            XYZ XYZ = XYZ.FromYxy(xyz_w.Y, xyY); // 輝度保存
            CIELAB lab = XYZ.Yxy2XYZ().XYZ2Lab(xyz_w);

            return (lab.a, lab.b);
        }

        public static (uint gain_r, uint gain_g, uint gain_b) LabToMonitorGain(CIELAB in_Lab, int gain_min, int gain_max, double max_gain_percent)
        {
            XYZ xyz_w = reference_white_;
            // Lab goes to XYZ relative to the same white, then to RGB through the inverse BT.709
            // matrix.
            RGB rgb = in_Lab.Lab2XYZ(xyz_w).XYZ2RGB(ConversionMatrix.BT709_XYZ2RGB);

            // 調整結果を色付けして表示する際はRGBそれぞれで最大となる値を基準に変換する
            double max_weight = Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
            // Dividing by the largest component makes it 1 before scaling, e.g. RGB (0.9, 0.6,
            // 0.9) with max_gain_percent 0.8 gives (0.8, 0.533, 0.8); the clamp holds negative
            // components, which occur for Lab points outside the BT.709 gamut, at 0.
            double normalized_r = Math.Clamp(rgb.R / max_weight * max_gain_percent, 0, 1);
            double normalized_g = Math.Clamp(rgb.G / max_weight * max_gain_percent, 0, 1);
            double normalized_b = Math.Clamp(rgb.B / max_weight * max_gain_percent, 0, 1);

            // Maps [0, 1] linearly onto [gain_min, gain_max] and adds 0.5 before truncating, which
            // rounds to nearest for these non-negative values; with range 0 to 100, 0.533 becomes
            // 53.3 + 0.5 = 53.8, then 53.
            uint gain_r = (uint)(gain_min + (gain_max - gain_min) * normalized_r + 0.5);
            uint gain_g = (uint)(gain_min + (gain_max - gain_min) * normalized_g + 0.5);
            uint gain_b = (uint)(gain_min + (gain_max - gain_min) * normalized_b + 0.5);

            // モニター側での丸め処理
            // モニタ側（`EzCommandBase::DoubleToUintValue`）で、内部値に丸める時、
            // 小数点以下は四捨五入されている。内部値のパーセンテージに変換する場合、小数点以下を丸める時は四捨五入が
            // おすすめです、とのこと
            return (gain_r, gain_g, gain_b);
        }
    }

    public partial class GainObject
    {
        /// <summary>
        /// モニター内部のGain値の範囲
        /// </summary>
        public (int gain_min, int gain_max) GainRange { get; set; } = (0, 0xFF);

        /// <summary>
        /// Bounds of the a*b* window shown by the diagram; GainToMapXY divides by their span of 40
        /// while MapXYToGain multiplies by a literal 40, so both must change together.
        /// </summary>
        private const double LAB_A_MIN = -20;
        private const double LAB_A_MAX = 20;
        private const double LAB_B_MIN = -20;
        private const double LAB_B_MAX = 20;
        /// <summary>
        /// Set while a marker move writes back into the gain, so UpdateMarkerPosition does not snap
        /// the marker to the rounded gain's position.
        /// </summary>
        private bool disable_map_update_ = false;
        /// <summary>
        /// Set while UpdateMarkerPosition moves the marker itself, so OnMarkerPositionChanged does
        /// not turn that move into a new gain.
        /// </summary>
        private bool ignore_position_changed_ = false;
        /// <summary>
        /// Last Percentage whose diagram position was inside the adjustable area;
        /// PropagatePropertyChanged restores it when a channel edit lands outside.
        /// </summary>
        private PercentageGain? latest_valid_value_;

        /// <remarks>
        /// モニター側はGain値が連続して送信された場合でも、全てのGain値を処理する
        /// 可能性がある（DDCの仕様上、ネゴシエーションをしていればタイムアウトが発生しないので）。
        /// 大量のGain値を受け取る性能の問題を回避するため、500ミリ秒ごとに最新のGain値のみを通知する
        /// </remarks>
        public IObservable<Gain> GainChanged { get => GainChanged_.Sample(TimeSpan.FromMilliseconds(500)); }
        /// <summary>
        /// Receives each gain from ApplyToCurrentGain; subscribers see it only through GainChanged,
        /// which emits the newest value at the end of each 500 ms window and nothing for a window
        /// with no new value.
        /// </summary>
        private Subject<Gain> GainChanged_ = new Subject<Gain>();

        /// <summary>
        /// マーカーを指定方向に少しだけ動かす。移動先が調整可能範囲外なら動かさない
        /// </summary>
        /// <param name="direction">Up,Down,Left,Right</param>
        public void MoveMarker(string direction)
        {
            (double dx, double dy) delta = direction switch
            {
                "Up" => (0, -0.008),
                "Down" => (0, 0.008),
                "Left" => (-0.008, 0),
                "Right" => (0.008, 0),
                _ => (0, 0)
            };
            // A step of 0.008 of the diagram is 0.32 a* or b* units given the 40-unit span; Up
            // lowers Y, which raises b*, and an unknown direction gives a zero step.
            var new_position = new Microsoft.Maui.Graphics.Point(MarkerPosition.X + delta.dx,
                                                                 MarkerPosition.Y + delta.dy);
            // A successful set runs OnMarkerPositionChanged, which turns the new position into a
            // gain.
            if (CanMarkerMoveTo(new_position))
            {
                MarkerPosition = new_position;
            }
        }

        /// <summary>
        /// Gain to Lab変換に利用する白
        /// </summary>
        private static XYZ reference_white_ { get => new RGB(1, 1, 1).RGB2XYZ(ConversionMatrix.BT709_RGB2XYZ); }

        private void ApplyToCurrentGain()
        {
            latest_valid_value_ = Percentage.Clone();
            // Setting CurrentGain runs OnCurrentGainChanged when the value differs, which rebuilds
            // Percentage from the monitor value and moves the marker unless disable_map_update_ is
            // set.
            CurrentGain = Percentage.ToMonitorGain(GainRange.gain_max);
            // Pushed after that round trip, so subscribers get the same Gain that CurrentGain now
            // holds.
            GainChanged_.OnNext(CurrentGain);
        }

        /// <summary>
        /// マーカーをGainObjectの値に追従させる
        /// </summary>
        private void UpdateMarkerPosition()
        {
            if (disable_map_update_) { return; } // スライダ操作によるマーカー移動を検知し、再度スライダを動かしてしまうのを防ぐ
            ignore_position_changed_ = true;
            var position = GainToMapXY(Percentage);
            // Positions inside the unit square are clamped into the padded adjustable area so the
            // marker is drawn whole; positions outside, meaning a* or b* beyond ±20, are kept so
            // the view can hide the marker.
            if (Rect.FromLTRB(0, 0, 1, 1).Contains(position))
            {
                MarkerPosition = new(Math.Clamp(position.X, DiagramAdjustableArea.Left, DiagramAdjustableArea.Right),
                                     Math.Clamp(position.Y, DiagramAdjustableArea.Top, DiagramAdjustableArea.Bottom));
            }
            else
            {
                // 一致しないとき
                MarkerPosition = GainToMapXY(Percentage);
            }
            ignore_position_changed_ = false;
        }

        private void PropagatePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only channel edits on the current Percentage instance are handled; other senders are
            // ignored.
            if (sender == Percentage)
            {
                var location = GainToMapXY(Percentage);
                // An edit is applied only if the resulting diagram position stays inside the
                // adjustable area, bounds included.
                if (CanMarkerMoveTo(location))
                {
                    ApplyToCurrentGain();
                }
                else
                {
                    // Replacing Percentage, rather than resetting its channels, moves the
                    // subscription to the restored copy through OnPercentageChanged; with no valid
                    // value yet it falls back to all-zero channels.
                    Percentage = latest_valid_value_?.Clone() ?? new();
                }
            }
        }

        /// <summary>
        /// Computed on each read from the current marker and area.
        /// </summary>
        public bool IsAdjustableRange { get => CanMarkerMoveTo(MarkerPosition); }
        /// <param name="position">diagramでの位置</param>
        /// <returns>`MarkerPosition`に`position`を指定できるかどうか</returns>
        private bool CanMarkerMoveTo(Microsoft.Maui.Graphics.Point position)
            => position.X >= DiagramAdjustableArea.Left && position.X <= DiagramAdjustableArea.Right
            && position.Y >= DiagramAdjustableArea.Top && position.Y <= DiagramAdjustableArea.Bottom;

        /// <summary>
        /// 調整範囲（ab = [-20, 20]）をdiagramの座標系へのマッピングする
        /// </summary>
        /// <remarks>モニターがサポートするGain値に変化すると、一致しない</remarks>
        public static Microsoft.Maui.Graphics.Point GainToMapXY(PercentageGain gain)
        {
            (double a, double b) = MonitorGainToLab(gain.Red, gain.Green, gain.Blue);

            // [LAB_A_MIN, LAB_A_MAX] -> [0, 1] に正規化する
            // normalized = (value - min) / (max - min)
            // 縦軸・横軸(b・a)とdiagram(view)の座標系の向きが違うことに注意
            double normalized_x = (a - LAB_A_MIN) / (LAB_A_MAX - LAB_A_MIN);
            // Y is flipped because b* grows upward while view Y grows downward; a = 10, b = 10
            // gives (0.75, 0.25), and a = b = 0 gives the centre (0.5, 0.5).
            double normalized_y = 1.0 - ((b - LAB_B_MIN) / (LAB_B_MAX - LAB_B_MIN));
            return new(normalized_x, normalized_y);
        }

        /// <param name="point">`MarkerPosition` <see cref="https://learn.microsoft.com/ja-jp/dotnet/maui/user-interface/graphics/?view=net-maui-7.0#draw-using-direct-x-y-coordinates">要素に対する座標</see></param>
        /// <remarks>モニターがサポートするGain値に変化すると、一致しない</remarks>
        public static PercentageGain MapXYToGain(Microsoft.Maui.Graphics.Point point, PercentageGain old_gain)
        {
            // Inverse of GainToMapXY with the 40-unit span written out: (0.5, 0.5) gives a = b = 0
            // and (0.75, 0.25) gives a = b = 10.
            double a_8bit = 40 * point.X + LAB_A_MIN;
            double b_8bit = 40 * (1 - point.Y) + LAB_B_MIN;
            // The strongest old channel, as a fraction, becomes the strongest new channel; old
            // (100, 80, 100) gives 1.0, so the new gain also peaks at 100%.
            double max_gain_percent = Math.Max(old_gain.Red, Math.Max(old_gain.Green, old_gain.Blue)) / (double)100;

            (uint gain_r, uint gain_g, uint gain_b) = LabToMonitorGain(CIELAB.FromLab(100, a_8bit, b_8bit),
                                                                       0, // Gainの最小にすると、何かエラーでることがあるので0
                                                                       100,
                                                                       max_gain_percent);
            // Channels are percentages from 0 to 100 at lightness 100; ToMonitorGain later
            // converts them to monitor units.
            return new()
            {
                Red = gain_r,
                Green = gain_g,
                Blue = gain_b,
            };
        }
    }

    public partial class GainObject
    {
        /// <summary>
        /// Set either from outside with a monitor reading or by ApplyToCurrentGain; its change
        /// handler derives Percentage and the marker from it.
        /// </summary>
        [ObservableProperty] private Gain currentGain;
        /// <summary>
        /// Gainのパーセンテージ表記
        /// <see cref="https://learn.microsoft.com/ja-jp/dotnet/communitytoolkit/mvvm/generators/observableproperty?WT.mc_id=MVP_418937#support-for-model-validation">ObservablePropertyの制約</see>により、
        /// フィールドに初期値を設定する必要がある
        /// </summary>
        [ObservableProperty] private PercentageGain percentage = new();
        /// <summary>
        /// マーカーのdiagramでの座標
        /// </summary>
        [ObservableProperty] private Microsoft.Maui.Graphics.Point markerPosition = new Microsoft.Maui.Graphics.Point(0, 0);
        /// <summary>
        /// マーカー移動可能な範囲
        /// </summary>
        /// <remarks>View<see cref="UI.Contents.GainPanelView.xaml.cs">GainPanelView</see>のSizeAllocatedから値が更新される</remarks>
        [ObservableProperty] private Microsoft.Maui.Graphics.Rect diagramAdjustableArea = new Microsoft.Maui.Graphics.Rect(0, 0, 1, 1);

        partial void OnCurrentGainChanged(Gain value)
        {
            // FromMonitor truncates while ToMonitorGain rounds up, so for gain_max of 100 or more
            // a percentage survives the round trip: 50% with 255 gives ceil(127.5) = 128, and 128
            // * 100 / 255 = 50.19 gives 50.
            Percentage = PercentageGain.FromMonitor(value, GainRange.gain_max);
            // Monitor readings count as valid even when they fall outside the adjustable area.
            latest_valid_value_ = Percentage.Clone();
            UpdateMarkerPosition();
        }

        partial void OnPercentageChanged(PercentageGain? oldValue, PercentageGain newValue)
        {
            if (oldValue != null)
            {
                // Detaching keeps edits to a replaced object away from PropagatePropertyChanged;
                // the field initializer bypasses this handler, so subscription starts with the
                // first assignment through the property.
                oldValue.PropertyChanged -= PropagatePropertyChanged;
            }
            newValue.PropertyChanged += PropagatePropertyChanged;
        }

        partial void OnMarkerPositionChanged(Microsoft.Maui.Graphics.Point value)
        {
            if (ignore_position_changed_) { return; } // this.latestGain = サポートしていないGain値のときも、マーカーは所望の位置に動く
            // The flag must be set before Percentage and CurrentGain change, so the chained
            // UpdateMarkerPosition returns early and the marker stays at the dragged point rather
            // than jumping to the rounded gain's point.
            disable_map_update_ = true;
            Percentage = MapXYToGain(value, Percentage);
            ApplyToCurrentGain();
            disable_map_update_ = false;
        }

        partial void OnDiagramAdjustableAreaChanged(Microsoft.Maui.Graphics.Rect value)
        {
            // Re-clamps the marker into the new padded area after a resize.
            UpdateMarkerPosition();
        }

        /// <summary>
        /// パーセンテージ表記のgain値
        /// </summary>
        public partial class PercentageGain : ObservableObject
        {
            [ObservableProperty] private uint red;
            [ObservableProperty] private uint green;
            [ObservableProperty] private uint blue;

            /// <summary>
            /// MemberwiseClone makes a shallow copy of the whole object.
            /// </summary>
            public PercentageGain Clone() => (PercentageGain)MemberwiseClone();

            public Gain ToMonitorGain(int gain_max)
            {
                // Rounds up, so 50% with gain_max 255 gives 128 and 1% gives 3 (2.55 rounded up).
                Func<double, uint> each_percent_to_uint = (double value) => (uint)Math.Ceiling(value * gain_max / 100);
                return new(each_percent_to_uint(Red), each_percent_to_uint(Green), each_percent_to_uint(Blue));
            }

            /// <summary>
            /// モニターから取得したGainの値を変換する
            /// </summary>
            public static PercentageGain FromMonitor(Gain value, int gain_max)
            {
                // A null reading or a zero range yields all-zero percentages instead of a division
                // by zero.
                if (value is null || gain_max == 0) { return new(); }
                // Truncates toward zero, so 128 of 255 gives 50.
                Func<uint, uint> percent_from_uint = (uint a) => (uint)(a * 100.0 / gain_max);
                return new()
                {
                    Red = percent_from_uint(value.Red),
                    Green = percent_from_uint(value.Green),
                    Blue = percent_from_uint(value.Blue),
                };
            }
        }
    }
}
