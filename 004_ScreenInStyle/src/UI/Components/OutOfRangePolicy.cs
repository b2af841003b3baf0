namespace ScreenInStyle.UI.Components;

/// <summary>
/// What <see cref="SisNumericalUpDown"/> does with an entered value outside Minimum..Maximum.
/// </summary>
public enum OutOfRangePolicy
{
    /// <summary>The value is set to the nearest limit.</summary>
    RestoreLast,
    /// <summary>The current value stays.</summary>
    KeepCurrent,
}
