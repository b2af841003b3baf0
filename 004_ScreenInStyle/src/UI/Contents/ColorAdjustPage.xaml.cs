/*
 * Sets up a MAUI content page for colour adjustment. It passes its logger factory, localizer and
 * view model to the SisContentPage base, then builds the controls declared in its XAML. The
 * aliases make Point, Size, Rectangle and Polyline refer to the MAUI types rather than the
 * System.Drawing ones.
 */
using System.Drawing;
using Microsoft.Extensions.Localization;
using LangResources = ScreenInStyleCommon.Resources.Strings.AppStrings;
using Microsoft.Maui.Controls.Shapes;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.UI.Common;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.VisualBasic;
using NLog;
using System.Reactive.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Converters;
using Microsoft.Maui.Platform;

namespace ScreenInStyle.UI.Contents;

using Logger = NLog.Logger;
using Point = Microsoft.Maui.Graphics.Point;
using Size = Microsoft.Maui.Graphics.Size;
using Rectangle = Microsoft.Maui.Graphics.Rect;
using Polyline = Microsoft.Maui.Controls.Shapes.Polyline;

public partial class ColorAdjustPage : SisContentPage
{
    /// <summary>
    /// NLog names this logger after the enclosing class; being static, one instance serves every
    /// page.
    /// </summary>
    static private Logger logger = LogManager.GetCurrentClassLogger();
    public ColorAdjustPage(ILoggerFactory loggerFactory, IStringLocalizer<LangResources> localizer, ColorAdjustPageViewModel viewModel)
        : base(loggerFactory, localizer, viewModel)
    {
        // Builds the controls from this partial class's XAML markup; elements named there are null
        // until this call runs.
        InitializeComponent();
    }
}
