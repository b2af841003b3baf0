namespace ZenlaLio
{
    /// <summary>
    /// Screen rotation in degrees, as the display-list library reports it.
    /// </summary>
    public enum Rotation
    {
        Unknown = -1,
        Rotation0 = 0,
        Rotation90 = 90,
        Rotation180 = 180,
        Rotation270 = 270,
    }
}
