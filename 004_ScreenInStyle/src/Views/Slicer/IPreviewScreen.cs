namespace ScreenInStyle.Views.Slicer
{
    /// <summary>
    /// A screen overlay that previews the slicer layout of one monitor.
    /// </summary>
    public interface IPreviewScreen
    {
        bool IsVisible { get; }
    }
}
