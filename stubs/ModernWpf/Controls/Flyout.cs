// Stand-in for ModernWpfUI's Flyout (the package is not served here): a flyout that shows its Content in a bordered box.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ModernWpf.Controls.Primitives;

namespace ModernWpf.Controls;

[ContentProperty(nameof(Content))]
public class Flyout : FlyoutBase
{
    public object? Content { get; set; }

    protected override UIElement CreatePresenter() => new Border
    {
        Background = SystemColors.WindowBrush,
        BorderBrush = SystemColors.ActiveBorderBrush,
        BorderThickness = new Thickness(1),
        Padding = new Thickness(12),
        Child = new ContentPresenter { Content = Content },
    };
}
