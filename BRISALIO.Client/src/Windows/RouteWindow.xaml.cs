using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Web.WebView2.Wpf;

namespace BRISALIO.Client.Windows;

/// <summary>
/// The map view of the route, in a WebView2. The view (the part of the address after #) is kept between openings.
/// </summary>
public partial class RouteWindow : Window
{
    /// <summary>The WebView2 user data folder.</summary>
    public static readonly string CACHE = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRISALIO", "WebView2");

    internal const string NoView = "0";

    public RouteWindow()
    {
        InitializeComponent();
        WebView.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = CACHE };
        string view = Settings.Default.RouteViewSettings;
        WebView.Source = new Uri(view == NoView ? Settings.Default.SRTD_URL : Settings.Default.SRTD_URL + "#" + view);
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        WindowHelper.SetHWAcceleration(this);

        base.OnSourceInitialized(e);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        string view = WebView.Source?.Fragment.TrimStart('#') ?? string.Empty;
        Settings.Default.RouteViewSettings = view.Length == 0 ? NoView : view;
        Settings.Default.Save();

        base.OnClosing(e);
    }

    protected override void OnClosed(EventArgs e)
    {
        WebView.Dispose();

        base.OnClosed(e);
    }
}
