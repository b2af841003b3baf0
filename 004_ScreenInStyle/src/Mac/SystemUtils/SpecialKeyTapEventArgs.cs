using ScreenInStyle.Hotkey;

namespace ScreenInStyle.Mac.SystemUtils
{
    /// <summary>
    /// Carries a key and its modifiers. InterceptEvent only sets Intercept, for the code that
    /// raised the event to read.
    /// </summary>
    class SpecialKeyTapEventArgs
    {
        public SpecialKeyTapEventArgs(Keys Key, Modifiers Modifiers)
        {
            this.Key = Key;
            this.Modifiers = Modifiers;
        }

        public Keys Key { get; }
        public Modifiers Modifiers { get; }
        public bool Intercept { get; private set; } = false;
        public void InterceptEvent() => Intercept = true;
    }
}
