/*
 * Tracks the open route pages and keeps the server's station list and the pages' train data in
 * step with them. Opening or closing a page recomputes the station IDs and starts sending them.
 * Update waits for that send, downloads either the whole timetable or only new events, then
 * redraws every page on the UI thread. The one-shot timer is started only at the end of an Update,
 * so the first Update call must come from outside; the constructor only subscribes to the timer.
 */
using System.Timers;
using System.Windows;
using BRISALIO.Client.Models;
using BRISALIO.Client.Pages;

namespace BRISALIO.Client;

/// <summary>
/// Keeps the open panels: tells the server their stations, downloads the trains every
/// <see cref="Settings.UpdatePanelPeriod"/> seconds and refreshes the panels.
/// </summary>
internal class PanelManager
{
    private readonly List<RoutePage> _pages = [];
    /// <summary>
    /// With AutoReset off the timer fires once; Update restarts it when it finishes, so each wait
    /// begins after the download and redraw, not at a fixed rate.
    /// </summary>
    private readonly System.Timers.Timer _timer = new() { AutoReset = false };
    /// <summary>
    /// One permit: a second Update call, from the timer or elsewhere, waits until the running one
    /// releases it.
    /// </summary>
    private readonly SemaphoreSlim _updating = new(1);
    /// <summary>
    /// The pending send of station IDs; Update awaits it so the download always follows the latest
    /// send.
    /// </summary>
    private Task _stationsSent = Task.CompletedTask;

    public PanelManager()
    {
        _timer.Elapsed += Timer_Elapsed;
    }

    /// <summary>The IDs of the stations of every open panel.</summary>
    public List<int> Stations { get; private set; } = [];

    public RoutePage OpenPanel(PanelData data)
    {
        var page = new RoutePage(data);
        _pages.Add(page);
        SendStations();
        return page;
    }

    public void ClosePanel(RoutePage page)
    {
        if (_pages.Remove(page))
            SendStations();
    }

    /// <summary>Sends the stations of the open panels; the next update then downloads the whole timetable.</summary>
    public void SendStations()
    {
        // Points with no server ID are skipped, and Distinct sends a station shared by two panels
        // only once.
        Stations = _pages.SelectMany(x => x.Data.Points).Where(x => x.ID != null).Select(x => x.ID!.Value).Distinct().ToList();
        _stationsSent = App.Service.SetStations();
    }

    public async Task Update()
    {
        await _updating.WaitAsync();
        try
        {
            // If the send faulted, this await throws and the download and redraw are skipped, but
            // the finally block still restarts the timer.
            await _stationsSent;
            if (App.ClientData.LastDataDownload == 0)
                await App.Service.GetGVD();
            else
                await App.Service.GetEvents();
            await RefreshPanels();
        }
        finally
        {
            // The period setting passes through Clamp(30, 300) and is turned from seconds into
            // milliseconds for the timer.
            _timer.Interval = TimeSpan.FromSeconds(Settings.Default.UpdatePanelPeriod.Clamp(30, 300)).TotalMilliseconds;
            _timer.Start();
            _updating.Release();
        }
    }

    public Task RefreshPanels()
    {
        // The pages are WPF objects, so the redraw runs on the UI dispatcher; returning its task
        // lets Update wait for the redraw before restarting the timer.
        return Application.Current.Dispatcher.InvokeAsync(() =>
        {
            foreach (RoutePage page in _pages)
            {
                page.Refresh();
                page.CustomScroll.BrisalioCanvas.ShowSideRunningTrains = Settings.Default.ShowSideRunningTrains;
                page.SetSideRunningTrains();
                page.CustomScroll.BrisalioCanvas.Update(true);
            }
        }).Task;
    }

    /// <summary>
    /// Raised on a thread-pool thread; Update moves to the UI thread only for the redraw.
    /// </summary>
    private async void Timer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        await Update();
    }
}
