namespace ScreenInStyle.Libs.Libutil
{
    /// <summary>
    /// Window of a split display, numbered from 0 like the capability's screen positions.
    /// </summary>
    public enum WindowId
    {
        Windows1 = 0,
        Windows2 = 1,
        Windows3 = 2,
        Windows4 = 3,
    }
}
