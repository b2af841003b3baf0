// Stands in for CommunityToolkit.Maui's EventToCommandBehavior: runs Command when the named event of the element (page, Shell) fires.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), propertyChanged: OnEventNamePropertyChanged);

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    private static readonly MethodInfo handler_method_ =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnTriggerHandled), BindingFlags.Instance | BindingFlags.NonPublic)!;

    private VisualElement? associated_object_;
    private EventInfo? event_info_;
    private Delegate? event_handler_;

    public string? EventName
    {
        get => (string?)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    /// <summary>
    /// The behavior takes the element's BindingContext, so Command binds against the element's view model.
    /// </summary>
    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        associated_object_ = bindable;
        SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: bindable));
        RegisterEvent();
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        UnregisterEvent();
        RemoveBinding(BindingContextProperty);
        associated_object_ = null;
        base.OnDetachingFrom(bindable);
    }

    private static void OnEventNamePropertyChanged(BindableObject bindable, object? oldValue, object? newValue)
        => ((EventToCommandBehavior)bindable).RegisterEvent();

    private void RegisterEvent()
    {
        UnregisterEvent();

        if (associated_object_ == null || string.IsNullOrWhiteSpace(EventName))
            return;

        event_info_ = associated_object_.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: Couldn't resolve the event.", nameof(EventName));
        event_handler_ = handler_method_.CreateDelegate(event_info_.EventHandlerType!, this);
        event_info_.AddEventHandler(associated_object_, event_handler_);
    }

    private void UnregisterEvent()
    {
        if (associated_object_ != null && event_info_ != null && event_handler_ != null)
            event_info_.RemoveEventHandler(associated_object_, event_handler_);
        event_info_ = null;
        event_handler_ = null;
    }

    private void OnTriggerHandled(object? sender, EventArgs eventArgs)
    {
        var command = Command;
        if (command?.CanExecute(null) == true)
            command.Execute(null);
    }
}
