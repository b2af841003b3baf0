/*
 * Picks an editable or read-only MAUI data template for each list item, based on its IsReadonly
 * flag.
 */
using Microsoft.Maui.Controls;

namespace ScreenInStyle.UI.Contents.Hotkeys.LayoutPages
{
    public class WindowsSegmentsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate EditableTemplate { get; set; }
        public DataTemplate ReadonlyTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var monitorItem = item as LayoutSettingItem;
            // Null items and items that are not a LayoutSettingItem fall back to EditableTemplate;
            // only items flagged read-only get ReadonlyTemplate.
            if (monitorItem == null || !monitorItem.IsReadonly)
            {
                return EditableTemplate;
            }
            else
            {
                return ReadonlyTemplate;
            }
        }
    }
}
