/*
 * XAML markup extension that turns a resource key into its string from the AppStrings localizer,
 * which is resolved through ServiceLocator when the extension is constructed.
 */
using ScreenInStyleCommon.Resources.Strings;

using Microsoft.Extensions.Localization;

using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls;

namespace ScreenInStyle.Common.Localization
{
    /// <summary>
    /// Makes Key the content property, so the key can be written as the extension's positional
    /// argument.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class LocalizeExtension : IMarkupExtension
    {
        public string Key { get; set; } = string.Empty;

        public LocalizeExtension()
        {
            localizer_ = ServiceLocator.GetService<IStringLocalizer<AppStrings>>();
        }

        public object? ProvideValue(IServiceProvider provider)
        {
            return (string)localizer_[Key];
        }

        IStringLocalizer<AppStrings> localizer_;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
