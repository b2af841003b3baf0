namespace ScreenInStyle.Slicer.Setting
{
    /// <summary>
    /// Type of configuration to be applied: every monitor, one product, or one product and serial.
    /// </summary>
    public enum ConfigType
    {
        All,
        Product,
        Specific,
    }
}
