namespace ScreenInStyle.Controllers
{
    /// <summary>
    /// Called by a HotkeyThreadWorker when its work is done.
    /// </summary>
    public delegate void HotkeyThreadWokerCallback(string threadID);
}
