namespace ScreenInStyle.Models.Settings
{
    /// <summary>
    /// Which monitors a SlicerConfigItem applies to: every monitor, one model, or one model and serial.
    /// </summary>
    public enum ConfigType
    {
        All,
        Product,
        Specific,
    }
}
