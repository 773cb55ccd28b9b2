/*
 * A secondary window loads its route panel through PanelHelper when it is constructed. When it
 * closes, it releases that panel through App.Panels, removes itself from the main window's Windows
 * list and lowers App.OpenedWindows. The main window's close warning reads that counter.
 */
using System.Windows;
using BRISALIO.Client.Pages;

namespace BRISALIO.Client.Windows;

/// <summary>
/// A further window holding one panel beside the main window.
/// </summary>
public partial class PanelWindow : Window, IPanelWindow
{
    public PanelWindow(RoutePage route)
    {
        InitializeComponent();
        LoadPanel(route, false);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        WindowHelper.SetHWAcceleration(this);
        base.OnSourceInitialized(e);
    }

    public void LoadPanel(RoutePage route, bool created)
    {
        PanelHelper.ShowPanel(this, PanelHost, route);
    }

    private void New_Click(object sender, RoutedEventArgs e) => PanelHelper.New(this);

    private void Open_Click(object sender, RoutedEventArgs e) => PanelHelper.Open(this);

    private void SaveAs_Click(object sender, RoutedEventArgs e) => PanelHelper.SaveAs(this, (RoutePage)PanelHost.Content);

    private void Window_Closed(object sender, EventArgs e)
    {
        // The cast relies on the constructor having loaded a panel into PanelHost.
        App.Panels.ClosePanel((RoutePage)PanelHost.Content);
        App.Window.Windows.Remove(this);
        App.OpenedWindows--;
    }
}
