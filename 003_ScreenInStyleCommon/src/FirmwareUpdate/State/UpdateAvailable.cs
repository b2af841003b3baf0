using ScreenInStyleCommon.Types;

namespace ScreenInStyleCommon.FirmwareUpdate.State;

/// <summary>
/// 更新対象の製品があり、各製品が個別に実行可否を持つ。
/// </summary>
/// <param name="Candidates">実行対象のリストと、現在の状態。</param>
public record UpdateAvailable(ValueList<ProductUpdateInfo> Candidates) : FirmwareUpdateState;
