namespace ScreenInStyle.Models.MousePointerUtility
{
    /// <summary>
    /// The side of a screen the pointer leaves it by.
    /// </summary>
    enum Direction
    {
        None,
        Left,
        Right,
        Up,
        Down,
    }
}
