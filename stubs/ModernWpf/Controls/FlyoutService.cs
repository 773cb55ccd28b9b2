// Stand-in for ModernWpfUI's FlyoutService (the package is not served here): attaches a flyout to a button,
// which opens it at the button when clicked.
using System.Windows;
using System.Windows.Controls.Primitives;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls;

public static class FlyoutService
{
    public static readonly DependencyProperty FlyoutProperty = DependencyProperty.RegisterAttached(
        "Flyout", typeof(FlyoutBase), typeof(FlyoutService), new PropertyMetadata(null, OnFlyoutChanged));

    public static FlyoutBase? GetFlyout(DependencyObject element) => (FlyoutBase?)element.GetValue(FlyoutProperty);

    public static void SetFlyout(DependencyObject element, FlyoutBase? value) => element.SetValue(FlyoutProperty, value);

    private static void OnFlyoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ButtonBase button)
            return;

        button.Click -= OnButtonClick;
        if (e.NewValue is not null)
            button.Click += OnButtonClick;
    }

    private static void OnButtonClick(object sender, RoutedEventArgs e)
    {
        var button = (ButtonBase)sender;
        GetFlyout(button)?.ShowAt(button);
    }
}
