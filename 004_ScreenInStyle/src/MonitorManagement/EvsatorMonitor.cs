/*
 * Wraps an IEmcService so that one monitor, addressed by its Serial and Product, can be read and
 * adjusted through properties. Every device call for a given IdentifiableName runs under one lock
 * object that all instances share. The lock is taken through the LockGet, LockSet and
 * LockSetIfChanged helpers or an explicit lock block, and it is reentrant, so properties can call
 * each other while holding it. Support checks go to the service on every access. Lists such as
 * split layouts, color modes, gammas, gain definitions and factory luminance come from AtomicLazy
 * factories built in the constructor. Color setters first consult the current color mode's
 * information and do nothing when that parameter is not adjustable in that mode.
 */
using ZenlaLio;
using static ZenlaLio.Emc;

using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;

using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ScreenInStyle.MonitorManagement
{
	/// <summary>
	/// Most value setters read the current value first and write only when it differs.
	/// SplitDisplayMode, Power, the percentage setters, SetSplitDisplaySettings, Save and Reset
	/// write unconditionally.
	/// </summary>
	internal class EvsatorMonitor : GeneralMonitor, IEvsatorMonitor
	{
		/// <summary>
		/// One lock object per IdentifiableName, shared by every instance in the process, so two
		/// EvsatorMonitor objects for the same monitor still serialize their calls.
		/// </summary>
		private static ConcurrentDictionary<string, object> emc_lock_objects
			= new ConcurrentDictionary<string, object>();

		/// <summary>
		/// These caches are created in the constructor. Each factory wraps a service query in
		/// LockGet, except the gamma cache, which goes through GenerateAvailableGammaList to filter
		/// the raw list.
		/// </summary>
		private AtomicLazy<IReadOnlyDictionary<SplitDisplayMode, SplitDisplayLayout>> AvailableSplitDisplayLayouts_;
		private AtomicLazy<IReadOnlyCollection<FineContrast>> AvailableFineContrasts_;
		/// <summary>
		/// Stored as a mutable Dictionary; the public FineContrastInformation property wraps it
		/// with AsReadOnly on each access.
		/// </summary>
		private AtomicLazy<Dictionary<FineContrast, FineContrastInformation>> FineContrastInformation_;
		private AtomicLazy<IReadOnlyCollection<double>> AvailableGammas_;
		private AtomicLazy<IReadOnlyCollection<GainDefinition>> GainDefinitions_;
		private AtomicLazy<FactoryPanelLuminance> FactoryPanelLuminance_;

		private readonly IEmcService emcService;

		public bool IsInputPortSupported => emcService.IsInputPortSupported(Serial, Product).IsSupported();

		public InputPort InputPort
		{
			get { return LockGet(emcService.GetInputPort); }
			// Reads the current port under the lock and calls SetInputPort only when it differs,
			// so assigning the same port sends nothing to the device.
			set { LockSetIfChanged(emcService.GetInputPort, emcService.SetInputPort, value); }
		}

		public bool IsSplitDisplayModeSupported => emcService.IsSplitDisplayModeSupported(Serial, Product).IsSupported();

		public SplitDisplayMode SplitDisplayMode
		{
			get { return LockGet(emcService.GetSplitDisplayMode); }
			// Unlike most setters, this writes even when the mode already matches.
			set { LockSet(emcService.SetSplitDisplayMode, value); }
		}

		public bool IsWholeWindowColorSettingSupported => emcService.IsEnableWholeWindowColorSettingSupported(Serial, Product).IsSupported();

		public Condition WholeWindowColorSetting
		{
			// The device reports a bool. AsCondition turns it into a Condition for callers, and
			// the setter converts back with AsBool before comparing.
			get { return LockGet(emcService.GetEnableWholeWindowColorSetting).AsCondition(); }
			set { LockSetIfChanged(emcService.GetEnableWholeWindowColorSetting, emcService.SetEnableWholeWindowColorSetting, value.AsBool()); }
		}

		public bool IsActiveWindowSupported => emcService.IsEVActiveWindowSupported(Serial, Product).IsSupported();

		public EVActiveWindow ActiveWindow
		{
			get { return LockGet(emcService.GetEVActiveWindow); }
			set { LockSetIfChanged(emcService.GetEVActiveWindow, emcService.SetEVActiveWindow, value); }
		}

		public bool IsSplitDisplaySettingsSupported => emcService.IsSplitDisplaySettingsSupported(Serial, Product).IsSupported();

		/// <summary>
		/// Fetches the settings and the available ports for the given split mode in one locked
		/// call, then copies the ports into a list inside SplitDisplayLayoutDetail.
		/// </summary>
		public SplitDisplayLayoutDetail GetSplitDisplaySettings(SplitDisplayMode split_mode)
		{
			lock (emc_lock_object)
			{
				var (settings, available_ports) = emcService.GetSplitDisplaySettings(Serial, Product, split_mode);

				return new SplitDisplayLayoutDetail(settings, available_ports.ToList());
			}
		}

		public void SetSplitDisplaySettings(SplitDisplayMode split_mode, SplitDisplayLayoutDetail layout)
		{
			lock (emc_lock_object)
			{
				// The layout is written as given, with no comparison against the current settings.
				emcService.SetSplitDisplaySettings(Serial, Product, split_mode, layout.Settings, layout.Ports);
			}
		}

		public IReadOnlyDictionary<SplitDisplayMode, SplitDisplayLayout> AvailableSplitDisplayLayouts => AvailableSplitDisplayLayouts_.Value;

		public bool IsFineContrastSupported => emcService.IsFineContrastSupported(Serial, Product).IsSupported();

		public FineContrast FineContrast
		{
			get { return LockGet(emcService.GetFineContrast); }
			set { LockSetIfChanged(emcService.GetFineContrast, emcService.SetFineContrast, value); }
		}

		public IReadOnlyCollection<FineContrast> AvailableFineContrasts => AvailableFineContrasts_.Value;

		public IReadOnlyDictionary<FineContrast, FineContrastInformation> FineContrastInformation
			=> FineContrastInformation_.Value.AsReadOnly();

		public bool IsBrightnessSupported => emcService.IsBrightnessSupported(Serial, Product).IsSupported();

		public uint Brightness
		{
			get
			{
				return LockGet(emcService.GetBrightnessForStep);
			}
			set
			{
				// Writes only when the current color mode marks brightness as adjustable and the
				// step value differs; otherwise the assignment is silently ignored. For example,
				// in a mode whose information has Brightness false, setting Brightness to 120
				// leaves the device untouched.
				LockSetIfChanged(
						() => IsColorParamAdjustableForCurrentMode(ColorParams.Brightness),
						emcService.GetBrightnessForStep, emcService.SetBrightnessForStep, value);
			}
		}

		/// <summary>
		/// A fixed range returned without asking the device, unlike ContrastRangeForStep, which
		/// queries it.
		/// </summary>
		public (uint Min, uint Max) BrightnessRange
		{
			get
			{
				return (0, 200);
			}
		}

		public double BrightnessPercentage
		{
			get { return LockGet(emcService.GetBrightnessForPercentage); }
			set
			{
				// Gated by the same brightness check, but written even when equal, because LockSet
				// does no read-back.
				LockSet(() => IsColorParamAdjustableForCurrentMode(ColorParams.Brightness),
						emcService.SetBrightnessForPercentage, value);
			}
		}

		public bool IsContrastSupported => emcService.IsContrastSupported(Serial, Product).IsSupported();

		public uint Contrast
		{
			get
			{
				return LockGet(emcService.GetContrastForStep);
			}
			set
			{
				LockSetIfChanged(
						() => IsColorParamAdjustableForCurrentMode(ColorParams.Contrast),
						emcService.GetContrastForStep, emcService.SetContrastForStep, value);
			}
		}

		public (uint Min, uint Max, uint Step) ContrastRangeForStep
		{
			get { return LockGet(emcService.GetContrastRangeForStep); }
		}

		public double ContrastPercentage
		{
			get { return LockGet(emcService.GetContrastForPercentage); }
			set
			{
				LockSet(() => IsColorParamAdjustableForCurrentMode(ColorParams.Contrast),
						emcService.SetContrastForPercentage, value);
			}
		}

		public bool IsColorTemperatureSupported => emcService.IsColorTemperatureSupported(Serial, Product).IsSupported();

		public uint ColorTemperature
		{
			get { return LockGet(emcService.GetColorTemperature); }
			set
			{
				LockSetIfChanged(() => IsColorParamAdjustableForCurrentMode(ColorParams.ColorTemperature),
						emcService.GetColorTemperature, emcService.SetColorTemperature, value);
			}
		}

		public bool IsGammaSupported => emcService.IsGammaSupported(Serial, Product).IsSupported();

		public double Gamma
		{
			get
			{
				return LockGet(emcService.GetGamma);
			}
			set
			{
				// The check runs before any lock. The value must match some entry of
				// AvailableGammas via AlmostEquals with tolerance 0.01, or InvalidValueException
				// is thrown with "Gamma" as the parameter name. Passing it does not guarantee a
				// write, because the color-mode and change checks still apply.
				if (!AvailableGammas.Any(x => value.AlmostEquals(x, 0.01))) ThrowInvalidValueException(value);

				LockSetIfChanged(() => IsColorParamAdjustableForCurrentMode(ColorParams.Gamma),
						emcService.GetGamma, emcService.SetGamma, value);
			}
		}

		public IReadOnlyCollection<double> AvailableGammas => AvailableGammas_.Value;

		public bool IsGainSupported => emcService.IsGainSupported(Serial, Product).IsSupported();

		public Gain Gain
		{
			get { return LockGet(emcService.GetGain); }
			set
			{
				LockSetIfChanged(() => IsColorParamAdjustableForCurrentMode(ColorParams.Gain),
						emcService.GetGain, emcService.SetGain, value);
			}
		}

		/// <summary>
		/// Its Max is what MaxCandelaForCurrentGain uses as the full-scale gain value.
		/// </summary>
		public (int Min, int Max) GainRange { get { return LockGet(emcService.GetGainRange); } }

		public IReadOnlyCollection<GainDefinition> GainDefinitions => GainDefinitions_.Value;

		public bool IsAutoEcoViewSupported => emcService.IsAutoEcoViewSupported(Serial, Product).IsSupported();

		public Condition AutoEcoView
		{
			get { return LockGet(emcService.GetAutoEcoView).AsCondition(); }
			set { LockSetIfChanged(emcService.GetAutoEcoView, emcService.SetAutoEcoView, value.AsBool()); }
		}

		public AutoEcoViewType AutoEcoViewType
		{
			get
			{
				// The 3-point check comes first, so a device reporting both kinds is treated as
				// T_3Points. Each access queries the service again and takes no lock of its own.
				if (emcService.IsAutoEcoViewSettingsSupported(Serial, Product).IsSupported())
				{
					return AutoEcoViewType.T_3Points;
				}
				else if (emcService.IsAutoEcoViewSettingsV2Supported(Serial, Product).IsSupported())
				{
					return AutoEcoViewType.Version2;
				}
				else
				{
					return AutoEcoViewType.Unknown;
				}
			}
		}

		public bool IsAutoEcoViewSettingsSupported => emcService.IsAutoEcoViewSettingsSupported(Serial, Product).IsSupported();

		/// <summary>
		/// Returns null when neither settings kind is supported, since default of this nullable
		/// type is null.
		/// </summary>
		public AutoEcoViewDetailSettings? AutoEcoViewSettings
		{
			get
			{
				lock (emc_lock_object)
				{
					if (AutoEcoViewType == AutoEcoViewType.T_3Points)
					{
						var settings = emcService.GetAutoEcoViewSettings(Serial, Product);
						return new AutoEcoViewDetail3Point(settings.MaxPointBrightness,
								settings.MaxPointAmbientLightLevel,
								settings.MinPointBrightness,
								settings.MinPointAmbientLightLevel,
								settings.InflectionPointBrightness,
								settings.InflectionPointAmbientLight);
					}
					else if (AutoEcoViewType == AutoEcoViewType.Version2)
					{
						var settings = emcService.GetAutoEcoViewSettingsV2(Serial, Product);
						return new AutoEcoViewDetailVer2(
								settings.BrightPointBrightness,
								settings.BrightPointAmbientLight,
								settings.DarkPointBrightness,
								settings.DarkPointAmbientLight);
					}
					else
					{
						return default;
					}
				}
			}
			set
			{
				// Only a value of the kind the device currently reports is accepted: the setter
				// re-reads AutoEcoViewSettings under the reentrant lock and matches types. A
				// mismatch, or a device reporting neither kind, raises ArgumentException.
				if (value is null) throw new ArgumentNullException(nameof(value));

				lock (emc_lock_object)
				{
					if (value is AutoEcoViewDetail3Point new_point_value
						&& AutoEcoViewSettings is AutoEcoViewDetail3Point current_point_value)
					{
						// Equal values return early, so no write reaches the device.
						if (new_point_value == current_point_value) return;

						// Most fields are narrowed to ushort. In an unchecked context a value such
						// as 70000 wraps to 4464.
						var settings = new AutoEcoViewSettings()
						{
							MaxPointBrightness = (ushort)new_point_value.MaxPointBrightness,
							MaxPointAmbientLightLevel = new_point_value.MaxPointAmbientLightLevel,
							MinPointBrightness = (ushort)new_point_value.MinPointBrightness,
							MinPointAmbientLightLevel = new_point_value.MinPointAmbientLightLevel,
							InflectionPointBrightness = (ushort)new_point_value.InflectionPointBrightness,
							InflectionPointAmbientLight = (ushort)new_point_value.InflectionPointAmbientLight
						};

						emcService.SetAutoEcoViewSettings(Serial, Product, settings);
					}
					else if (value is AutoEcoViewDetailVer2 new_ver2_value
							&& AutoEcoViewSettings is AutoEcoViewDetailVer2 current_ver2_value)
					{
						if (new_ver2_value == current_ver2_value) return;

						var settings = new AutoEcoViewSettingsV2()
						{
							BrightPointBrightness = (ushort)new_ver2_value.BrightPointBrightness,
							BrightPointAmbientLight = (ushort)new_ver2_value.BrightPointAmbientLight,
							DarkPointBrightness = (ushort)new_ver2_value.DarkPointBrightness,
							DarkPointAmbientLight = (ushort)new_ver2_value.DarkPointAmbientLight,
						};

						emcService.SetAutoEcoViewSettingsV2(Serial, Product, settings);
					}
					else
					{
						throw new ArgumentException("Unknown setting data.", nameof(value));
					}
				}
			}
		}

		public bool IsAutoEcoViewAdjustable(FineContrast mode)
		{
			return IsSupportedFCFunctionExtension(mode, FCFunction.AutoEcoViewAdjustable);
		}

		public bool IsEcoViewOptimizerSupported => emcService.IsEcoViewOptimizerSupported(Serial, Product).IsSupported();

		public Condition EcoViewOptimizer
		{
			get { return LockGet(emcService.GetEcoViewOptimizer).AsCondition(); }
			set { LockSetIfChanged(emcService.GetEcoViewOptimizer, emcService.SetEcoViewOptimizer, value.AsBool()); }
		}

		/// <summary>
		/// Reads the optimizer's current status from the device, not a support flag. The same call
		/// backs FCFunction.EcoViewOptimizerAdjustable.
		/// </summary>
		public bool IsEcoViewOptimizerAdjustable => LockGet(emcService.GetEcoViewOptimizerStatus);

		public bool IsEcoViewSenseSupported => emcService.IsEcoViewSenseSupported(Serial, Product).IsSupported();

		public Condition EcoViewSense
		{
			get { return LockGet(emcService.GetEcoViewSense).AsCondition(); }
			set { LockSetIfChanged(emcService.GetEcoViewSense, emcService.SetEcoViewSense, value.AsBool()); }
		}

		public bool IsVolumeSupported => emcService.IsAudioVolumeSupporetd(Serial, Product).IsSupported();

		public uint Volume
		{
			get { return LockGet(emcService.GetAudioVolume); }
			set { LockSetIfChanged(emcService.GetAudioVolume, emcService.SetAudioVolume, value); }
		}

		public bool IsPowerSupported => emcService.IsPowerSupported(Serial, Product).IsSupported();

		public Condition Power
		{
			get { return LockGet(emcService.GetPower).AsCondition(); }
			// Always written, even when the monitor is already in the requested state.
			set { LockSet(emcService.SetPower, value.AsBool()); }
		}

		public bool IsPowerSaveSupported => emcService.IsPowerSaveSettingSupported(Serial, Product).IsSupported();

		public Condition PowerSave
		{
			get { return LockGet(emcService.GetPowerSaveSetting).AsCondition(); }
			set { LockSetIfChanged(emcService.GetPowerSaveSetting, emcService.SetPowerSaveSetting, value.AsBool()); }
		}

		public bool IsPowerDeliveryTypeSupported => emcService.IsUSBPowerDeliveryTypeSupported(Serial, Product).IsSupported();

		public USBPowerDeliveryType? PowerDeliveryType
		{
			get
			{
				lock (emc_lock_object)
				{
					// Returns null when unsupported. Device values other than Normal and HighPower
					// map to Unknown rather than throwing.
					if (emcService.IsUSBPowerDeliveryTypeSupported(Serial, Product).IsSupported())
					{
						var value = emcService.GetUSBPowerDeliveryType(Serial, Product);
						var enumValue = value switch
						{
							USBPowerDelivery.Normal => USBPowerDeliveryType.Normal,
							USBPowerDelivery.HighPower => USBPowerDeliveryType.High,
							_ => USBPowerDeliveryType.Unknown,
						};

						return enumValue;
					}
					else
					{
						return default;
					}
				}
			}
		}

		/// <summary>
		/// Uses the service's bool result directly instead of going through IsSupported().
		/// </summary>
		public bool IsSplitDisplaySettingsUsbWindowSupported => emcService.GetSupportedSplitDisplaySettingsUSBWindow(Serial, Product);

		public bool IsCompatibilityModeSupported => emcService.IsCompatibilityModeSupported(Serial, Product).IsSupported();

		public Condition CompatibilityMode
		{
			get { return LockGet(emcService.GetCompatibilityMode).AsCondition(); }
			set { LockSetIfChanged(emcService.GetCompatibilityMode, emcService.SetCompatibilityMode, value.AsBool()); }
		}

		/// <summary>
		/// Any key-lock state other than Off counts as locked.
		/// </summary>
		public bool IsKeyLocked => LockGet(emcService.GetKeyLockState) != KeyLockState.Off;

		public bool IsFactoryPanelLuminanceSupported => emcService.IsFactoryPanelLuminanceSupported(Serial, Product).IsSupported();

		public FactoryPanelLuminance FactoryPanelLuminance => FactoryPanelLuminance_.Value;

		public MonitorCapability MonitorCapability { get; }

		/// <summary>
		/// Combines the current Gain, the GainRange maximum and the cached factory luminance. A
		/// null result from CalcMaxCandela, for a zero range or a zero sum, becomes 0.
		/// </summary>
		public double MaxCandelaForCurrentGain
		{
			get
			{
				var gain = Gain;
				var gain_max = (uint)GainRange.Max;
				var luminance = FactoryPanelLuminance;

				return CalcMaxCandela(gain, gain_max, luminance) ?? 0;
			}
		}

		public bool IsPowerOnAndSignalNotUnknown
		{
			get
			{
				// Any EmcException from reading power or the signal mode yields false, so an
				// unreachable monitor reads as not ready; other exceptions still propagate.
				try
				{
					lock (emc_lock_object)
					{
						// Power goes through LockGet, which re-enters the lock already held here.
						if (Power != Condition.On) return false;

						var signal = emcService.GetInputSignalMode(Serial, Product);
						return signal != InputSignalMode.Unknown;
					}
				}
				catch (EmcException)
				{
					return false;
				}
			}
		}

		public void Save(SaveParameter parameter)
		{
			LockSet(emcService.Save, parameter);
		}

		public void Reset(ResetParameter parameter)
		{
			LockSet(emcService.Reset, parameter);
		}

		/// <summary>
		/// GetOrAdd builds a new object on each call, but only the first one stored for a name is
		/// kept and returned. So every instance sharing that name locks on the same object.
		/// </summary>
		private object emc_lock_object
				=> emc_lock_objects.GetOrAdd(IdentifiableName, new object());

		/// <summary>
		/// Uses the cached list, so it reflects the modes reported when that cache was filled.
		/// </summary>
		public bool IsColorModeSupported(FineContrast mode) => AvailableFineContrasts.Any(x => x == mode);

		public bool IsColorParamAdjustable(FineContrast mode, ColorParams param)
		{
			// Modes missing from the cached information count as not adjustable. A param outside
			// the listed cases throws ArgumentOutOfRangeException.
			if (!FineContrastInformation.ContainsKey(mode)) return false;

			return param switch
			{
				ColorParams.Brightness => FineContrastInformation[mode].Brightness,
				ColorParams.Contrast => FineContrastInformation[mode].Contrast,
				ColorParams.ColorTemperature => FineContrastInformation[mode].ColorTemperature,
				ColorParams.Gamma => FineContrastInformation[mode].Gamma,
				ColorParams.Saturation => FineContrastInformation[mode].Saturation,
				ColorParams.Hue => FineContrastInformation[mode].Hue,
				ColorParams.Gain => FineContrastInformation[mode].Gain,
				ColorParams.EXContrast => FineContrastInformation[mode].EXContrast,
				ColorParams.Sharpness => FineContrastInformation[mode].Sharpness,
				ColorParams.BlackLevel => FineContrastInformation[mode].BlackLevel,
				ColorParams.SixColorAdjustment => FineContrastInformation[mode].SixColorAdjustment,
				ColorParams.Reset => FineContrastInformation[mode].Reset,
				_ => throw new ArgumentOutOfRangeException(nameof(param)),
			};
		}

		public bool IsSupportedFCFunctionExtension(FineContrast mode, FCFunction func)
		{
			// EcoViewOptimizerAdjustable ignores mode and reads the device status. For
			// AutoEcoViewAdjustable, FreeSetting and UnknownContrastMode give false, Movie asks
			// the device, and any other mode returns true without a device call. Other functions
			// are asked of the device, and no lock is taken here.
			return func switch
			{
				FCFunction.EcoViewOptimizerAdjustable => emcService.GetEcoViewOptimizerStatus(Serial, Product),
				FCFunction.AutoEcoViewAdjustable => (mode == FineContrast.FreeSetting || mode == FineContrast.UnknownContrastMode) switch { true => false, _ => (mode == FineContrast.Movie) switch { true => emcService.IsSupportedFCFunction(Serial, Product, mode, func), _ => true, } },
				_ => emcService.IsSupportedFCFunction(Serial, Product, mode, func),
			};
		}

		public void ShowSpecialInformation()
		{
			lock (emc_lock_object)
			{
				// The indicator is shown only when power is on and a signal is detected; the lock
				// taken inside that check is reentrant.
				if (IsPowerOnAndSignalNotUnknown)
				{
					emcService.ShowIndicatorOSD(Serial, Product);
				}
			}
		}

		public void HideSpecialInformation()
		{
			lock (emc_lock_object)
			{
				// The current key-lock state is passed to HideIndicatorOSD. Without key-lock
				// support, nothing is sent.
				if (emcService.IsKeyLockSupported(Serial, Product).IsSupported())
				{
					var status = emcService.GetKeyLockState(Serial, Product);
					emcService.HideIndicatorOSD(Serial, Product, status);
				}
			}
		}

		public void HideOSD()
		{
			lock (emc_lock_object)
			{
				if (emcService.IsKeyLockSupported(Serial, Product).IsSupported())
				{
					var status = emcService.GetKeyLockState(Serial, Product);
					emcService.HideIndicatorOSD(Serial, Product, status);
				}
			}
		}

		public void SetupMonitor(bool skip_compatibility_mode)
		{
			// Nothing changes unless the monitor is powered and has a signal. After that come
			// compatibility mode (unless skipped), then power save, and last the whole-window
			// color setting, which may save image settings.
			if (!IsPowerOnAndSignalNotUnknown) return;

			if (!skip_compatibility_mode && IsCompatibilityModeSupported) CompatibilityMode = Condition.On;
			if (IsPowerSaveSupported) PowerSave = Condition.On;

			EnableWholeWindowColorSetting();
		}

		/// <summary>
		/// Convenience constructor that starts with no associated screens.
		/// </summary>
		public EvsatorMonitor(string serial, string product, MonitorCapability? capability, IEmcService emcService)
				: this(serial, product, capability, new List<Screen>(), emcService)
		{
		}

		public EvsatorMonitor(string serial, string product, MonitorCapability? capability, IEnumerable<Screen> associated_monitors, IEmcService emcService)
				: base(serial, product, capability is not null, associated_monitors)
		{
			IsEvsatorMonitor = true;

			MonitorCapability = capability;

			AvailableSplitDisplayLayouts_ = new AtomicLazy<IReadOnlyDictionary<SplitDisplayMode, SplitDisplayLayout>>(
					() => LockGet(emcService.GetSupportedSplitDisplayLayouts));

			AvailableFineContrasts_ = new AtomicLazy<IReadOnlyCollection<FineContrast>>(() => LockGet(emcService.GetAvailableFineContrasts));
			FineContrastInformation_ = new AtomicLazy<Dictionary<FineContrast, ZenlaLio.Emc.FineContrastInformation>>(() => LockGet(emcService.GetAllFCInformation));

			GainDefinitions_ = new AtomicLazy<IReadOnlyCollection<GainDefinition>>(() => LockGet(emcService.GetGainDefinitions));

			FactoryPanelLuminance_ = new AtomicLazy<FactoryPanelLuminance>(() => LockGet(emcService.GetFactoryPanelLuminance));
			// This factory calls GenerateAvailableGammaList, which reads the emcService field
			// assigned below rather than the captured parameter. So this cache must not be
			// evaluated before that assignment, while the other factories capture the parameter
			// directly.
			AvailableGammas_ = new AtomicLazy<IReadOnlyCollection<double>>(() => GenerateAvailableGammaList());
			this.emcService = emcService;
		}

		private IReadOnlyCollection<double> GenerateAvailableGammaList()
		{
			var raw_list = LockGet(emcService.GetAvailableGamma);
			// For one specific product string the raw list is returned unfiltered. Otherwise
			// non-positive entries are dropped, so a raw list of 0, 1.8, 2.2 becomes 1.8, 2.2.
			var result = (Product == "EV4340X") ? raw_list
					: raw_list.Where(x => x > 0).ToList().AsReadOnly();

			return result;
		}

		private bool IsColorParamAdjustableForCurrentMode(ColorParams param)
		{
			// Reads FineContrast from the device on each call, so the check uses the mode active
			// at the moment of the set.
			return IsColorParamAdjustable(FineContrast, param);
		}

		private void EnableWholeWindowColorSetting()
		{
			// EV2740X など、EcoView の効果を色パラメータにも含める。
			if (!IsWholeWindowColorSettingSupported) return;

			// EV4340X だと、分割表示モードを取得できない。
			if (!IsSplitDisplayModeSupported) return;

			// 分割表示による色分割が現在無効なら処理不要
			if (SplitDisplayMode == SplitDisplayMode.Off) return;

			// The setter skips the write if the setting is already on, but the Save below still
			// runs every time this point is reached.
			WholeWindowColorSetting = Condition.On;
			Save(SaveParameter.Image);
		}

		/// <summary>
		/// Serial and Product are passed as the first two arguments, which lets service methods be
		/// supplied as method groups.
		/// </summary>
		private T LockGet<T>(Func<string, string, T> getter)
		{
			lock (emc_lock_object)
			{
				return getter(Serial, Product);
			}
		}

		private void LockSet<T>(Action<string, string, T> setter, T new_value)
		{
			lock (emc_lock_object)
			{
				setter(Serial, Product, new_value);
			}
		}

		private void LockSet<T>(Func<bool> pre_condition, Action<string, string, T> setter, T new_value)
		{
			lock (emc_lock_object)
			{
				if (pre_condition()) setter(Serial, Product, new_value);
			}
		}

		/// <summary>
		/// Read, compare and write happen under one lock, so no other instance for the same name
		/// can change the value between the comparison and the write.
		/// EqualityComparer&lt;T&gt;.Default decides equality.
		/// </summary>
		private void LockSetIfChanged<T>(Func<string, string, T> getter, Action<string, string, T> setter, T new_value)
		{
			lock (emc_lock_object)
			{
				var current = getter(Serial, Product);

				if (!EqualityComparer<T>.Default.Equals(current, new_value))
				{
					setter(Serial, Product, new_value);
				}
			}
		}

		/// <summary>
		/// When the precondition is false, nothing is read or written and no error is raised.
		/// </summary>
		private void LockSetIfChanged<T>(Func<bool> pre_condition, Func<string, string, T> getter, Action<string, string, T> setter, T new_value)
		{
			lock (emc_lock_object)
			{
				if (pre_condition())
				{
					var current = getter(Serial, Product);

					if (!EqualityComparer<T>.Default.Equals(current, new_value))
					{
						setter(Serial, Product, new_value);
					}
				}
			}
		}

		/// <summary>
		/// DoesNotReturn lets the compiler treat code after a call as unreachable. CallerMemberName
		/// fills parameter with the calling member, such as Gamma from its setter.
		/// </summary>
		[DoesNotReturn]
		private static void ThrowInvalidValueException<T>(T value, [CallerMemberName] string parameter = "")
		{
			throw new InvalidValueException(parameter, value?.ToString() ?? "null");
		}

		public static double? CalcMaxCandela(Gain gain, uint gain_max, FactoryPanelLuminance factory_luminance)
		{
			// 明るさ値が0の時に0除算エラーになるのを防ぐ
			if (gain_max is 0) return null;

			double ratio;
			double red, green, blue;

			// Each channel's share is its gain divided by gain_max, raised to 2.2, times that
			// channel's factory luminance. For example, red at half of gain_max gives 0.5^2.2 ≈
			// 0.2176, so a factory red of 100 contributes about 21.76, while full gain contributes
			// the whole 100.
			ratio = Math.Pow((double)gain.Red / gain_max, 2.2);
			red = factory_luminance.Red * ratio;

			ratio = Math.Pow((double)gain.Green / gain_max, 2.2);
			green = factory_luminance.Green * ratio;

			ratio = Math.Pow((double)gain.Blue / gain_max, 2.2);
			blue = factory_luminance.Blue * ratio;

			// The result is the plain sum of the three channel luminances.
			var cd = red + green + blue;

			// 黒 → 白の瞬間はすべての値が 0 になることがある。
			if (cd == 0) return null;

			return cd;
		}
	}
}
