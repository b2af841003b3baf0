/*
 * Option struct for a custom overlay layout that holds only a topmost flag.
 */
namespace ScreenInStyle.Views.Slicer
{
    public struct OverlayCustomLayoutOptions
    {
        public bool Topmost { get; set; }
    }
}
