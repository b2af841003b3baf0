/*
 * Runs the menu bar tray icon with entries for opening the window, applying My Color and exiting,
 * and turns clicks on them into events. Start builds the status item and its menu under a lock and
 * does nothing if already started. Stop removes the status item and clears the started flag. The
 * apply entry is enabled only while auto-apply is allowed and the My Color state is Idle, and this
 * is recomputed whenever either input changes.
 */
using ScreenInStyleCommon.Resources.Strings;

namespace ScreenInStyle.UI;

class TrayService : IScreenInStyleFunctionService
{
    private StatusBarItem? item_ = null;
    private NSMenu? menu_ = null;
    private bool initialized_;
    private readonly string menu_icon_tooltip_text_;
    private MenuItem? menu_open_window_;
    private MenuItem? menu_apply_mycolor_;
    private MenuItem? menu_exit_;
    private bool menu_apply_mycolor_enabled_;
    /// <summary>
    /// Holds the enum's default value until NotifyMyColorStateChanged is called.
    /// </summary>
    private MyColor.RunningState mycolor_running_state_;
    
    public event EventHandler? OpenWindowRequested;
    public event EventHandler? RunMyColorRequested;
    public event EventHandler? ExitRequested;
    
    /// <summary>
    /// Maps each logical item to its native item so that enabling and hiding can find it. Keys
    /// compare by record value equality.
    /// </summary>
    private readonly Dictionary<MenuItem, NSMenuItem> menus_ = new Dictionary<MenuItem, NSMenuItem>();
    private readonly object initialize_locker_ = new object();

    public TrayService()
    {
        menu_icon_tooltip_text_ = AppStrings.appName;
    }

    public void Start()
    {
        lock (initialize_locker_)
        {
            if (initialized_)
                return;

            PlatformStart();

            menu_open_window_ = new MenuItem(AppStrings.open,
                () => OpenWindowRequested?.Invoke(this, EventArgs.Empty));
            menu_apply_mycolor_ = new MenuItem(AppStrings.myColorSettingApply,
                () => RunMyColorRequested?.Invoke(this, EventArgs.Empty));
            menu_exit_ = new MenuItem(AppStrings.exit,
                () => ExitRequested?.Invoke(this, EventArgs.Empty));

            PlatformAddMenuItem(menu_open_window_);
            PlatformAddMenuItem(menu_apply_mycolor_);
            PlatformAddMenuSeparator();
            PlatformAddMenuItem(menu_exit_);

            // Applies the stored flags to the new apply entry, since SetMyColorEnabled or a state
            // notification may have come before Start.
            SetMyColorMenuAvailability();
            initialized_ = true;
        }
    }

    public void Stop()
    {
        lock (initialize_locker_)
        {
            if (!initialized_)
                return;

            PlatformStop();
            initialized_ = false;
        }
    }

    public void SetMyColorEnabled(bool auto_apply_enabled)
    {
        menu_apply_mycolor_enabled_ = auto_apply_enabled;
        SetMyColorMenuAvailability();
    }

    public void NotifyMyColorStateChanged(MyColor.RunningState current_state)
    {
        OnMyColorRunningStateChanged(current_state);
    }

    private void OnMyColorRunningStateChanged(MyColor.RunningState state)
    {
        mycolor_running_state_ = state;
        SetMyColorMenuAvailability();
    }

    private void SetMyColorMenuAvailability()
    {
        // Before Start has created the entry there is nothing to update. Start applies the stored
        // values later.
        if (menu_apply_mycolor_ is null)
            return;

        // For example, if auto-apply is allowed but the state is not Idle, the entry is disabled.
        // Both conditions must hold for it to be clickable.
        var enabled = menu_apply_mycolor_enabled_ && mycolor_running_state_ == MyColor.RunningState.Idle;
        PlatformSetEnabled(menu_apply_mycolor_, enabled);
    }
    
    private void PlatformStart()
    {
        menu_ = new NSMenu();
        item_ = new StatusBarItem(menu_icon_tooltip_text_);
        item_.SetMenu(menu_);
    }

    private void PlatformStop()
    {
        item_?.Remove();
    }
    
    private void PlatformAddMenuItem(MenuItem item)
    {
        var menu = new NSMenuItem(item.Label);
        // The closure captures the record, so a click runs its Action, which raises the matching
        // event.
        menu.Clicked += (object? o, EventArgs args) => item.Action();
        
        menu_?.AddMenuItem(menu);
        menus_.Add(item, menu);
    }

    private void PlatformAddMenuSeparator()
    {
        menu_?.AddMenuItem(NSMenuItem.CreateSeparator());
    }

    /// <summary>
    /// Items not added through PlatformAddMenuItem, such as the separator, are ignored.
    /// </summary>
    private void PlatformSetEnabled(MenuItem item, bool enabled)
    {
        if (menus_.ContainsKey(item))
            menus_[item].Enabled = enabled;
    }
    
    private void PlatformSetVisibility(MenuItem item, bool visible)
    {
        if (menus_.ContainsKey(item))
            menus_[item].Hidden = !visible;
    }
}
