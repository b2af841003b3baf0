namespace ScreenInStyle.Models
{
    /// <summary>
    /// Rotation of a monitor's picture as the display list reports it (MiScreen.ScreenRotation).
    /// </summary>
    public enum ScreenRotation
    {
        Unknown,
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270,
    }

    public enum ScreenOrientation
    {
        Landscape,
        Portrait,
    }
}
