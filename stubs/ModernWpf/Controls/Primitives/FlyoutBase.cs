// Stand-in for ModernWpfUI's FlyoutBase (the package is not served here): shows a presenter in a light-dismiss
// Popup below a target element and hides it again.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ModernWpf.Controls.Primitives;

public abstract class FlyoutBase : DependencyObject
{
    private Popup? _popup;

    public void ShowAt(FrameworkElement placementTarget)
    {
        _popup ??= new Popup { Child = CreatePresenter(), Placement = PlacementMode.Bottom, StaysOpen = false };
        _popup.PlacementTarget = placementTarget;
        _popup.IsOpen = true;
    }

    public void Hide()
    {
        if (_popup is not null)
            _popup.IsOpen = false;
    }

    protected abstract UIElement CreatePresenter();
}
