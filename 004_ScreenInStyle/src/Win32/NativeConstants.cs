namespace ScreenInStyle.Win32
{
    public static class NativeConstants
    {
        public const int GWL_EXSTYLE = -20;
    }
}
