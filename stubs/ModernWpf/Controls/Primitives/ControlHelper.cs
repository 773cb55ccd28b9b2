// Stand-in for ModernWpfUI's ControlHelper (the package is not served here): PlaceholderText shows grey text in an
// empty TextBox and Header shows text above a control; an adorner draws both.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ModernWpf.Controls.Primitives;

public static class ControlHelper
{
    public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.RegisterAttached(
        "PlaceholderText", typeof(string), typeof(ControlHelper), new PropertyMetadata(null, OnPlaceholderTextChanged));

    public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached(
        "Header", typeof(object), typeof(ControlHelper), new PropertyMetadata(null, OnHeaderChanged));

    private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
        "Adorner", typeof(TextAdorner), typeof(ControlHelper));

    public static string? GetPlaceholderText(Control control) => (string?)control.GetValue(PlaceholderTextProperty);

    public static void SetPlaceholderText(Control control, string? value) => control.SetValue(PlaceholderTextProperty, value);

    public static object? GetHeader(Control control) => control.GetValue(HeaderProperty);

    public static void SetHeader(Control control, object? value) => control.SetValue(HeaderProperty, value);

    private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control)
            return;

        // The header is drawn above the control, in room taken from the top margin.
        int change = (e.NewValue is null ? 0 : 1) - (e.OldValue is null ? 0 : 1);
        if (change != 0)
        {
            Thickness margin = control.Margin;
            // The stub takes the header's room from the control's own margin and draws the header
            // in an adorner; font size 14 gives ceil(19.6) + 4 = 24. ModernWpfUI's styles place
            // the header inside the control's template instead.
            margin.Top += change * (Math.Ceiling(control.FontSize * 1.4) + 4);
            control.Margin = margin;
        }

        OnPlaceholderTextChanged(d, e);
    }

    private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control)
            return;

        if (control.GetValue(AdornerProperty) is TextAdorner existing)
        {
            existing.InvalidateVisual();
            return;
        }

        var adorner = new TextAdorner(control);
        control.SetValue(AdornerProperty, adorner);
        if (control is TextBox box)
            box.TextChanged += (_, _) => adorner.InvalidateVisual();
        control.Loaded += (_, _) => adorner.AddToLayer();
        if (control.IsLoaded)
            adorner.AddToLayer();
    }

    private sealed class TextAdorner : Adorner
    {
        public TextAdorner(Control control) : base(control) => IsHitTestVisible = false;

        public void AddToLayer()
        {
            if (VisualTreeHelper.GetParent(this) is null)
                AdornerLayer.GetAdornerLayer(AdornedElement)?.Add(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var control = (Control)AdornedElement;
            if (GetHeader(control) is { } header)
            {
                FormattedText text = Format(control, Convert.ToString(header) ?? string.Empty, control.Foreground);
                drawingContext.DrawText(text, new Point(0, -text.Height - 2));
            }

            // The placeholder is drawn only on a TextBox here; ModernWpfUI's styles also show it
            // on other controls such as ComboBox.
            if (control is TextBox { Text.Length: 0 } box && GetPlaceholderText(box) is { Length: > 0 } placeholder)
            {
                FormattedText text = Format(box, placeholder, Brushes.Gray);
                drawingContext.DrawText(text, new Point(box.BorderThickness.Left + box.Padding.Left + 2, (box.ActualHeight - text.Height) / 2));
            }
        }

        private FormattedText Format(Control control, string text, Brush brush) => new(
            text, CultureInfo.CurrentCulture, control.FlowDirection,
            new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch),
            control.FontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }
}
