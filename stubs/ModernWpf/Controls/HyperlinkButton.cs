// Stand-in for ModernWpfUI's HyperlinkButton (the package is not served here): a Button drawn as link text.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ModernWpf.Controls;

public class HyperlinkButton : Button
{
    public HyperlinkButton()
    {
        Template = new ControlTemplate(typeof(HyperlinkButton)) { VisualTree = new FrameworkElementFactory(typeof(ContentPresenter)) };
        SetResourceReference(ForegroundProperty, SystemColors.HotTrackBrushKey);
        Cursor = Cursors.Hand;
    }
}
