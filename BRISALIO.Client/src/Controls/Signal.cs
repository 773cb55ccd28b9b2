using System.Windows;
using System.Windows.Media;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Controls;

/// <summary>
/// Shows the aspect of the signal ahead of a train: a head of three lamps (red stop, yellow caution, green clear).
/// </summary>
public class Signal : FrameworkElement
{
    private const double ClearSpeed = 160; // km/h, the game's speed for a clear signal
    private const double StopDistance = 500; // m
    private const double Radius = 6;
    private const double Gap = 3;
    private static readonly Size HeadSize = new(2 * Radius + 2 * Gap, 6 * Radius + 4 * Gap);

    private static readonly Brush[] Lamps = [Brushes.Red, Brushes.Gold, Brushes.LimeGreen];

    private int _lit; // index into Lamps

    public Signal()
    {
        Visibility = Visibility.Collapsed;
    }

    internal void SetAspect(TrainVelocityInfo info)
    {
        if (!Settings.Default.ShowSignal || info.SignalName == null)
        {
            Hide();
            return;
        }

        // Stop: the signal allows 0 km/h and is at most StopDistance ahead; caution: it allows less than ClearSpeed
        // (a stop signal farther ahead counts as caution, it is being approached); clear: ClearSpeed or more.
        _lit = info.SignalSpeed <= 0 && info.SignalDistance <= StopDistance ? 0
            : info.SignalSpeed < ClearSpeed ? 1
            : 2;
        Visibility = Visibility.Visible;
        InvalidateVisual();
    }

    internal void Hide()
    {
        Visibility = Visibility.Collapsed;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        return HeadSize;
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawRoundedRectangle(Brushes.Black, null, new Rect(HeadSize), Gap, Gap);
        for (int i = 0; i < Lamps.Length; i++)
        {
            Point centre = new(Gap + Radius, Gap + Radius + i * (2 * Radius + Gap));
            drawingContext.DrawEllipse(i == _lit ? Lamps[i] : Brushes.DimGray, null, centre, Radius, Radius);
        }
    }
}
