/*
 * Carries out a mute, volume-up or volume-down hotkey on a monitor. RunAction reads the monitor's
 * volume and ComputeVolumeAdjustment derives the new volume and the remembered mute volume. The
 * volume is then written back, the shared VolumeState is updated, and an OSD shows the level on
 * the monitor's first associated screen. VolumeState keeps the pre-mute volume between calls, so a
 * second mute restores it.
 */
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Contents.HotkeyOsd;

namespace ScreenInStyle.Hotkey;

/// <summary>ボリューム制御のアクションを表します。</summary>
internal record HotkeyActionVolumeControl(
    VolumeControlType Type,
    IOsdManager OsdManager,
    VolumeState VolumeState) : IHotkeyAction
{
    /// <inheritdoc/>
    public void RunAction(IEvsatorMonitor monitor)
    {
        RunAction(monitor, HotkeyOptions.Default);
    }

    /// <inheritdoc/>
    public void RunAction(IEvsatorMonitor monitor, HotkeyOptions options)
    {
        // Every result is clamped to 0..30, and the maximum is also the denominator of the OSD
        // proportion.
        var range = (Min: 0, Max: 30);
        // Example with 12 stored as the mute volume: Mute at 12 gives 0 and stores 12. Mute again
        // at 0 restores 12 and clears the stored value. Up at 0 would give 13 and Down 11. Down at
        // 0 with nothing stored clamps -1 to 0.
        var current_volume = (int)monitor.Volume;

        (int result_volume, int? result_muted_volume) =
            ComputeVolumeAdjustment(Type, current_volume,
            VolumeState.MutedVolume, range);

        // 実行結果をモニタに適用する
        monitor.Volume = (uint)result_volume;

        // （ミュート操作の場合）アクションデータのミュート音量を更新する
        VolumeState.MutedVolume = result_muted_volume;

        // OSDを表示する
        ShowOsd(monitor, result_volume, range.Max);
    }

    /// <summary>指定した音量調整操作の結果として、音量とミュート音量を算出します。</summary>
    /// <param name="type">音量調整操作の種類。</param>
    /// <param name="current_volume">現在の音量。</param>
    /// <param name="muted_volume">直近のミュート音量。current_volumeが0でない場合は無視されます。</param>
    /// <param name="range">調整後の音量の最小値、最大値。</param>
    /// <returns>音量調整操作の結果として音量とミュート音量。</returns>
    private (int Volume, int? MutedVolume) ComputeVolumeAdjustment(
        VolumeControlType type, int current_volume,
        int? muted_volume, (int Min, int Max) range)
    {
        // 基準の音量として、
        // 現在の音量が0でない場合にはその音量を、0の場合には直近のミュート音量を使用する
        var muted_volume_base =
            (current_volume > 0 || muted_volume is not int) ?
                current_volume :
                (int)muted_volume;

        // 調整種類ごとに現在の音量と直近のミュート音量から候補の音量、ミュート音量を算出する
        var (candidate_volume, candidate_muted_volume) = type switch
        {
            VolumeControlType.Mute when current_volume > 0 || muted_volume is not int =>
                (Volume: 0, MutedVolume: (int?)muted_volume_base),
            VolumeControlType.Mute =>
                (Volume: muted_volume_base, MutedVolume: null),
            VolumeControlType.Up =>
                (Volume: muted_volume_base + 1, MutedVolume: null),
            VolumeControlType.Down =>
                (Volume: muted_volume_base - 1, MutedVolume: null),
            _ => throw new InvalidOperationException("Unexpected volume control type"),
        };

        // 候補の音量が制限値を超える場合には制限値に収める。
        return (
            Math.Clamp(candidate_volume, range.Min, range.Max),
            candidate_muted_volume
            );
    }

    private void ShowOsd(IEvsatorMonitor monitor, int volume, int volume_max)
    {
        var screen = monitor.AssociatedScreens.FirstOrDefault();
        // With no associated screen only the OSD is skipped; the new volume is already applied.
        if (screen is null)
        {
            return;
        }

        // The double cast keeps the fraction, e.g. 15 of 30 gives 0.5, not integer 0.
        var proportion = volume / (double)volume_max;
        OsdManager.ShowOsd(OsdType.Volume, volume, (double)proportion, TimeSpan.FromSeconds(3), screen);
    }
}
