// Stand-in for ModernWpfUI's WindowHelper (the package is not served here): UseModernWindowStyle gives a window
// the app's theme foreground and the system window background.
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls.Primitives;

public static class WindowHelper
{
    public static readonly DependencyProperty UseModernWindowStyleProperty = DependencyProperty.RegisterAttached(
        "UseModernWindowStyle", typeof(bool), typeof(WindowHelper), new PropertyMetadata(false, OnUseModernWindowStyleChanged));

    public static bool GetUseModernWindowStyle(Window window) => (bool)window.GetValue(UseModernWindowStyleProperty);

    public static void SetUseModernWindowStyle(Window window, bool value) => window.SetValue(UseModernWindowStyleProperty, value);

    private static void OnUseModernWindowStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Window window)
            return;

        // Only foreground and background change here; ModernWpfUI's version also gives the window
        // its own style with a custom title bar.
        if ((bool)e.NewValue)
        {
            window.SetResourceReference(Control.ForegroundProperty, "SystemControlForegroundBaseHighBrush");
            window.SetResourceReference(Control.BackgroundProperty, SystemColors.WindowBrushKey);
        }
        else
        {
            window.ClearValue(Control.ForegroundProperty);
            window.ClearValue(Control.BackgroundProperty);
        }
    }
}
