/*
 * Shows two windows on the target screen for editing a layout. The first is a transparent,
 * borderless, fixed window that fills the screen's working area and hosts a LayoutCustomizeView
 * seeded with the base layout. The second is a smaller front-most instruction window centered on
 * the same area. ShowCustomizeWindows builds and opens both, then wires the instruction view's
 * done and cancel events and the instruction window's Stopped event to the handlers. Each handler
 * closes both windows through CloseWindows, then raises Done with the view's layout, or raises
 * Canceled. CloseCustomizeWindows closes the windows and raises neither event itself.
 */
using System.Reactive.Linq;
using ScreenInStyle.MonitorManagement;
using ScreenInStyle.Slicer.Layout;
using Point = Microsoft.Maui.Graphics.Point;
using Size = Microsoft.Maui.Graphics.Size;

namespace ScreenInStyle.UI.Contents.Slicer.LayoutCustomize;

/// <summary>
/// 指定したモニタのレイアウトをカスタマイズするウィンドウを生成する
/// </summary>
public class CustomizeWindowManager
{
    /// <summary>
    /// 編集が完了した時に発生する
    /// </summary>
    public event EventHandler<ILayout>? Done;

    /// <summary>
    /// 編集がキャンセルされた時に発生する
    /// </summary>
    public event EventHandler? Canceled;

    private readonly Screen                  target_screen_;
    private readonly ILayout                 base_layout_;
    private readonly IWindowService          window_service_;
    /// <summary>
    /// These three stay null until ShowCustomizeWindows runs, so CloseWindows and OnEditDone must
    /// check them for null.
    /// </summary>
    private          LayoutCustomizeView?    layout_holder_;
    private          FramelessWindow?        edit_window_;
    private          GeneralWindow?          instruction_window_;

    public CustomizeWindowManager(Screen target_screen, ILayout base_layout, IWindowService window_service)
    {
        target_screen_ = target_screen;
        base_layout_ = base_layout;
        window_service_ = window_service;
    }

    /// <summary>
    /// レイアウトを編集するウィンドウを生成する
    /// </summary>
    public void ShowCustomizeWindows()
    {
        // The view is kept in a field so OnEditDone can read the edited layout after the windows
        // have closed.
        var layout       = layout_holder_ = new LayoutCustomizeView( base_layout_ );
        edit_window_ = new FramelessWindow( new ContentPage { Content          = layout,
                                                              BackgroundColor = Colors.Transparent, },
                                            false )
                       {
                           MinimizeButtonEnabled = false,
                           MaximizeButtonEnabled = false,
                           CloseButtonEnabled    = false,
                           Resizable             = false,
                           Movable               = false,
                           TransparentWindow     = true,
                       };
        // Position and size copy the working area, so a working area at (0,25) of 1440x875 gives a
        // window covering exactly that rectangle.
        edit_window_.SetWindowPosition( new Point( target_screen_.WorkingArea.X, target_screen_.WorkingArea.Y ) );
        edit_window_.SetWindowSize( new Size( target_screen_.WorkingArea.Width, target_screen_.WorkingArea.Height ) );
        // The native window is adjusted on every size change and only once NativeWindow exists;
        // earlier events do nothing.
        edit_window_.SizeChanged += ( _, _ ) =>
        {
            if ( edit_window_.NativeWindow != null )
            {
                edit_window_.NativeWindow.HasShadow = false;
                edit_window_.NativeWindow.Opaque    = false;
                edit_window_.NativeWindow.StyleMask = Mac.Framework.NSWindowStyleMask.Borderless;
            }
        };

        var instruction_view = new CustomizeInstructionView();
        instruction_window_ = new GeneralWindow( instruction_view, false )
                              {
                                  MinimizeButtonEnabled = false,
                                  MaximizeButtonEnabled = false,
                                  CloseButtonEnabled    = false,
                                  Resizable             = false,
                                  FrontMost             = true,
                              };
        instruction_window_.PlatformInstanceReady += ( _, _ ) =>
        {
            if ( instruction_window_.NativeWindow != null )
            {
                instruction_window_.NativeWindow.StyleMask = Mac.Framework.NSWindowStyleMask.Titled;
            }
        };
        // Fixed size used both for the window and for the centering arithmetic below.
        var size = new Size( 495, 210 );
        instruction_window_.SetWindowSize( size );
        // Example: working area X=0, Width=1440, Y=25, Height=875 gives X = 0 + (720 − 247.5) =
        // 472.5 and Y = 25 + (437.5 − 105) = 357.5.
        instruction_window_.SetWindowPosition( new Point( target_screen_.WorkingArea.X +
                                                          ( target_screen_.WorkingArea.Width / 2 - size.Width  / 2 ),
                                                          target_screen_.WorkingArea.Y +
                                                          ( target_screen_.WorkingArea.Height / 2 - size.Height / 2 ) ) );
        instruction_view.EditDone     += OnEditDone;
        instruction_view.EditCanceled += OnEditCanceled;
        // The instruction window stopping by other means than the view's buttons counts as a
        // cancellation.
        instruction_window_.Stopped   += OnEditCanceled;

        window_service_.OpenWindow( edit_window_ );
        window_service_.OpenWindow( instruction_window_ );
    }

    /// <summary>
    /// カスタマイズウィンドウを閉じる
    /// </summary>
    public void CloseCustomizeWindows()
    {
        CloseWindows();
    }

    /// <summary>
    /// ウィンドウを閉じる
    /// </summary>
    private void CloseWindows()
    {
        // Skipped before ShowCustomizeWindows, so calling this early does nothing.
        if ( edit_window_ != null )
        {
            window_service_.CloseWindow( edit_window_ );
        }

        if ( instruction_window_ != null )
        {
            // Closing raises Stopped; it must not report a cancellation once editing has ended.
            instruction_window_.Stopped -= OnEditCanceled;
            window_service_.CloseWindow( instruction_window_ );
        }
    }

    /// <summary>
    /// 編集が完了したときのハンドラ
    /// </summary>
    private void OnEditDone(object? sender, EventArgs args)
    {
        CloseWindows();
        // A null result from the view, or no view at all, is reported as a cancellation instead of
        // Done.
        var layout = layout_holder_?.GetLayout();
        if ( layout != null )
        {
            Done?.Invoke( this, layout );
        }
        else
        {
            Canceled?.Invoke( this, EventArgs.Empty );
        }
    }

    /// <summary>
    /// 編集がキャンセルされたときのハンドラ
    /// </summary>
    private void OnEditCanceled(object? sender, EventArgs args)
    {
        // Windows are closed before Canceled is raised, so subscribers see both windows already
        // closing.
        CloseWindows();
        Canceled?.Invoke( this, EventArgs.Empty );
    }
}
