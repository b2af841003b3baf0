using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static ZenlaLio.Emc;
using Microsoft.Maui.Graphics;
using ScreenInStyle.AppSettings.Capability;
using ScreenInStyle.Common;
using ScreenInStyle.Hotkey;
using ScreenInStyle.Hotkey.Layout;
using ScreenInStyle.Hotkey.Setting;
using ScreenInStyle.Logger;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;
using ScreenInStyle.UI.Components.Dialog;
using static ScreenInStyle.Resources.Strings.AppStrings;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages;

public partial class LayoutSettingPageViewModel : ObservableObject, IQueryAttributable
{
  [ObservableProperty]
  private LayoutItem? layout;

  [ObservableProperty]
  private ObservableCollection<LayoutSettingItem> items = [];

  public List<PinPWindowSize> PinpWindowSizeList { get; set; }

  [ObservableProperty]
  private bool displayPinPWindowSizeList;

  [ObservableProperty]
  private bool isSplitDisplaySettingsUsbWindowSupported;

  [ObservableProperty]
  private PinPWindowSize selectedPinpWindowSize;

  [ObservableProperty]
  private IDialogManager? confirmationPopupManager;

  private readonly INavigationService navigation_;
  private readonly ISuppressToken suppress_token_;
  private Hotkey.Hotkey? target_hotkey_;
  private IEvsatorMonitor? target_monitor_;
  private HotkeySettings? latest_state_;
  private bool is_any_;
  private CompatibilityModeConfirmationHelper? compatibility_mode_confirmation_helper_;

  public LayoutSettingPageViewModel(INavigationService navigation, ISuppressToken suppress_token)
  {
    this.navigation_ = navigation;
    this.suppress_token_ = suppress_token;

    this.PinpWindowSizeList =
    [
      new PinPWindowSize
      {
        Label = pbyp_pinp_small_window_size_small,
        Value = SplitDisplaySize.SplitDisplaySize_Small,
      },
      new PinPWindowSize
      {
        Label = pbyp_pinp_small_window_size_large,
        Value = SplitDisplaySize.SplitDisplaySize_Large,
      },
    ];
  }

  public void ApplyQueryAttributes(IDictionary<string, object> query)
  {
    query.TryGetValueAs<string, object, IEvsatorMonitor>("Monitor", out this.target_monitor_);
    this.IsSplitDisplaySettingsUsbWindowSupported = this.target_monitor_ != null && this.target_monitor_.IsSplitDisplaySettingsUsbWindowSupported;
    query.TryGetValueAs<string, object, Hotkey.Hotkey>("Hotkey", out this.target_hotkey_);
    this.Layout = query.GetValueOrDefault("Layout") as LayoutItem;
    query.TryGetValueAs<string, object, HotkeySettings>("LatestState", out this.latest_state_);
    query.TryGetValueAs<string, object, bool>("IsAny", out this.is_any_);
    query.TryGetValueAs<string, object, CompatibilityModeConfirmationHelper>("CompatibilityModeConfirmationHelper", out this.compatibility_mode_confirmation_helper_);
  }

  [RelayCommand]
  private void Enter()
  {
    // Suppression lasts while the page is shown and is paired with Unsuppress in Exit.
    this.suppress_token_.Suppress();
  }

  [RelayCommand]
  private void Exit()
  {
    this.suppress_token_.Unsuppress();
    this.ConfirmationPopupManager?.CloseDialog();
  }

  partial void OnLayoutChanged(LayoutItem? value)
  {
    this.GeneratePortList();
  }

  /// <summary>
  /// Layoutにより、入力系統の選択候補を生成する.
  /// </summary>
  private void GeneratePortList()
  {
    // If any input is missing, the previous Items are kept unchanged.
    if (this.Layout == null || this.target_hotkey_ == null || this.target_monitor_ == null)
    {
      return;
    }

    var port_candidate
      = this.target_monitor_.MonitorCapability?.InputPorts.Select(x => new PortItem(x.Key, x.Value)).ToList();
    if (port_candidate == null)
    {
      return;
    }

    // 編集枠数を入力系統の数と比較し、入力系統の数が上回らないことを確認
    var regions = (this.Layout.Layout as PbyPPinPLayout)?.GetEditRegions(new System.Drawing.Rectangle(0, 0, 680, 380));
    if (regions == null)
    {
      return;
    }

    // The 169x120 segment size turns a region center into a segment's top-left corner.
    var segmentsize = new Size(169, 120);
    // Each segment's default port is ports[index], so more regions than ports would overflow. In
    // that case no items are built and the previous Items stay.
    if (regions.Count() > port_candidate.Count)
    {
      return;
    }

    if (this.Layout.Layout is Models.PbyPPinP.CanvasLayout)
    {
      // Region 1 alone sets both segment positions. The primary segment goes to its mirror point
      // and the secondary sits on the region itself.
      var outside_region = regions.ElementAt(1);
      var x_center = outside_region.X + (outside_region.Width / 2);
      var y_center = outside_region.Y + (outside_region.Height / 2);
      // The PinP segment is centered on region 1's center mirrored through the 680x380 canvas
      // center. For example, x_center 170 gives 680 - 170 - 84.5 = 425.5, which truncates to 425.
      var pinp_x = (int)(680 - x_center - (segmentsize.Width / 2));
      var pinp_y = (int)(380 - y_center - (segmentsize.Height / 2));

      var primary_segment = CreateNewSegment(true, pinp_x, pinp_y, port_candidate, 0);

      var x = (int)(x_center - (segmentsize.Width / 2));
      var y = (int)(y_center - (segmentsize.Height / 2));
      var secondary_segment = CreateNewSegment(false, x, y, port_candidate, 1);

      this.Items = [primary_segment, secondary_segment];
      this.DisplayPinPWindowSizeList = true;
      // The size resets to the first entry every time the layout is regenerated.
      this.SelectedPinpWindowSize = this.PinpWindowSizeList[0];

      return;
    }

    var items = regions
        .Select((r, index) =>
        {
          var x = (int)(r.X + (r.Width / 2) - (segmentsize.Width / 2));
          var y = (int)(r.Y + (r.Height / 2) - (segmentsize.Height / 2));
          var primary = index == 0;

          return CreateNewSegment(primary, x, y, port_candidate, index);
        });

    this.Items = [.. items];
    // For non-canvas layouts the size list is hidden and Add keeps the default size.
    this.DisplayPinPWindowSizeList = false;

    LayoutSettingItem CreateNewSegment(bool primary, int x, int y, List<PortItem> ports, int port_index)
    {
      var item = new LayoutSettingItem(primary, primary, x, y, ports, ports[port_index], false, this.IsSplitDisplaySettingsUsbWindowSupported);
      item.SelectedPortChagned += this.OnPortSelectionChanged;
      item.UsbCheckedChanged += this.OnUsbSelectionChanged;
      item.SoundCheckedChanged += this.OnSoundSelectionChanged;
      return item;
    }
  }

  private void OnPortSelectionChanged(object? sender, PortItem new_value)
  {
    if (sender is LayoutSettingItem item)
    {
      // 他の分割画面に選択された系統が設定されている場合、分割画面間で系統を入れ替える
      var other_item = this.Items.Where(x => x != item).FirstOrDefault(x => x.SelectedValue == new_value);
      if (other_item != null)
      {
        // The swap keeps ports distinct across segments. The other item gets this item's previous
        // port, which no third item holds, so a re-raised change finds no further match.
        other_item.SelectedValue = item.PrevSelectedValue;
      }
    }
  }

  private void OnUsbSelectionChanged(object? sender, bool new_value)
  {
    if (sender is LayoutSettingItem item && new_value)
    {
      // Only one segment may own USB. Unchecking does nothing here, so no segment may be checked
      // at all, and Add handles that case.
      this.Items.Where(x => x != item).ForEach(x =>
      {
        x.SetIsUsbChecked(false);
      });
    }
  }

  private void OnSoundSelectionChanged(object? sender, bool new_value)
  {
    if (sender is LayoutSettingItem item && new_value)
    {
      this.Items.Where(x => x != item).ForEach(x =>
      {
        x.SetIsSoundChecked(false);
      });
    }
  }

  [RelayCommand]
  private async Task Add()
  {
    // 呼び出し前に入力できる範囲（編集枠数が選択候補を上回らないこと）をチェックしているので、if文が満たされないことはない
    if (this.target_monitor_ != null && this.target_hotkey_ != null && this.Layout != null)
    {
      // If the dialog is declined, the page stays open with its edits intact.
      if (!await this.ConfirmUseCompatibilityMode())
      {
        return;
      }

      var segments = this.Items.ToList();
      var display_mode = (SplitDisplayMode)this.Layout.Layout.DisplayMode;
      var display_layout = (SplitDisplayLayout)this.Layout.Layout.Layout;
      var index = segments.FindIndex(x => x.IsUsbChecked);
      var sound_index = segments.FindIndex(x => x.IsSoundChecked);
      var pinp_window_pos = default(SplitDisplayPosition);
      var pinp_window_size = default(SplitDisplaySize);

      if (this.Layout.Layout is Models.PbyPPinP.CanvasLayout pbyp_pinp_layout)
      {
        // A null PinP position falls back to the enum's default value.
        pinp_window_pos = (SplitDisplayPosition)(pbyp_pinp_layout.PinPWindowPos ?? default);
        pinp_window_size = this.SelectedPinpWindowSize.Value;
      }

      // NonNull drops unselected ports, so a count mismatch below means some segment has no port.
      var portids = segments.Select(x => (int?)x.SelectedValue?.Id).NonNull();
      // If USB, sound or any port is unset, no action is registered and the page returns to the
      // hotkey list.
      if (index < 0 || sound_index < 0 || portids.Count() != segments.Count)
      {
        await this.navigation_.GoToAsync("//Hotkey");
        return;
      }

      var action = new HotkeyActionMultiWindowLayout(display_mode, display_layout, (uint)index, (uint)sound_index, pinp_window_pos, pinp_window_size, portids.Cast<int>().ToList(), this.target_monitor_.IsSplitDisplaySettingsUsbWindowSupported);
      await this.navigation_.GoToAsync("//Hotkey", new Dictionary<string, object>
      {
        { "RegisteringHotkey", new HotkeySetting(this.target_hotkey_, action, this.target_monitor_) },
        { "LatestState", this.latest_state_! },
        { "IsAny", this.is_any_ },
        { "CompatibilityModeConfirmationHelper", this.compatibility_mode_confirmation_helper_! },
      });
    }
    else
    {
      await this.navigation_.GoToAsync("//Hotkey");
    }
  }

  [RelayCommand]
  private async Task Back()
  {
    // All received state is passed back so the selection page can rebuild itself. Missing values
    // are passed through as null.
    await this.navigation_.GoToAsync("//LayoutSelection", new Dictionary<string, object>
    {
      { "Monitor", this.target_monitor_! },
      { "Hotkey", this.target_hotkey_! },
      { "LatestState", this.latest_state_! },
      { "Layout", this.Layout! },
      { "IsAny", this.is_any_ },
      { "CompatibilityModeConfirmationHelper", this.compatibility_mode_confirmation_helper_! },
    });
  }

  private async Task<bool> ConfirmUseCompatibilityMode()
  {
    // Only an explicit false skips the dialog. A missing helper still shows it, so the view must
    // have set ConfirmationPopupManager.
    if (this.compatibility_mode_confirmation_helper_?.IsConfirmationRequired == false)
    {
      return true;
    }

    var dialog_result = await this.ConfirmationPopupManager!.ShowDialogAsync();

    if (dialog_result == DialogResult.Yes)
    {
      this.compatibility_mode_confirmation_helper_?.Confirmed();
      return true;
    }
    else
    {
      return false;
    }
  }

  public struct PinPWindowSize
  {
    public string Label { get; set; }
    public SplitDisplaySize Value { get; set; }
  }
}
