/*
 * Holds the volume from before muting, so unmuting can restore it.
 */
namespace ScreenInStyle.Hotkey
{
    internal class VolumeState
    {
        // ミュート前のボリューム値
        public int? MutedVolume { get; set; }
    }
}
