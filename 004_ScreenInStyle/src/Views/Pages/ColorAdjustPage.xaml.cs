/*
 * Runs a monitor colour-adjustment page. When the page becomes visible it reads the selected
 * monitor's colour mode, brightness, colour temperature, gamma and RGB gains into a State
 * snapshot, keeps one copy as a baseline and edits the other as the user works the combo boxes,
 * the numeric boxes or a dot on a colour canvas. Most edits go to the monitor at once through
 * lock-guarded wrapper methods; brightness goes through a 200 ms sampling pipeline. After each
 * edit, reflectState redraws every control from _currentState with its handlers detached. Dot
 * positions and gains are converted through CIELAB a/b using native libcolour calls. On hide, OK
 * writes and saves the edited state, otherwise the baseline is written back, and a multi-monitor
 * sync is requested.
 */
using ScreenInStyle.Common;
using ScreenInStyle.Controllers;
using ScreenInStyle.Libs.Emerror;
using ScreenInStyle.Models;
using ScreenInStyle.Views.Common;
using ScreenInStyle.Views.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Reactive.Subjects;


namespace ScreenInStyle.Views.Pages
{
    /// <summary>
    /// ColorAdjustPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ColorAdjustPage : UserControl, IDisposable
    {
        /// <summary>
        /// Public entry point for disposal; it is also wired to Unloaded in the constructor, so the
        /// brightness pipeline is torn down when the control leaves the visual tree.
        /// </summary>
        public void Dispose() => Dispose(true);

        /// <summary>
        /// Standard dispose pattern. Only managed Rx objects are released, and only when disposing
        /// is true. The _disposed flag makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second Dispose, for example an explicit call after Unloaded has
            // already disposed the page.
            if (_disposed) return;

            if (disposing)
            {
                // The subscription is disposed before the subject it listens to, so no sampled
                // value is delivered while the subject is being completed.
                _brightnessSubscription?.Dispose();
                _brightnessSubject?.Dispose();
            }

            // Set even when disposing is false, so later calls return immediately.
            _disposed = true;
        }

        /// <summary>
        /// Builds the page with empty state. Real monitor data is loaded only when the control
        /// becomes visible, through UserControl_IsVisibleChanged and init.
        /// </summary>
        public ColorAdjustPage()
        {
            InitializeComponent();

            // Holds the full-screen white windows opened by showWhitePatchButton_Click, one per
            // screen device name.
            this._whitePatchList = new List<WhitePatch>();
            this._initialState = default(State);
            // Both snapshots start as all-default structs with isUsbAvailable false, so any
            // reflectState before init would render the page disabled.
            this._currentState = default(State);

            // Setup brightness throttling pipeline (200ms window)
            _brightnessSubscription = _brightnessSubject
                .Sample(TimeSpan.FromMilliseconds(200))
                .ObserveOnDispatcher()
                .Subscribe(value => SetBrightnessInternal(value));

            // Ties disposal to Unloaded. The sampling subscription built just above pushes the
            // most recent brightness at most once per 200 ms and delivers it on the dispatcher, so
            // SetBrightnessInternal runs on the UI thread alongside the other handlers.
            this.Unloaded += (s, e) => Dispose();
        }

        /// <summary>
        /// Monitor that every read and write on this page targets. It is dereferenced in init
        /// through getCurrentStateFromMonitor, so it must be set before the page becomes visible.
        /// </summary>
        public Monitor SelectedMonitor;
        /// <summary>
        /// Entries are added only for screens not already in the list, and the list is emptied in
        /// one go by close_all_white_patch.
        /// </summary>
        List<WhitePatch> _whitePatchList;
        /// <summary>
        /// Baseline read from the monitor on show, after a colour mode switch and after a reset.
        /// Undo and cancel write it back, and isSame compares it with _currentState to decide on
        /// saving and on enabling Undo.
        /// </summary>
        State _initialState;
        /// <summary>
        /// Working copy that handlers mutate before writing to the monitor. Because State is a
        /// struct, assigning _initialState to it copies the fields, while the list fields stay
        /// shared references.
        /// </summary>
        State _currentState;
        /// <summary>
        /// Cleared by init on every show and set by okButton_Click. The hide path reads it to
        /// choose between applying and saving _currentState or restoring _initialState.
        /// </summary>
        bool _exitByOk;
        IDisposable _brightnessSubscription;
        /// <summary>
        /// Receives every brightness change from the numeric box. Only the sampled values reach the
        /// monitor, so rapid spinning produces at most one USB write per 200 ms window.
        /// </summary>
        readonly Subject<decimal> _brightnessSubject = new Subject<decimal>();
        private bool _disposed;

        /// <summary>
        /// Channel triple as laid out inside the Colour union; its three doubles share storage with
        /// the first three doubles of every other view.
        /// </summary>
        public struct RGB
        {
            public double R;
            public double G;
            public double B;
        }

        /// <summary>
        /// X, Y and Z tristimulus values followed by the x and y chromaticity fields. Callers read
        /// or write whichever fields the native call uses.
        /// </summary>
        public struct XYZ
        {
            public double X; public double Y; public double Z;
            public double x; public double y;// = [X, Y] / (X + Y + Z)
        }

        // XYZ = [X, Y, Z]
        // x = X / (X + Y + Z), y = Y / (X + Y + Z), z = Z / (X + Y + Z), x + y + z = 1
        [DllImport("libcolour.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern NativeMethods.EmError Colour_Yxy2XYZ(
            out Colour outXYZ,
            [MarshalAs(UnmanagedType.Struct)] Colour inYxy);


        /// <summary>
        /// Four-double view of the Colour union; it is not read or written anywhere in this class.
        /// </summary>
        public struct CMYK
        {
            public double C; public double M; public double Y; public double K;
        }

        /// <summary>
        /// Lab view of the union. convertGainToAb reads a and b from it, and calculateMonitorGain
        /// writes L, a and b into it before calling Colour_Lab2XYZ.
        /// </summary>
        public struct CIELAB
        {
            public double L; public double a; public double b; public double C; public double h;
        }

        /// <summary>
        /// Explicit layout with every member at offset 0 turns Colour into a union: writing
        /// c.cielab.L writes the same eight bytes as xyz.X and rgb.R. This lets one struct type be
        /// passed by value to all of the native conversions.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Colour
        {
            [FieldOffset(0)] public CMYK cmyk;
            [FieldOffset(0)] public RGB rgb;
            [FieldOffset(0)] public XYZ xyz;
            /// <summary>
            /// 32-bit view overlapping the first four bytes of the doubles. No code in this class
            /// reads or writes it.
            /// </summary>
            [FieldOffset(0)] public uint T;
            [FieldOffset(0)] public CIELAB cielab;
        };

        /// <summary>
        /// Convert Lab to XYZ, BT. 709
        /// </summary>
        /// <param name="outXYZ">Output XYZ</param>
        /// <param name="inLab">Input L*a*b*</param>
        /// <param name="whiteXYZ">Reference white T.SPD(Standard D65) CIE1964</param>
        /// <returns></returns>
        [DllImport("libcolour.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.U4)]
        static extern NativeMethods.EmError Colour_Lab2XYZ(out Colour outXYZ, [MarshalAs(UnmanagedType.Struct)] Colour inLab, [MarshalAs(UnmanagedType.Struct)] Colour whiteXYZ);

        /// <summary>
        /// Convert XYZ to L*a*b*
        /// </summary>
        /// <param name="outLab">Output L*a*b*</param>
        /// <param name="inXYZ">Input XYZ</param>
        /// <param name="whiteXYZ">Reference white XYZ</param>
        /// <returns></returns>
        /// <remarks>
        /// <see cref="inXYZ"/> and <see cref="whiteXYZ"/> should use the same coordinate,
        /// e.g.) inXYZ is BT.709 and whiteXYZ is T.SPD(Standard D65) CIE1964.
        /// </remarks>
        [DllImport("libcolour.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern NativeMethods.EmError Colour_XYZ2Lab(out Colour outLab, [MarshalAs(UnmanagedType.Struct)] Colour inXYZ, [MarshalAs(UnmanagedType.Struct)] Colour whiteXYZ);

        /// <summary>
        /// Converts XYZ to chromaticity. convertGainToAb feeds its output straight into
        /// Colour_Yxy2XYZ after overwriting the Y field.
        /// </summary>
        [DllImport("libcolour.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        static extern NativeMethods.EmError Colour_XYZ2xy(out Colour outxy, [MarshalAs(UnmanagedType.Struct)] Colour inXYZ);

        /// <summary>
        /// Snapshot of every value the page shows for one monitor, including the option lists used
        /// to fill the combo boxes. isUsbAvailable is true only when getCurrentStateFromMonitor
        /// finished every read. Handlers clear it on any failed write, and reflectState then
        /// disables the page.
        /// </summary>
        struct State
        {
            public List<KeyValuePair<uint, string>> colorModes;
            public uint colorModeCurrent;
            public uint brightnessCurrent;
            public List<KeyValuePair<uint, string>> colorTemperatures;
            public uint colorTemperatureCurrent;
            public List<KeyValuePair<double, string>> gammas;
            public double gammaCurrent;
            public double posX;
            public double posY;
            public int gainMax;
            public int gainMin;
            public uint gainR;
            public uint gainG;
            public uint gainB;
            public uint gainR_percent;
            public uint gainG_percent;
            public uint gainB_percent;
            public bool isAevEnabled;
            public bool isUsbAvailable;
        }

        /// <summary>
        /// Pairs a white patch window with the device name of the screen it covers, so a second
        /// click does not open a duplicate on the same screen.
        /// </summary>
        struct WhitePatch
        {
            public WhitePatchWindow window;
            public string deviceName;
        }

        /// <summary>
        /// Visibility drives the page life cycle. Showing reloads the stored settings and the
        /// circadian temp copy that isCircadianActivated reads, then reads the monitor. Hiding
        /// closes the white patches and settles the monitor state.
        /// </summary>
        void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Runs before init so that circadianConfigTemp, which decides whether colour
                // temperature and gain are locked, reflects the stored settings when the controls
                // are first enabled.
                App.appController.settingController.deserialize(false);
                App.appController.settingController.circadianConfigTemp =
                    App.appController.settingController.circadianConfig.getCopy();
                this.init();
            }
            else
            {
                // Closing the patches here also resets Topmost on the hosting window.
                this.close_all_white_patch();

                // Nothing is written or synced when the last monitor read or write failed, because
                // the monitor state is unknown.
                if (this._currentState.isUsbAvailable == true)
                {
                    if (this._exitByOk == true)
                    {
                        // 現在のmonitorに設定値が反映されていなければ反映する
                        if (this.applySettings(this._currentState) == false)
                        {
                            // A failed write ends the hide path early, so nothing is saved and no
                            // multi-monitor sync is requested.
                            return;
                        }

                        // Saving happens only when a compared field differs. Dot position and the
                        // derived percentages are not compared, so moving the dot back to the same
                        // gains saves nothing.
                        if (this.isSame(this._initialState, this._currentState) == false)
                        {
                            // The save result is not checked here; the sync request below runs
                            // either way.
                            this.saveColorSettings(SelectedMonitor);
                        }
                    }
                    else
                    {
                        // 現在のmonitorが保存済みの色設定になっていなかったら反映する
                        this.applySettings(this._initialState);
                    }

                    // Runs after both the OK and the cancel branch, so other monitors are asked to
                    // follow this monitor's final state whichever way the page was left.
                    App.appController.multiMonitorSyncController.RequestMultiMonitorSync(SelectedMonitor.serial, SelectedMonitor.product);
                }
            }
        }

        /// <summary>
        /// Switching mode replaces the whole baseline: pending edits are saved first, the mode is
        /// written, and then every value is re-read, because other parameters and their enabled
        /// flags depend on the mode.
        /// </summary>
        private void colorModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 色モードを切り替える前に、変更済みの色設定を保存する
            if (isSame(_initialState, _currentState) == false)
            {
                // If the save fails the mode is not changed. The page is redrawn with the old
                // mode's params and USB marked unavailable, which disables every panel.
                if (this.saveColorSettings(SelectedMonitor) == false)
                {
                    // Setting this false makes reflectState take its disabled branch and show the
                    // USB warning.
                    _currentState.isUsbAvailable = false;

                    Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, _currentState.colorModeCurrent);
                    reflectState(ref this._currentState, colorParams);

                    return;
                }
            }

            // SelectedValue can be null when reflectState clears or rebinds the list. In that case
            // nothing is written and the state is left untouched.
            if (colorModeComboBox.SelectedValue is not null)
            {

                // setColorMode skips the write when the monitor already reports the requested
                // mode, and fails when the mode cannot be read.
                if (setColorMode(SelectedMonitor, (uint)colorModeComboBox.SelectedValue) == false)
                {
                    _currentState.isUsbAvailable = false;

                    Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, _currentState.colorModeCurrent);
                    reflectState(ref this._currentState, colorParams);

                    return;
                }

                // The new mode's values become the new baseline, so Undo after a mode switch
                // returns to the values read in the new mode, not to the previous mode.
                State tempState = this.getCurrentStateFromMonitor(SelectedMonitor);
                this._initialState = tempState;
                this._currentState = this._initialState;

                // The params are looked up for the mode just read back from the monitor rather
                // than for the combo selection, so the enabled panels match what the monitor
                // reports.
                Dictionary<ColorMode.ColorParams, bool> colorParams_2 = getColorParams(SelectedMonitor, tempState.colorModeCurrent);
                reflectState(ref this._currentState, colorParams_2);
            }
        }

        // Throttled entry: enqueue latest value to the subject pipeline
        private void RequestSetBrightness(decimal value)
        {
            // Only queues the value. The sampled subscription created in the constructor later
            // calls SetBrightnessInternal on the dispatcher with the most recent value.
            _brightnessSubject.OnNext(value);
        }

        // Applies the throttled brightness value to the monitor
        private void SetBrightnessInternal(decimal value)
        {
            // The decimal is truncated toward zero, so 42.9 becomes 42. setBrightness then skips
            // the write when the monitor already reports that value.
            uint brightnessValue = (uint)value;
            if (!setBrightness(SelectedMonitor, brightnessValue, out _))
            {
                // A failed write is only recorded here. The page is not redrawn until the next
                // handler calls reflectState.
                _currentState.isUsbAvailable = false;
            }
        }

        /// <summary>
        /// The state and controls are updated at once, while the USB write is deferred through the
        /// sampled pipeline. Because reflectState detaches this handler while it resets the numeric
        /// box, the redraw does not re-enter here.
        /// </summary>
        private void brightnessNumericalUpDown_ValueChanged(object sender, decimal e)
        {
            // Update model immediately for responsive UI
            this._currentState.brightnessCurrent = (uint)brightnessNumericalUpDown.Value;

            // Defer heavy / potentially blocking native communication
            RequestSetBrightness(brightnessNumericalUpDown.Value);

            // Redrawing here refreshes the Undo button, which compares brightnessCurrent with the
            // baseline.
            var colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams);
        }

        /// <summary>
        /// A colour temperature preset is expanded into its stored R/G/B gains, and the dot is
        /// moved to the a/b those gains produce. The preset id is sent to the monitor rather than
        /// the gains.
        /// </summary>
        private void colorTemperatureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 選択した色温度の値はゲインに直接変換する
            this._currentState.colorTemperatureCurrent = (uint)colorTemperatureComboBox.SelectedValue;
            // First throws if no entry has this key. The combo list is built from
            // gainOfEachColorTemperature, so every selectable key has a matching entry.
            var gain = SelectedMonitor.gainOfEachColorTemperature.First(gain => gain.Key == this._currentState.colorTemperatureCurrent);
            this._currentState.gainR = gain.Value.Item1;
            this._currentState.gainG = gain.Value.Item2;
            this._currentState.gainB = gain.Value.Item3;
            // Keeps the numeric boxes consistent with the preset gains; for example a gain of 230
            // shows as 230*100/255 = 90 percent.
            this.calculateGainPercent(ref this._currentState);

            // 画面上のドットの色位置をゲイン初期化後の見た目に合わせる
            // ゲインを直接変更しているため、convert〇〇メソッド内での計算結果がestimatedに格納される
            this.convertGainToAb(this._currentState.gainR, this._currentState.gainG, this._currentState.gainB, out var estimatedA, out var estimatedB);
            this.convertAbToPosition(estimatedA, estimatedB, this.canvas.Width, this.canvas.Height, out double estimatedPosX, out double estimatedPosY);
            this._currentState.posX = estimatedPosX;
            this._currentState.posY = estimatedPosY;

            // USB通信開始
            uint value = (uint)colorTemperatureComboBox.SelectedValue;
            // isChanged is not used. A failed write only marks USB unavailable, and the redraw
            // below then disables the page.
            if (setColorTemperature(SelectedMonitor, value, out bool isChanged) == false)
            {
                _currentState.isUsbAvailable = false;
            }

            Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams);
        }

        /// <summary>
        /// Stores the chosen gamma and writes it. setGamma skips the write when the monitor's gamma
        /// is within 0.01 of the value.
        /// </summary>
        private void gammaComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast assumes a selection exists. reflectState detaches this handler before it
            // sets SelectedIndex to -1, so that change never reaches here.
            this._currentState.gammaCurrent = (double)gammaComboBox.SelectedValue;

            if (setGamma(SelectedMonitor, (double)gammaComboBox.SelectedValue, out bool isChanged) == false)
            {
                _currentState.isUsbAvailable = false;
            }

            Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams);
        }

        /// <summary>
        /// Opens one white full-screen window per connected screen and raises this page's window
        /// above them. Closing any patch closes them all through close_all_white_patch_handler.
        /// </summary>
        private void showWhitePatchButton_Click(object sender, RoutedEventArgs e)
        {
            // The return value is not used; the screens come from
            // System.Windows.Forms.Screen.AllScreens below.
            App.appController.monitorController.monitorList();

            System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
            foreach (System.Windows.Forms.Screen s in screens)
            {
                // Screens that already have a patch, matched by device name, are skipped, so
                // repeated clicks add only windows for newly attached screens.
                if (this._whitePatchList.FindIndex(w => w.deviceName == s.DeviceName) == -1)
                {
                    System.Drawing.Rectangle screenRect = s.WorkingArea;
                    screenRect.Height -= 1;
                    var window = new WhitePatchWindow();
                    window.SetWindowLocationInPhysicalCoordinate(screenRect);
                    // Subscribed before Show so that closing this window by any means triggers
                    // closing of all patches.
                    window.Closed += this.close_all_white_patch_handler;
                    window.Show();
                    this._whitePatchList.Add(
                        new WhitePatch()
                        {
                            window = window,
                            deviceName = s.DeviceName
                        }
                    );
                }
            }

            // Keeps the adjustment window usable above the full-screen patches.
            // close_all_white_patch sets it back to false.
            var currentWindow = Window.GetWindow(this);
            currentWindow.Topmost = true;
        }

        /// <summary>
        /// A click inside the allowed area moves the dot and writes the new gains. Focus goes to
        /// the image so the arrow keys in image_KeyDown keep working afterwards.
        /// </summary>
        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(image);
            if (updateGainFromPosition(pos.X, pos.Y))
            {
                image.Focus();
                // Marked handled only when the click was accepted. Clicks near the edge fall
                // through to other handlers.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Dragging with the left button held re-runs the same position-to-gain conversion on every
        /// move, and each accepted move sends a gain write.
        /// </summary>
        private void image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point pos = e.GetPosition(image);
                if (updateGainFromPosition(pos.X, pos.Y))
                {
                    image.Focus();
                }
            }
        }

        /// <summary>
        /// Arrow keys nudge the dot by one canvas unit. Up lowers y, which convertPositionToAB maps
        /// to a larger b.
        /// </summary>
        private void image_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                double pos_x = this._currentState.posX;
                double pos_y = this._currentState.posY;

                switch (e.Key)
                {
                    case Key.Left:
                        pos_x -= 1d;
                        break;
                    case Key.Right:
                        pos_x += 1d;
                        break;
                    case Key.Up:
                        pos_y -= 1d;
                        break;
                    case Key.Down:
                        pos_y += 1d;
                        break;
                    default:
                        break;
                }

                // Out-of-range moves are rejected inside updateGainFromPosition, yet the key is
                // still marked handled so focus stays on the image.
                updateGainFromPosition(pos_x, pos_y);
                image.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// The four arrow buttons mirror the arrow keys: each moves one unit from the stored
        /// position and relies on updateGainFromPosition for the bounds check.
        /// </summary>
        private void sisArrowLeftButton_Click(object sender, RoutedEventArgs e)
        {
            double pos_x = this._currentState.posX;
            double pos_y = this._currentState.posY;
            updateGainFromPosition(pos_x - 1d, pos_y);
        }

        private void sisArrowRightButton_Click(object sender, RoutedEventArgs e)
        {
            double pos_x = this._currentState.posX;
            double pos_y = this._currentState.posY;
            updateGainFromPosition(pos_x + 1d, pos_y);
        }

        private void sisArrowUpButton_Click(object sender, RoutedEventArgs e)
        {
            double pos_x = this._currentState.posX;
            double pos_y = this._currentState.posY;
            updateGainFromPosition(pos_x, pos_y - 1d);
        }

        private void sisArrowDownButton_Click(object sender, RoutedEventArgs e)
        {
            double pos_x = this._currentState.posX;
            double pos_y = this._currentState.posY;
            updateGainFromPosition(pos_x, pos_y + 1d);
        }

        /// <summary>
        /// All three numeric boxes are read whichever one changed. The percentages are mapped to a
        /// 0–255 gain, and the result is accepted only if its dot lands inside the canvas;
        /// otherwise the redraw resets the boxes to the stored percentages.
        /// </summary>
        private void rgbGainNumericalUpDown_ValueChanged(object sender, decimal e)
        {
            // Rounds up: 50 percent gives ceil(127.5) = 128, and calculateGainPercent maps 128
            // back to 12800/255 = 50, so the percentage survives the round trip.
            Func<double, uint> mapToGain = (input) => (uint)Math.Ceiling(input * 255d / 100d);

            uint rgain_percent = (uint)rGainNumericalUpDown.Value;
            uint ggain_percent = (uint)gGainNumericalUpDown.Value;
            uint bgain_percent = (uint)bGainNumericalUpDown.Value;
            uint rgain = mapToGain(rgain_percent);
            uint ggain = mapToGain(ggain_percent);
            uint bgain = mapToGain(bgain_percent);

            // The dot position is derived from the new gains so that the bounds check and the
            // ellipse use the same geometry as clicks on the canvas.
            convertGainToAb(rgain, ggain, bgain, out double a, out double b);
            convertAbToPosition(a, b, this.canvas.Width, this.canvas.Height, out double pos_x, out double pos_y);
            if (isValidPostionToSetGain(pos_x, pos_y))
            {
                this._currentState.gainR = rgain;
                this._currentState.gainG = ggain;
                this._currentState.gainB = bgain;
                this._currentState.gainR_percent = rgain_percent;
                this._currentState.gainG_percent = ggain_percent;
                this._currentState.gainB_percent = bgain_percent;
                this._currentState.posX = pos_x;
                this._currentState.posY = pos_y;
                // Zero marks the gains as manual. applySettings only writes gains when
                // colorTemperatureCurrent is 0.
                this._currentState.colorTemperatureCurrent = 0;

                if (setGain(SelectedMonitor, rgain, ggain, bgain, out bool _) == false)
                {
                    _currentState.isUsbAvailable = false;
                }

                Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
                reflectState(ref this._currentState, colorParams);
            }
            else
            {
                // Runs reflectState with the unchanged state so that the rejected numeric values
                // are overwritten by the stored percentages.
                Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
                reflectState(ref this._currentState, colorParams);
            }
        }

        /// <summary>
        /// Writes the baseline back to the monitor and copies it into the working state only if
        /// every write succeeded. On failure _currentState keeps the edits and the page is
        /// disabled.
        /// </summary>
        private void undoButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.applySettings(this._initialState) == false)
            {
                _currentState.isUsbAvailable = false;

                Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, _currentState.colorModeCurrent);
                reflectState(ref this._currentState, colorParams);

                return;
            }

            this._currentState = this._initialState;

            Dictionary<ColorMode.ColorParams, bool> colorParams_2 = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams_2);
        }

        /// <summary>
        /// Asks the monitor to reset its colour settings, then re-reads everything, so the reset
        /// values become the new baseline and Undo cannot return to the values from before the
        /// reset.
        /// </summary>
        private void colorResetButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.resetColorSettings(SelectedMonitor) == false)
            {
                _currentState.isUsbAvailable = false;

                Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, _currentState.colorModeCurrent);
                reflectState(ref this._currentState, colorParams);

                return;
            }

            State tempState = this.getCurrentStateFromMonitor(SelectedMonitor);
            this._initialState = tempState;
            this._currentState = this._initialState;

            Dictionary<ColorMode.ColorParams, bool> colorParams_2 = getColorParams(SelectedMonitor, tempState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams_2);
        }

        /// <summary>
        /// The flag must be set before switching pages, because the hide path of
        /// UserControl_IsVisibleChanged reads it to decide between applying and saving or
        /// restoring.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            this._exitByOk = true;
            App.appController.windowController.switchPage(WindowController.WindowType.Home, true);
        }

        /// <summary>
        /// Loads a fresh snapshot from the monitor, makes it both baseline and working state, and
        /// draws it. This leaves Undo disabled until the first edit.
        /// </summary>
        private void init()
        {
            State tempState = this.getCurrentStateFromMonitor(SelectedMonitor);
            this._initialState = tempState;
            this._currentState = this._initialState;

            Dictionary<ColorMode.ColorParams, bool> colorParams = getColorParams(SelectedMonitor, this._currentState.colorModeCurrent);
            reflectState(ref this._currentState, colorParams);
            // Cleared after every show, so only an OK press during this visit causes the hide path
            // to save.
            this._exitByOk = false;
        }

        /// <summary>
        /// Returns the parameter-enabled map of the first monitor colour mode with this id, or null
        /// when the monitor does not list the mode. reflectState treats null as USB unavailable and
        /// disables the page.
        /// </summary>
        private Dictionary<ColorMode.ColorParams, bool>? getColorParams(Monitor monitor, uint colorModeCurrent)
        {
            var colorModes = monitor.colorModes.Where(colorMode => colorMode.id == colorModeCurrent);
            if (colorModes.Count() > 0)
            {
                return colorModes.First().colorParams;
            }

            return null;
        }

        /// <summary>
        /// Keeps the dot's centre at least half an ellipse width from every canvas edge. With a
        /// 200×200 canvas and a 10-wide ellipse, x and y must each lie in [5, 195].
        /// </summary>
        private bool isValidPostionToSetGain(double x, double y)
        {
            double lowerLimit_x = ellipse.Width / 2d;
            double lowerLimit_y = ellipse.Width / 2d;
            double upperLimit_x = (canvas.Width) - lowerLimit_x;
            double upperLimit_y = (canvas.Height) - lowerLimit_y;

            return lowerLimit_x <= x && x <= upperLimit_x && lowerLimit_y <= y && y <= upperLimit_y;
        }

        /// <summary>
        /// Converts a canvas point to a/b, then to gains that keep the current brightest channel
        /// level, and writes them. Returns false without any change when the point is outside
        /// isValidPostionToSetGain, which callers use to decide focus and Handled.
        /// </summary>
        private bool updateGainFromPosition(double x, double y)
        {
            if (isValidPostionToSetGain(x, y))
            {
                // Uses the largest current percentage as the target for the brightest channel.
                // With 100/90/80 percent the factor is 1.0, so one channel stays at full gain
                // while the others move.
                double max_gain_percent = Math.Max(Math.Max(_currentState.gainR_percent, _currentState.gainG_percent), _currentState.gainB_percent) / 100d;
                convertPositionToAB(canvas.Width, canvas.Height, x, y, out double a, out double b);
                convertAbToGain(a, b, _currentState.gainMin, _currentState.gainMax, max_gain_percent, out uint rgain, out uint ggain, out uint bgain);
                _currentState.posX = x;
                _currentState.posY = y;
                _currentState.gainR = rgain;
                _currentState.gainG = ggain;
                _currentState.gainB = bgain;
                calculateGainPercent(ref _currentState);
                // Dragging the dot always leaves preset mode, so applySettings will write the
                // gains directly.
                _currentState.colorTemperatureCurrent = 0;

                if (setGain(SelectedMonitor, _currentState.gainR, _currentState.gainG, _currentState.gainB, out bool _) == false)
                {
                    _currentState.isUsbAvailable = false;
                }

                Dictionary<ColorMode.ColorParams, bool> colorParams_2 = getColorParams(SelectedMonitor, _currentState.colorModeCurrent);
                reflectState(ref _currentState, colorParams_2);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear map from the canvas to a 40-wide a/b square, with y flipped so that up means
        /// larger b. On a 200×200 canvas, x=150 and y=50 give ratios 0.75 and 0.75, so a = b = 10.
        /// </summary>
        private void convertPositionToAB(double width, double height, double x, double y, out double a, out double b)
        {
            // posX: [0, width], posY: [0, height]
            // a: [-20, 20], b: [-20, 20]
            // 20, -20にしている理由はUIのデザイン
            // ほんとならもっと広い範囲が可能だと思うが、人間の色知覚を考えると10-20%くらいの調整が一番しやすいと思う
            double ratio_x = x / width; // [0, 1.0]
            double ratio_y = (height - y) / height; // [0, 1.0]

            a = 40d * ratio_x - 20d; // [-20, 20]
            b = 40d * ratio_y - 20d; // [-20, 20]
        }

        /// <summary>
        /// Inverse of convertPositionToAB: a=10 and b=10 on a 200×200 canvas give x=30/40*200=150
        /// and y=200-150=50. Values outside ±20 land outside the canvas and are then rejected by
        /// isValidPostionToSetGain.
        /// </summary>
        private void convertAbToPosition(double a, double b, double width, double height, out double x, out double y)
        {
            x = (a - (-20d)) / 40d * width;
            y = height - (b - (-20d)) / 40d * height;
        }

        /// <summary>
        /// Always uses lightness 100 against the reference white from getReferenceWhite, so only
        /// the hue direction of a/b affects the gain ratios; overall level comes from
        /// max_gain_percent.
        /// </summary>
        private void convertAbToGain(double a, double b, int min_gain, int max_gain, double max_gain_percent, out uint rgain, out uint ggain, out uint bgain)
        {
            var whiteXYZ = this.getReferenceWhite();
            this.calculateMonitorGain(100d, a, b, whiteXYZ, min_gain, max_gain, max_gain_percent, out rgain, out ggain, out bgain);
        }

        /// <summary>
        /// Estimates where given gains sit on the a/b canvas. The gains are scaled so the largest
        /// becomes 1, mixed through the sRgb2xyz matrix, reduced to chromaticity, rebuilt at the
        /// reference white's luminance and converted to Lab.
        /// </summary>
        private void convertGainToAb(uint rgain, uint ggain, uint bgain, out double a, out double b)
        {
            // Dividing by the largest gain makes the result depend only on the ratios between
            // channels. For example 255/255/255 and 128/128/128 both map to the same a/b.
            uint maxGain = Math.Max(Math.Max(rgain, ggain), bgain);
            // この掛け算は色を反映する順番(例: rgb, grb, rbg, gbr, brg, bgr)で変化する。
            // なぜならゲイン値と表示型であるMagiqはiVCPに対する書き込みのタイミングがバラバラだからだと考えられる。
            // それなので、この計算結果は近似値となる。精度の向上のためにユーザに直接ゲインを変更してもらうのは良い案ではないだろう。
            double rgain_percent = (double)rgain / maxGain;
            double ggain_percent = (double)ggain / maxGain;
            double bgain_percent = (double)bgain / maxGain;
            var sRgb2xyz = new List<double>()
            {
                4.1245300000e+1, 3.5758000000e+1, 1.8042300000e+1,
                2.1267100000e+1, 7.1516000000e+1, 7.2169000000e+0,
                1.9334000000e+0, 1.1919300000e+1, 9.5022700000e+1
            };
            // Starts from the default Colour so that fields not written below are zero before the
            // struct is passed to native code.
            Colour RGB = default(Colour);
            RGB.xyz.X = sRgb2xyz[0] * rgain_percent + sRgb2xyz[1] * ggain_percent + sRgb2xyz[2] * bgain_percent;
            RGB.xyz.Y = sRgb2xyz[3] * rgain_percent + sRgb2xyz[4] * ggain_percent + sRgb2xyz[5] * bgain_percent;
            RGB.xyz.Z = sRgb2xyz[6] * rgain_percent + sRgb2xyz[7] * ggain_percent + sRgb2xyz[8] * bgain_percent;
            Colour whiteXYZ = this.getReferenceWhite();
            Colour xy;
            Colour_XYZ2xy(out xy, RGB);
            // Overwrites the luminance with the reference white's, so the Lab lightness is taken
            // from the white rather than from the gains and a/b carry only the chromaticity.
            xy.xyz.Y = whiteXYZ.xyz.Y;
            Colour XYZ;
            Colour_Yxy2XYZ(out XYZ, xy);
            Colour Lab;
            Colour_XYZ2Lab(out Lab, XYZ, whiteXYZ);
            a = Lab.cielab.a;
            b = Lab.cielab.b;
        }

        /// <summary>
        /// Converts Lab to XYZ in native code, applies the xyz2rgb matrix, then normalises the
        /// channels so the largest equals max_gain_percent. Each channel is clamped to [0,1] and
        /// mapped into [min_gain, max_gain] with rounding.
        /// </summary>
        private void calculateMonitorGain(double L, double a, double b, Colour whiteXYZ, int min_gain, int max_gain, double max_gain_percent, out uint rgain, out uint ggain, out uint bgain)
        {
            // The Lab fields overlap the XYZ fields in the Colour union, so the struct starts from
            // default to avoid leaving other bytes set.
            Colour c = default(Colour);
            c.cielab.L = L;
            c.cielab.a = a;
            c.cielab.b = b;
            Colour XYZ;
            Colour_Lab2XYZ(out XYZ, c, whiteXYZ);
            var xyz2rgb = new List<double>()
            {
                3.2405000000e-2, -1.5372000000e-2, -4.9854000000e-3,
                -9.6925000000e-3, 1.8760000000e-2, 4.155600000e-4,
                5.5647000000e-4, -2.0404000000e-3, 1.0573000000e-2
            };
            // この掛け算は色を反映する順番(例: rgb, grb, rbg, gbr, brg, bgr)で変化する。
            // なぜならゲイン値と表示型であるMagiqはiVCPに対する書き込みのタイミングがバラバラだからだと考えられる。
            // それなので、ここで計算した結果を反映しても思ったような色にはならない。
            // スライダだと無理やり色応答を合わせているが、計算結果と実機の出力結果には乖離があり、
            // それによってaa成分がゲイン上限を超えて青色のドットが紫色寄りになるように動く。
            double rgain_percent = xyz2rgb[0] * XYZ.xyz.X + xyz2rgb[1] * XYZ.xyz.Y + xyz2rgb[2] * XYZ.xyz.Z;
            double ggain_percent = xyz2rgb[3] * XYZ.xyz.X + xyz2rgb[4] * XYZ.xyz.Y + xyz2rgb[5] * XYZ.xyz.Z;
            double bgain_percent = xyz2rgb[6] * XYZ.xyz.X + xyz2rgb[7] * XYZ.xyz.Y + xyz2rgb[8] * XYZ.xyz.Z;
            // Clamps each channel ratio into [0,1]. Negative matrix results become 0, and nothing
            // can exceed full gain after scaling.
            Func<double, double> limiter = (input) => Math.Min(Math.Max(input, 0d), 1d);

            // 割合計算と確実な正規化
            double max = Math.Max(Math.Max(rgain_percent, ggain_percent), bgain_percent);
            // With ratios 0.9, 1.0 and 0.8 and a factor of 0.5, the normalised values become 0.45,
            // 0.5 and 0.4.
            rgain_percent /= max;
            ggain_percent /= max;
            bgain_percent /= max;
            rgain_percent *= max_gain_percent;
            ggain_percent *= max_gain_percent;
            bgain_percent *= max_gain_percent;
            rgain_percent = limiter(rgain_percent);
            ggain_percent = limiter(ggain_percent);
            bgain_percent = limiter(bgain_percent);

            // ゲインに変換(四捨五入)
            rgain = (uint)(min_gain + (max_gain - min_gain) * rgain_percent + 0.5);
            ggain = (uint)(min_gain + (max_gain - min_gain) * ggain_percent + 0.5);
            bgain = (uint)(min_gain + (max_gain - min_gain) * bgain_percent + 0.5);
        }

        /// <summary>
        /// Reads the monitor in a fixed order and returns at the first failed read with
        /// isUsbAvailable false. Fields after the failure keep their defaults, and the option lists
        /// may then be null, which reflectState avoids by not touching them when USB is
        /// unavailable.
        /// </summary>
        private State getCurrentStateFromMonitor(Monitor monitor)
        {
            State state = new State();

            // Keeps only the app-wide colour modes that this monitor lists, in the order of
            // allColorModes.
            state.colorModes = App.appController.capabilityController.allColorModes
                .Where(color_mode => monitor.colorModes.Exists(c => c.id == color_mode.Key)).ToList();

            uint? current_color_mode = this.getColorMode(monitor);
            if (current_color_mode.HasValue == true)
            {
                state.colorModeCurrent = current_color_mode.Value;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            uint? current_brightness = this.getBrightness(monitor);
            if (current_brightness.HasValue == true)
            {
                state.brightnessCurrent = current_brightness.Value;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            // Drops presets with any zero channel gain. A key of 0 is labelled with the localised
            // "off" string and any other key as "<value> K".
            state.colorTemperatures = monitor.gainOfEachColorTemperature
                .Where(temp => temp.Value.Item1 != 0u && temp.Value.Item2 != 0u && temp.Value.Item3 != 0u)
                .Select(temp => new KeyValuePair<uint, string>(temp.Key, temp.Key != 0 ? $"{temp.Key} K" : ScreenInStyleCommon.Resources.Strings.AppStrings.off)).ToList();

            uint? current_color_temperature = this.getColorTemperature(monitor);
            if (current_color_temperature.HasValue == true)
            {
                state.colorTemperatureCurrent = current_color_temperature.Value;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            // Non-positive gamma values are labelled "Paper", others with one decimal. If the
            // gamma list cannot be read, gammas becomes null but the read continues.
            Func<double, string> gen_label = (gamma) => gamma > 0 ? gamma.ToString("F1") : "Paper";
            state.gammas = getGammaList(monitor)?.Select(gamma => new KeyValuePair<double, string>(gamma, gen_label(gamma))).ToList();
            double? current_gamma = this.getGamma(monitor);
            if (current_gamma.HasValue == true)
            {
                state.gammaCurrent = current_gamma.Value;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            // The tuple is read as (max, min): Item1 goes to gainMax and Item2 to gainMin.
            Tuple<int, int>? gain_range = getGainRange(monitor);
            if (gain_range != null)
            {
                state.gainMax = gain_range.Item1;
                state.gainMin = gain_range.Item2;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            Tuple<uint, uint, uint>? gain = getGain(monitor);
            if (gain != null)
            {
                state.gainR = gain.Item1;
                state.gainG = gain.Item2;
                state.gainB = gain.Item3;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            // The percentages and dot position are derived from the gains just read, so the page
            // opens with the dot where the monitor's current gains place it.
            this.calculateGainPercent(ref state);

            convertGainToAb(state.gainR, state.gainG, state.gainB, out double a, out double b);
            convertAbToPosition(a, b, this.canvas.Width, this.canvas.Height, out double x, out double y);
            state.posX = x;
            state.posY = y;

            // For AEV
            var result = App.appController.monitorController.getAutoEcoViewWithStatus(monitor.serial, monitor.product);
            if (result.Success == true)
            {
                state.isAevEnabled = result.Value;
            }
            else
            {
                state.isUsbAvailable = false;
                return state;
            }

            // Only reached after every read has succeeded.
            state.isUsbAvailable = true;
            
            return state;
        }

        /// <summary>
        /// Integer division truncates: a gain of 200 gives 20000/255 = 78 percent, and 255 gives
        /// exactly 100.
        /// </summary>
        private void calculateGainPercent(ref State state)
        {
            state.gainR_percent = (state.gainR * 100) / 255u;
            state.gainG_percent = (state.gainG * 100) / 255u;
            state.gainB_percent = (state.gainB * 100) / 255u;
        }

        /// <summary>
        /// Pushes a State onto every control. A null params map is treated as a lost connection. In
        /// the enabled branch, each handler is detached while its control is set, so programmatic
        /// changes send no USB commands and do not re-enter this method.
        /// </summary>
        private void reflectState(ref State state, Dictionary<ColorMode.ColorParams, bool>? colorParams)
        {
            if (colorParams is null)
            {
                state.isUsbAvailable = false;
            }

            if (state.isUsbAvailable == true)
            {
                // Lambdas cannot capture a ref parameter, so the FindIndex predicates below read
                // from this local copy.
                State copy_state = state;

                // indexは指定したcolorModeの設定値があるかどうかで決まる。推定値は使っていない。
                bool isBrightnessEnabled = this.isBrightnessEnabled(colorParams, state);
                bool isColorTemperatureEnabled = this.isColorTemperatureEnabled(colorParams, state);
                bool isGammaEnabled = this.isGammaEnabled(colorParams, state);
                bool isGainEnabled = this.isGainEnabled(colorParams, state);
                // FindIndex returns -1 when the current value is not in the list, which leaves the
                // matching combo box with no selection.
                int current_color_mode_id = state.colorModes.FindIndex(colorMode => colorMode.Key == copy_state.colorModeCurrent);
                int current_color_temperature_id = state.colorTemperatures.FindIndex(temp => temp.Key == copy_state.colorTemperatureCurrent);
                int current_gamma_id = state.gammas.FindIndex(gamma => gamma.Key == copy_state.gammaCurrent);

                {
                    /* gammaComboBoxの値を↓の一連の文脈外で変更するとUSB通信が走ってしまうため、一時的に削除 */
                    gammaComboBox.SelectionChanged -= gammaComboBox_SelectionChanged;
                    gammaComboBox.SelectedIndex = -1;
                    gammaComboBox.SelectionChanged += gammaComboBox_SelectionChanged;
                }

                // Replacing the DataContext rebinds the three combo lists. The gamma selection was
                // cleared just before, with its handler detached, so the rebinding does not
                // trigger a gamma write.
                this.DataContext = new
                {
                    colorModeList = state.colorModes,
                    colorTemperatureList = state.colorTemperatures,
                    gammaList = state.gammas,
                };

                colorModeComboBox.SelectionChanged -= colorModeComboBox_SelectionChanged;
                colorModeComboBox.SelectedIndex = current_color_mode_id;
                colorModeComboBox.SelectionChanged += colorModeComboBox_SelectionChanged;
                colorTemperatureComboBox.SelectionChanged -= colorTemperatureComboBox_SelectionChanged;
                // When a parameter is disabled for the mode, its control is parked on the first
                // entry or zero instead of the monitor's value.
                colorTemperatureComboBox.SelectedIndex = isColorTemperatureEnabled == true ? current_color_temperature_id : 0;
                colorTemperatureComboBox.SelectionChanged += colorTemperatureComboBox_SelectionChanged;
                gammaComboBox.SelectionChanged -= gammaComboBox_SelectionChanged;
                gammaComboBox.SelectedIndex = isGammaEnabled == true ? current_gamma_id : 0;
                gammaComboBox.SelectionChanged += gammaComboBox_SelectionChanged;
                brightnessNumericalUpDown.ValueChanged -= brightnessNumericalUpDown_ValueChanged;
                brightnessNumericalUpDown.Value = isBrightnessEnabled == true ? state.brightnessCurrent : 0;
                brightnessNumericalUpDown.ValueChanged += brightnessNumericalUpDown_ValueChanged;
                rGainNumericalUpDown.ValueChanged -= rgbGainNumericalUpDown_ValueChanged;
                rGainNumericalUpDown.Value = isGainEnabled == true ? state.gainR_percent : 0;
                rGainNumericalUpDown.ValueChanged += rgbGainNumericalUpDown_ValueChanged;
                gGainNumericalUpDown.ValueChanged -= rgbGainNumericalUpDown_ValueChanged;
                gGainNumericalUpDown.Value = isGainEnabled == true ? state.gainG_percent : 0;
                gGainNumericalUpDown.ValueChanged += rgbGainNumericalUpDown_ValueChanged;
                bGainNumericalUpDown.ValueChanged -= rgbGainNumericalUpDown_ValueChanged;
                bGainNumericalUpDown.Value = isGainEnabled == true ? state.gainB_percent : 0;
                bGainNumericalUpDown.ValueChanged += rgbGainNumericalUpDown_ValueChanged;

                // disableに値があった場合、disableを優先して描画
                brightnessPanel.IsEnabled = isBrightnessEnabled;
                colorTemperaturePanel.IsEnabled = isColorTemperatureEnabled;
                gammaPanel.IsEnabled = isGammaEnabled;
                gainPanel.IsEnabled = isGainEnabled;
                // The dot is drawn centred on posX/posY only when gains are editable and the point
                // passes the same bounds check used for clicks.
                if (isGainEnabled == true && isValidPostionToSetGain(state.posX, state.posY))
                {
                    ellipse.Visibility = Visibility.Visible;
                    Canvas.SetLeft(ellipse, state.posX - ellipse.Width / 2d);
                    Canvas.SetTop(ellipse, state.posY - ellipse.Height / 2d);
                }
                else
                {
                    ellipse.Visibility = Visibility.Collapsed;
                }

                // The arrow buttons and numeric gain boxes follow the dot: with no valid dot they
                // are disabled even though gain editing is allowed.
                bool isEllipseVisible = isGainEnabled && isValidPostionToSetGain(state.posX, state.posY);
                gainArrowPanel.IsEnabled = isEllipseVisible;
                gainNumericalPanel.IsEnabled = isEllipseVisible;

                // 何も変更していない状態ならUndoできない
                undoButton.IsEnabled = !isSame(this._initialState, this._currentState);
                // Reset availability comes from the mode's params map directly, without the
                // circadian or AEV checks.
                colorResetButton.IsEnabled = colorParams[ColorMode.ColorParams.reset];

                colorModePanel.IsEnabled = true;
                colorAdjustPanel.IsEnabled = true;
                colorAdjustAssistPanel.IsEnabled = true;
                buttonsPanel.IsEnabled = true;
            }
            else
            {
                // Disables every interactive panel and hides the dot; the labels in
                // updateInfoPanels still update below.
                colorModePanel.IsEnabled = false;
                colorAdjustPanel.IsEnabled = false;
                colorAdjustAssistPanel.IsEnabled = false;
                buttonsPanel.IsEnabled = false;
                ellipse.Visibility = Visibility.Collapsed;
            }


            // Runs in both branches, so the USB, AEV and circadian labels reflect the state even
            // when the page is disabled.
            updateInfoPanels(state);
        }

        /// <summary>
        /// The circadian label uses the same test as isCircadianActivated: the temp config is
        /// enabled and the current mode is the circadian mode.
        /// </summary>
        private void updateInfoPanels(State state)
        {
            usbNotConnectLabel.Visibility = state.isUsbAvailable ? Visibility.Collapsed : Visibility.Visible;
            disableBrightnessUsingAevLabel.Visibility = state.isAevEnabled ? Visibility.Visible : Visibility.Collapsed;
            bool isCircadianEnabled =
                App.appController.settingController.circadianConfigTemp.circadianEnabled == true
                && state.colorModeCurrent == (uint)ColorMode.ColorModeId.Circadian;
            disableColTempAndGainUsingCircadian.Visibility = isCircadianEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Compares only the values that applySettings writes. Gamma uses a 0.01 tolerance,
        /// matching setGamma, while dot position, percentages and AEV are ignored.
        /// </summary>
        private bool isSame(State a, State b)
        {
            return a.colorModeCurrent == b.colorModeCurrent
                && a.brightnessCurrent == b.brightnessCurrent
                && a.colorTemperatureCurrent == b.colorTemperatureCurrent
                && Math.Abs(a.gammaCurrent - b.gammaCurrent) < 0.01
                && a.gainR == b.gainR
                && a.gainG == b.gainG
                && a.gainB == b.gainB;
        }

        /// <summary>
        /// Writes a snapshot in a fixed order — brightness, colour temperature, gamma, then gains —
        /// skipping any parameter disabled for the target mode. It stops at the first failed write,
        /// leaving earlier writes on the monitor.
        /// </summary>
        private bool applySettings(State target)
        {
            bool isChanged;
            bool needToSyncMultiMonitor = false;
            var colorParams = getColorParams(SelectedMonitor, target.colorModeCurrent);

            // setBrightness and the other setters skip the USB write when the monitor already
            // holds the value, so applying an unchanged state mostly just reads.
            if (isBrightnessEnabled(colorParams, target)
                && setBrightness(SelectedMonitor, target.brightnessCurrent, out isChanged) == false)
            {
                return false;
            }

            if (isColorTemperatureEnabled(colorParams, target)
                && setColorTemperature(SelectedMonitor, target.colorTemperatureCurrent, out isChanged) == false)
            {
                return false;
            }

            if (isGammaEnabled(colorParams, target)
                && setGamma(SelectedMonitor, target.gammaCurrent, out isChanged) == false)
            {
                return false;
            }

            // 色温度を使わずゲインを直接変更したときのみ
            if (isGainEnabled(colorParams, target)
                && target.colorTemperatureCurrent == 0
                && setGain(SelectedMonitor, target.gainR, target.gainG, target.gainB, out needToSyncMultiMonitor) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Brightness is editable only when the mode allows it and auto eco view is off.
        /// </summary>
        private bool isBrightnessEnabled(Dictionary<ColorMode.ColorParams, bool> colorParams, State state)
        {
            return colorParams[ColorMode.ColorParams.brightness] == true
                && state.isAevEnabled == false;
        }

        /// <summary>
        /// Colour temperature is locked while the circadian mode is active with circadian enabled
        /// in the temp config, even if the mode's params allow it.
        /// </summary>
        private bool isColorTemperatureEnabled(Dictionary<ColorMode.ColorParams, bool> colorParams, State state)
        {
            return colorParams[ColorMode.ColorParams.colorTemperature] == true
                && this.isCircadianActivated(colorParams, state) == false;
        }

        /// <summary>
        /// Gamma depends only on the mode's params; circadian and AEV do not affect it.
        /// </summary>
        private bool isGammaEnabled(Dictionary<ColorMode.ColorParams, bool> colorParams, State state)
        {
            return colorParams[ColorMode.ColorParams.gamma] == true;
        }

        /// <summary>
        /// Gains follow the same circadian lock as colour temperature, so the dot and gain boxes
        /// are disabled together with the preset combo.
        /// </summary>
        private bool isGainEnabled(Dictionary<ColorMode.ColorParams, bool> colorParams, State state)
        {
            return colorParams[ColorMode.ColorParams.gain] == true && this.isCircadianActivated(colorParams, state) == false;
        }

        /// <summary>
        /// Reads circadianConfigTemp, the copy made when the page became visible, rather than
        /// circadianConfig itself.
        /// </summary>
        private bool isCircadianActivated(Dictionary<ColorMode.ColorParams, bool> colorParams, State state)
        {
            return App.appController.settingController.circadianConfigTemp.circadianEnabled == true && state.colorModeCurrent == (uint)ColorMode.ColorModeId.Circadian;
        }

        /// <summary>
        /// Multiplies the same matrix used in convertGainToAb by (1,1,1), which simply sums each
        /// row: X = 41.2453 + 35.758 + 18.0423 = 95.0456, and likewise for Y and Z.
        /// </summary>
        private Colour getReferenceWhite()
        {
            // sRGB.mtx: (白)
            var sRgb2xyz = new List<double>()
            {
                4.1245300000e+1, 3.5758000000e+1, 1.8042300000e+1,
                2.1267100000e+1, 7.1516000000e+1, 7.2169000000e+0,
                1.9334000000e+0, 1.1919300000e+1, 9.5022700000e+1
            };
            Colour reference = default(Colour);
            reference.xyz.X = sRgb2xyz[0] * 1u + sRgb2xyz[1] * 1u + sRgb2xyz[2] * 1u;
            reference.xyz.Y = sRgb2xyz[3] * 1u + sRgb2xyz[4] * 1u + sRgb2xyz[5] * 1u;
            reference.xyz.Z = sRgb2xyz[6] * 1u + sRgb2xyz[7] * 1u + sRgb2xyz[8] * 1u;
            return reference;
        }

        /// <summary>
        /// Closes every patch window and empties the list. The hosting window's Topmost is turned
        /// off here, undoing showWhitePatchButton_Click.
        /// </summary>
        private void close_all_white_patch()
        {
            // foreachでremoveするとenumerator関係のエラーになるため、最後にまとめてClearする
            foreach (WhitePatch w in this._whitePatchList)
            {
                // close() -> close_all_white_patch()
                w.window.Closed -= this.close_all_white_patch_handler;
                // Windows that are no longer shown, such as the one whose Closed event started
                // this call, are skipped.
                if (w.window.IsVisible == true)
                {
                    w.window.Close();
                }
            }

            // The list is emptied whether or not each window needed closing, so the next click on
            // the patch button reopens a window on every screen.
            this._whitePatchList.Clear();

            var currentWindow = Window.GetWindow(this);
            currentWindow.Topmost = false;
        }

        /// <summary>
        /// Closed handler attached to each patch window, so closing any one patch closes all of
        /// them.
        /// </summary>
        private void close_all_white_patch_handler(object sender, EventArgs e)
        {
            this.close_all_white_patch();
        }

        /// <summary>
        /// Reads the current mode first. Returns true without writing when it already matches, and
        /// false when the read fails; otherwise returns the write's result.
        /// </summary>
        private bool setColorMode(Monitor monitor, uint colorMode)
        {
            uint? current_color_mode = this.getColorMode(monitor);
            if (current_color_mode.HasValue == true)
            {
                if (current_color_mode.Value == colorMode)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            bool isSuccess = false;
            // Every monitor access in this class takes the controller's shared lockObject, which
            // serialises these calls with other users of the same lock.
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.setColorMode(monitor.serial, monitor.product, colorMode);
            }
            App.appController.logController.logger.Debug("unlock");

            return isSuccess;
        }

        /// <summary>
        /// Returns null when the controller reports no mode; callers treat that as a lost
        /// connection.
        /// </summary>
        private uint? getColorMode(Monitor monitor)
        {
            uint? colorMode = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                colorMode = App.appController.monitorController.getColorMode(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");
            return colorMode;
        }

        /// <summary>
        /// Same read-compare-write pattern as setColorMode. isChanged is true only when a write was
        /// attempted, whether or not it succeeded.
        /// </summary>
        private bool setBrightness(Monitor monitor, uint brightness, out bool isChanged)
        {
            uint? current_brightness = this.getBrightness(monitor);
            if (current_brightness.HasValue == true)
            {
                if (current_brightness.Value == brightness)
                {
                    isChanged = false;
                    return true;
                }
            }
            else
            {
                isChanged = false;
                return false;
            }

            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                // The controller takes a fraction, so 75 percent is sent as 0.75.
                isSuccess = App.appController.monitorController.setBrightnessForPercentage(monitor.serial, monitor.product, brightness / 100d);
            }
            App.appController.logController.logger.Debug("unlock");

            isChanged = true;
            return isSuccess;
        }

        private uint? getBrightness(Monitor monitor)
        {
            uint? brightness = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                // The controller reports a fraction; it is scaled by 100 and truncated, so 0.755
                // becomes 75.
                brightness = (uint?)(App.appController.monitorController.getBrightnessForPercentage(monitor.serial, monitor.product) * 100d);
            }
            App.appController.logController.logger.Debug("unlock");

            return brightness;
        }

        /// <summary>
        /// Read-compare-write like setBrightness, using exact equality on the preset id.
        /// </summary>
        private bool setColorTemperature(Monitor monitor, uint colorTemperature, out bool isChanged)
        {
            uint? current_color_temperature = this.getColorTemperature(monitor);
            if (current_color_temperature.HasValue == true)
            {
                if (current_color_temperature.Value == colorTemperature)
                {
                    isChanged = false;
                    return true;
                }
            }
            else
            {
                isChanged = false;
                return false;
            }

            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.setColorTemperature(monitor.serial, monitor.product, colorTemperature);
            }
            App.appController.logController.logger.Debug("unlock");

            isChanged = true;
            return isSuccess;
        }

        private uint? getColorTemperature(Monitor monitor)
        {
            uint? colorTemperature = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                colorTemperature = App.appController.monitorController.getColorTemperature(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");
            return colorTemperature;
        }

        /// <summary>
        /// Read-compare-write with a 0.01 tolerance, so a gamma of 2.2 and a reading of 2.195 count
        /// as equal and nothing is written.
        /// </summary>
        private bool setGamma(Monitor monitor, double gamma, out bool isChanged)
        {
            double? current_gamma = this.getGamma(monitor);
            if (current_gamma.HasValue == true)
            {
                if (Math.Abs(current_gamma.Value - gamma) < 0.01)
                {
                    isChanged = false;
                    return true;
                }
            }
            else
            {
                isChanged = false;
                return false;
            }

            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.setGamma(monitor.serial, monitor.product, gamma);
            }
            App.appController.logController.logger.Debug("unlock");

            isChanged = true;
            return isSuccess;
        }

        private double? getGamma(Monitor monitor)
        {
            double? gamma = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                gamma = App.appController.monitorController.getGamma(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");

            return gamma;
        }

        /// <summary>
        /// Returns the controller's list of supported gamma values or null.
        /// getCurrentStateFromMonitor builds the combo entries from it.
        /// </summary>
        private List<double>? getGammaList(Monitor monitor)
        {
            List<double>? gammaList = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                gammaList = App.appController.monitorController.getGammaList(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");
            return gammaList;
        }

        /// <summary>
        /// Unlike the other setters there is no read-before-write, so every call sends the gains
        /// and reports isChanged as true.
        /// </summary>
        private bool setGain(Monitor monitor, uint rGain, uint gGain, uint bGain, out bool isChanged)
        {
            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.setGain(monitor.serial, monitor.product, rGain, gGain, bGain);
            }
            App.appController.logController.logger.Debug("unlock");

            isChanged = true;
            return isSuccess;
        }

        private Tuple<uint, uint, uint>? getGain(Monitor monitor)
        {
            Tuple<uint, uint, uint>? gain = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                gain = App.appController.monitorController.getGain(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");

            return gain;
        }

        /// <summary>
        /// Returns the controller's tuple unchanged; getCurrentStateFromMonitor reads Item1 as the
        /// maximum and Item2 as the minimum.
        /// </summary>
        private Tuple<int, int>? getGainRange(Monitor monitor)
        {
            Tuple<int, int>? gainRange = null;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                gainRange = App.appController.monitorController.getGainRange(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");

            return gainRange;
        }

        /// <summary>
        /// Asks the monitor controller to persist the monitor's current settings. Callers only do
        /// so when isSame reports a difference from the baseline.
        /// </summary>
        private bool saveColorSettings(Monitor monitor)
        {
            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.save(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");

            return isSuccess;
        }

        /// <summary>
        /// Asks the controller to reset the monitor's colour settings. colorResetButton_Click
        /// re-reads the state afterwards to rebuild the baseline.
        /// </summary>
        private bool resetColorSettings(Monitor monitor)
        {
            bool isSuccess = false;
            lock (App.appController.monitorController.lockObject)
            {
                App.appController.logController.logger.Debug("lock");
                isSuccess = App.appController.monitorController.resetColorSettings(monitor.serial, monitor.product);
            }
            App.appController.logController.logger.Debug("unlock");

            return isSuccess;
        }
    }
}
