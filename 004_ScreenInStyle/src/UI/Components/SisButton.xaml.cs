/*
 * A content view that acts as a button driven by an ICommand, with its label, styles, size and
 * tooltip texts exposed as bindable properties. When the command changes, the button moves its
 * CanExecuteChanged handler from the old command to the new one and re-checks CanExecute at once.
 * The result is kept in a private flag and pushed as IsEnabled onto the template container or the
 * view itself. The same flag chooses which tooltip text CurrentToolTipText exposes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

using Microsoft.Maui.Controls;

namespace ScreenInStyle.UI.Components;

public partial class SisButton : ContentView
{
    /// <summary>
    /// The changing callback runs before the new value is stored and the changed callback runs
    /// after it, so the handler leaves the old command before it joins the new one.
    /// </summary>
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create("Command", typeof(ICommand), typeof(SisButton), null,
            BindingMode.TwoWay, null, OnCommandChanged, OnCommandChanging);

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create("CommandParameter", typeof(object), typeof(SisButton), null,
            BindingMode.TwoWay, null, OnCommandParameterChanged);

    public static readonly BindableProperty LabelTextProperty =
        BindableProperty.Create("LabelText", typeof(string), typeof(SisButton), string.Empty, BindingMode.TwoWay);

    public static readonly BindableProperty BorderStyleProperty =
        BindableProperty.Create(nameof(BorderStyle), typeof(Style), typeof(SisButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty LabelStyleProperty =
        BindableProperty.Create(nameof(LabelStyle), typeof(Style), typeof(SisButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty LabelSizeProperty =
    BindableProperty.Create("LabelSize", typeof(double), typeof(SisButton), 0.0, BindingMode.TwoWay);

    public static readonly BindableProperty ToolTipTextProperty =
    BindableProperty.Create(nameof(ToolTipText), typeof(string), typeof(SisButton), null, BindingMode.TwoWay);

    public static readonly BindableProperty ToolTipTextForDisabledProperty =
        BindableProperty.Create(nameof(ToolTipTextForDisabled), typeof(string), typeof(SisButton), null, BindingMode.TwoWay);

    /// <summary>
    /// The CLR wrapper has no setter; UpdateToolTipText writes this value from the enabled flag and
    /// the two tooltip texts.
    /// </summary>
    public static readonly BindableProperty CurrentToolTipTextProperty =
        BindableProperty.Create(nameof(CurrentToolTipText), typeof(string), typeof(SisButton), null, BindingMode.TwoWay);

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set { SetValue(CommandProperty, value); }
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set { SetValue(CommandParameterProperty, value); }
    }

    public string LabelText
    {
        get => (string)GetValue(LabelTextProperty);
        set { SetValue(LabelTextProperty, value); }
    }

    public Style BorderStyle
    {
        get => (Style)GetValue(BorderStyleProperty);
        set => SetValue(BorderStyleProperty, value);
    }

    public Style LabelStyle
    {
        get => (Style)GetValue(LabelStyleProperty);
        set => SetValue(LabelStyleProperty, value);
    }

    public double LabelSize
    {
        get => (double)GetValue(LabelSizeProperty);
        set => SetValue(LabelSizeProperty, value);
    }

    public string ToolTipText
    {
        get => (string)GetValue(ToolTipTextProperty);
        set
        {
            SetValue(ToolTipTextProperty, value);
            // Recomputes the shown tooltip with the last known enabled state, so new text appears
            // without waiting for a command change; bindings call SetValue directly and skip this
            // setter.
            UpdateToolTipText(is_enabled_internal);
        }
    }

    public string ToolTipTextForDisabled
    {
        get => (string)GetValue(ToolTipTextForDisabledProperty);
        set
        {
            SetValue(ToolTipTextForDisabledProperty, value);
            UpdateToolTipText(is_enabled_internal);
        }
    }

    public string CurrentToolTipText
    {
        get => (string)GetValue(CurrentToolTipTextProperty);
    }

    /// <summary>
    /// Holds the last CanExecute result; it starts true, so a button with no command is enabled and
    /// shows ToolTipText.
    /// </summary>
    private bool is_enabled_internal = true;

    public SisButton()
    {
        InitializeComponent();
    }

    private static void OnCommandChanging(BindableObject bindable, object oldValue, object newValue)
    {
        SisButton button = bindable as SisButton;
        if (button != null)
        {
            ICommand command = oldValue as ICommand;
            if (command != null)
                command.CanExecuteChanged -= new EventHandler(button.CanExecuteChanged);
        }
    }

    private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
    {
        SisButton button = bindable as SisButton;
        if (button != null)
        {
            ICommand command = newValue as ICommand;
            if (command != null)
                command.CanExecuteChanged += new EventHandler(button.CanExecuteChanged);
        }
        // Checks CanExecute immediately so the enabled state matches the new command; a null
        // command leaves the button enabled.
        button?.CanExecuteChanged(button, EventArgs.Empty);
    }

    private static void OnCommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
    {
        SisButton button = bindable as SisButton;
        // CanExecute takes the parameter as input, so a new parameter re-checks the enabled state.
        button?.CanExecuteChanged(button, EventArgs.Empty);
    }

    private void CanExecuteChanged(object sender, EventArgs e)
    {
        // A missing command counts as executable.
        is_enabled_internal = (Command == null) || Command.CanExecute(CommandParameter);
        // With a control template, the enabled state goes to the template child named
        // sisButtonContainer, and nothing is set if that child is absent or is not a
        // VisualElement; otherwise the whole view is enabled or disabled.
        if (ControlTemplate != null)
            (GetTemplateChild("sisButtonContainer") as VisualElement)?.SetValue(IsEnabledProperty, is_enabled_internal);
        else
            SetValue(IsEnabledProperty, is_enabled_internal);

        UpdateToolTipText(is_enabled_internal);
    }

    private void UpdateToolTipText(bool is_enable)
    {
        // Without a disabled text, ToolTipText is used in both states; when ToolTipTextForDisabled
        // is set, is_enable false picks it and true picks ToolTipText.
        var current_tool_tip_text = (ToolTipTextForDisabled == null)
                                    ? ToolTipText
                                    : (is_enable) ? ToolTipText : ToolTipTextForDisabled;
        SetValue(CurrentToolTipTextProperty, current_tool_tip_text);
    }

}
