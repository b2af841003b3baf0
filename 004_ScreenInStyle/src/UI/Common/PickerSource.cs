/*
 * Supplies the rows of a single-column iOS picker wheel from the handler's virtual picker, reading
 * its count and item text on demand. The handler is held only weakly, so once it is collected the
 * wheel shows no rows and ignores selections. When a row is chosen, the index is recorded and, if
 * the handler asks for immediate updates, passed to UpdatePicker. UpdatePicker refreshes the text
 * field, reloads the wheel, writes the index back to the virtual picker and this model, then
 * scrolls the wheel to it.
 */
using Microsoft.Maui.Platform;
using UIKit;

namespace ScreenInStyle.UI.Common;

public class PickerSource : UIPickerViewModel
{
    /// <summary>
    /// Holding the handler this way does not keep it alive; after collection, Handler reads as
    /// null.
    /// </summary>
    private WeakReference<MyPickerHandler>? _weakReference;

    public PickerSource(MyPickerHandler handler)
    {
        Handler = handler;
    }

    public MyPickerHandler? Handler
    {
        get
        {
            if (_weakReference?.TryGetTarget(out var result) ?? false)
            {
                return result;
            }

            return null;
        }
        set
        {
            // Cleared first so that assigning null drops any earlier handler.
            _weakReference = null;

            if (value == null)
            {
                return;
            }

            _weakReference = new WeakReference<MyPickerHandler>(value);
        }
    }

    public int SelectedIndex { get; internal set; }

    public override nint GetComponentCount(UIPickerView picker)
    {
        return 1;
    }

    public override nint GetRowsInComponent(UIPickerView pickerView, nint component)
    {
        // Gives zero rows when the handler or its virtual view is gone.
        return Handler?.VirtualView?.GetCount() ?? 0;
    }

    public override string GetTitle(UIPickerView picker, nint row, nint component)
    {
        return Handler?.VirtualView?.GetItem((int)row) ?? string.Empty;
    }

    public override void Selected(UIPickerView picker, nint row, nint component)
    {
        // Recorded on every selection, even when the virtual picker is not updated yet.
        SelectedIndex = (int)row;

        if (this.Handler != null && this.Handler.UpdateImmediately)
        {
            var picker1 = this.Handler?.VirtualView;
            var nativeView1 = this.Handler?.PlatformView;

            if (picker1 == null || nativeView1 == null)
            {
                return;
            }

            // The index is passed explicitly so it overrides the virtual picker's current
            // SelectedIndex.
            nativeView1.UpdatePicker(picker1, SelectedIndex);

        }
    }
}



static class PickerExtensions
{
    internal static void UpdatePicker(this MauiPicker platformPicker, IPicker picker, int? newSelectedIndex = null)
    {
        var selectedIndex = newSelectedIndex ?? picker.SelectedIndex;

        // An index of -1 means no selection, so the field shows the title, or an empty string when
        // the title is null.
        platformPicker.Text = selectedIndex == -1 ? picker.Title ?? string.Empty : picker.GetItem(selectedIndex);

        var platformView = platformPicker.UIPickerView;
        platformView?.ReloadAllComponents();


        // The reload runs before this check, so an empty list still clears the wheel's rows.
        if (picker.GetCount() == 0)
        {
            // Skip attempting to modify selection if there are no items
            return;
        }

        picker.SelectedIndex = selectedIndex;

        var model = platformView?.Model as PickerSource;

        if (model is not null)
            model.SelectedIndex = selectedIndex;

        // Currently selected user option.
        platformView?.Select(Math.Max(selectedIndex, 0), 0, true);

    }
}
