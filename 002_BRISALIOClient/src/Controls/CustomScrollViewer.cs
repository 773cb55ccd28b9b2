using System.Windows;
using System.Windows.Controls;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Controls;

/// <summary>
/// Hosts a panel's graph and scrolls it across and down.
/// </summary>
public class CustomScrollViewer : ContentControl
{
    public delegate void ScrollChangedEventHandler(float scrollX, float scrollY);

    public event ScrollChangedEventHandler? ScrollChanged;

    public CustomScrollViewer()
    {
        Content = BrisalioCanvas;
    }

    public BRISALIOCanvas BrisalioCanvas { get; } = new();

    internal PanelData Data { set; get; } = new();

    public void SetScroll(double x)
    {
        ScrollChanged?.Invoke((float)x, 0);
    }

    public void TimeZoomIn(int scale)
    {
    }

    public void TimeZoomOut(int scale)
    {
    }

    public void StationZoomIn()
    {
    }

    public void StationZoomOut()
    {
    }

    public void ResetZoom()
    {
    }
}
