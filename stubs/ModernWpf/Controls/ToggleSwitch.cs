// Stand-in for ModernWpfUI's ToggleSwitch (the package is not served here): a ToggleButton that shows
// OnContent/OffContent and raises Toggled whenever it is switched.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls;

public class ToggleSwitch : ToggleButton
{
    public static readonly DependencyProperty OnContentProperty = DependencyProperty.Register(
        nameof(OnContent), typeof(object), typeof(ToggleSwitch), new PropertyMetadata("On", OnStateContentChanged));

    public static readonly DependencyProperty OffContentProperty = DependencyProperty.Register(
        nameof(OffContent), typeof(object), typeof(ToggleSwitch), new PropertyMetadata("Off", OnStateContentChanged));

    public static readonly RoutedEvent ToggledEvent = EventManager.RegisterRoutedEvent(
        nameof(Toggled), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ToggleSwitch));

    public ToggleSwitch()
    {
        UpdateContent();
    }

    public event RoutedEventHandler Toggled
    {
        add => AddHandler(ToggledEvent, value);
        remove => RemoveHandler(ToggledEvent, value);
    }

    /// <summary>
    /// IsOn is read-only here and follows IsChecked; in ModernWpfUI it is a settable dependency
    /// property, and the control is not a ToggleButton.
    /// </summary>
    public bool IsOn => IsChecked == true;

    public object OnContent
    {
        get => GetValue(OnContentProperty);
        set => SetValue(OnContentProperty, value);
    }

    public object OffContent
    {
        get => GetValue(OffContentProperty);
        set => SetValue(OffContentProperty, value);
    }

    protected override void OnChecked(RoutedEventArgs e)
    {
        base.OnChecked(e);
        OnToggled();
    }

    protected override void OnUnchecked(RoutedEventArgs e)
    {
        base.OnUnchecked(e);
        OnToggled();
    }

    private void OnToggled()
    {
        UpdateContent();
        RaiseEvent(new RoutedEventArgs(ToggledEvent, this));
    }

    private void UpdateContent() => Content = IsOn ? OnContent : OffContent;

    private static void OnStateContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((ToggleSwitch)d).UpdateContent();
}
