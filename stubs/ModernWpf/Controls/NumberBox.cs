// Stand-in for ModernWpfUI's NumberBox (the package is not served here): a header above a TextBox that edits
// a number kept within Minimum..Maximum, with optional up/down spin buttons.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ModernWpf.Controls;

public enum NumberBoxSpinButtonPlacementMode
{
    Hidden,
    Compact,
    Inline,
}

public class NumberBox : HeaderedContentControl
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double), typeof(NumberBox),
        new PropertyMetadata(0d, (d, _) => ((NumberBox)d).UpdateText(), CoerceValue));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MinValue, OnRangeChanged));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MaxValue, OnRangeChanged));

    public static readonly DependencyProperty SpinButtonPlacementModeProperty = DependencyProperty.Register(
        nameof(SpinButtonPlacementMode), typeof(NumberBoxSpinButtonPlacementMode), typeof(NumberBox),
        new PropertyMetadata(NumberBoxSpinButtonPlacementMode.Hidden, OnSpinButtonPlacementModeChanged));

    private readonly TextBox _textBox = new();
    private readonly StackPanel _spinButtons = new() { Orientation = Orientation.Horizontal, Visibility = Visibility.Collapsed };

    public NumberBox()
    {
        Focusable = false;

        var up = new RepeatButton { Content = "▲", Width = 22 };
        var down = new RepeatButton { Content = "▼", Width = 22 };
        // The spin buttons always step by 1 here; ModernWpfUI steps by its SmallChange property,
        // which defaults to 1.
        up.Click += (_, _) => SetCurrentValue(ValueProperty, Value + 1);
        down.Click += (_, _) => SetCurrentValue(ValueProperty, Value - 1);
        _spinButtons.Children.Add(up);
        _spinButtons.Children.Add(down);
        DockPanel.SetDock(_spinButtons, Dock.Right);

        _textBox.KeyDown += (_, e) => { if (e.Key == Key.Enter) Commit(); };
        _textBox.LostKeyboardFocus += (_, _) => Commit();

        Content = new DockPanel { Children = { _spinButtons, _textBox } };
        UpdateText();
    }

    public double Value
    {
        get => (double)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public NumberBoxSpinButtonPlacementMode SpinButtonPlacementMode
    {
        get => (NumberBoxSpinButtonPlacementMode)GetValue(SpinButtonPlacementModeProperty);
        set => SetValue(SpinButtonPlacementModeProperty, value);
    }

    // Typed text is taken on Enter or when the box loses focus; text that is no number reverts to the current value.
    private void Commit()
    {
        if (double.TryParse(_textBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            SetCurrentValue(ValueProperty, value);
        UpdateText();
    }

    private void UpdateText() => _textBox.Text = Value.ToString(CultureInfo.CurrentCulture);

    private static object CoerceValue(DependencyObject d, object value)
    {
        var box = (NumberBox)d;
        return Math.Max(box.Minimum, Math.Min(box.Maximum, (double)value));
    }

    private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);

    /// <summary>
    /// Compact and Inline both just show the buttons beside the text here; ModernWpfUI shows
    /// Compact buttons in a popup.
    /// </summary>
    private static void OnSpinButtonPlacementModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((NumberBox)d)._spinButtons.Visibility = (NumberBoxSpinButtonPlacementMode)e.NewValue == NumberBoxSpinButtonPlacementMode.Hidden
            ? Visibility.Collapsed
            : Visibility.Visible;
}
