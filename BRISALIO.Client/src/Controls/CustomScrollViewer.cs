using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Controls;

/// <summary>
/// Hosts a panel's graph and scrolls it across and down. Its scroll ranges are those of RoutePage's time axis and
/// station names, which follow it through <see cref="ScrollChanged"/>.
/// </summary>
public class CustomScrollViewer : ContentControl
{
    public delegate void ScrollChangedEventHandler(float scrollX, float scrollY);

    public event ScrollChangedEventHandler? ScrollChanged;

    private readonly ScrollBar _horizontal = new() { Orientation = Orientation.Horizontal, SmallChange = 20 };
    private readonly ScrollBar _vertical = new() { Orientation = Orientation.Vertical, SmallChange = 20 };
    /// <summary>The time scale the horizontal offset was set at.</summary>
    private int _timeScale;
    /// <summary>Set while the offsets change from code, which redraws by itself.</summary>
    private bool _quiet;

    public CustomScrollViewer()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition());
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        Grid.SetColumn(_vertical, 1);
        Grid.SetRow(_horizontal, 1);
        grid.Children.Add(BrisalioCanvas);
        grid.Children.Add(_horizontal);
        grid.Children.Add(_vertical);
        Content = grid;

        BrisalioCanvas.Viewer = this;
        _horizontal.ValueChanged += Bar_ValueChanged;
        _vertical.ValueChanged += Bar_ValueChanged;
        BrisalioCanvas.SizeChanged += (_, _) =>
        {
            UpdateExtent();
            BrisalioCanvas.Update(false);
        };
    }

    public BRISALIOCanvas BrisalioCanvas { get; } = new();

    internal PanelData Data
    {
        set
        {
            BrisalioCanvas.Data = value;
            _timeScale = value.TimeScale;
        }
        get => BrisalioCanvas.Data;
    }

    internal double OffsetX => _horizontal.Value;

    internal double OffsetY => _vertical.Value;

    public void SetScroll(double x)
    {
        ScrollTo(x, _vertical.Value);
        BrisalioCanvas.Update(false);
    }

    public void TimeZoomIn(int scale)
    {
        TimeZoom(scale);
    }

    public void TimeZoomOut(int scale)
    {
        TimeZoom(scale);
    }

    public void StationZoomIn()
    {
        BrisalioCanvas.Update(true);
    }

    public void StationZoomOut()
    {
        BrisalioCanvas.Update(true);
    }

    public void ResetZoom()
    {
        _timeScale = Data.TimeScale;
        BrisalioCanvas.Update(true);
    }

    /// <summary>
    /// Fits the scroll ranges to the panel: they end where those of RoutePage's time axis (PanelWidth + 50 wide)
    /// and station names (PanelHeight + 50 high), which are as large as this whole control, end.
    /// </summary>
    internal void UpdateExtent()
    {
        Quietly(() =>
        {
            _horizontal.Maximum = Math.Max(0, Data.PanelWidth + 50 - ActualWidth);
            _horizontal.ViewportSize = _horizontal.LargeChange = BrisalioCanvas.ActualWidth;
            _vertical.Maximum = Math.Max(0, Data.PanelHeight + 50 - ActualHeight);
            _vertical.ViewportSize = _vertical.LargeChange = BrisalioCanvas.ActualHeight;
        });
        RaiseScrollChanged();
    }

    /// <summary>
    /// Moves the view to the offsets, as far as the panel goes, without redrawing.
    /// </summary>
    internal void ScrollTo(double x, double y)
    {
        Quietly(() =>
        {
            _horizontal.Value = x;
            _vertical.Value = y;
        });
        RaiseScrollChanged();
    }

    /// <summary>
    /// Keeps the time in the middle of the view there at the new scale, which RoutePage has set in the panel's data.
    /// </summary>
    private void TimeZoom(int scale)
    {
        double middle = (_horizontal.Value + BrisalioCanvas.ActualWidth / 2) / _timeScale;
        _timeScale = scale;
        UpdateExtent();
        ScrollTo(middle * scale - BrisalioCanvas.ActualWidth / 2, _vertical.Value);
        BrisalioCanvas.Update(true);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        ScrollBar bar = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? _horizontal : _vertical;
        bar.Value -= e.Delta / 2.0;
        e.Handled = true;
    }

    private void Bar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_quiet)
            return;
        RaiseScrollChanged();
        BrisalioCanvas.Update(false);
    }

    private void Quietly(Action change)
    {
        _quiet = true;
        try
        {
            change();
        }
        finally
        {
            _quiet = false;
        }
    }

    private void RaiseScrollChanged()
    {
        ScrollChanged?.Invoke((float)_horizontal.Value, (float)_vertical.Value);
    }
}
