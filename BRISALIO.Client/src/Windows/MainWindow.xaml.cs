/*
 * The main window shows at most one route panel in PanelHost and carries the menus. New, Open and
 * Save As go through PanelHelper. Closing a panel hands it to App.Panels and resets the title and
 * the panel menu items. SetAdmin shows or hides the admin menus by the user's role, and it can be
 * called from any thread. When a close is confirmed, the window first closes every PanelWindow in
 * its Windows list.
 */
using System.ComponentModel;
using System.Windows;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Pages;
using BRISALIO.Client.Windows.Admin;

namespace BRISALIO.Client.Windows;

public partial class MainWindow : Window, IPanelWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>The panel windows opened from this one.</summary>
    internal List<PanelWindow> Windows { get; } = [];

    /// <summary>
    /// This is false when PanelHost is empty, which is its state after ClosePanel_Click sets the
    /// content to null.
    /// </summary>
    internal bool IsPanelOpened => PanelHost.Content is RoutePage;

    protected override void OnSourceInitialized(EventArgs e)
    {
        // This runs in OnSourceInitialized because WPF raises that event once the window's native
        // handle exists.
        WindowHelper.SetHWAcceleration(this);
        base.OnSourceInitialized(e);
    }

    public void LoadPanel(RoutePage route, bool created)
    {
        PanelHelper.ShowPanel(this, PanelHost, route);
        // Both items stay enabled while a panel is shown, and ClosePanel_Click turns them off
        // again. This keeps the cast in SaveAs_Click from meeting an empty PanelHost.
        SaveAsItem.IsEnabled = ClosePanelItem.IsEnabled = true;
    }

    /// <summary>Shows the menus that the logged-in user's role allows. Callable from any thread.</summary>
    internal void SetAdmin()
    {
        // Invoke runs the lambda on the UI thread and blocks the calling thread until the menus
        // are updated.
        Dispatcher.Invoke(() =>
        {
            // When no user is logged in, the role counts as AnonymousUser.
            UserRole role = App.ClientData.User?.Role ?? UserRole.AnonymousUser;
            // The Users item compares the role's byte value with App.UserRoleNeeded, while the
            // history item below uses the fixed Administrator level.
            UsersItem.Visibility = (byte)role >= App.UserRoleNeeded ? Visibility.Visible : Visibility.Collapsed;
            DispatchersHistoryItem.Visibility = role >= UserRole.Administrator ? Visibility.Visible : Visibility.Collapsed;
        });
    }

    private void New_Click(object sender, RoutedEventArgs e) => PanelHelper.New(this);

    private void Open_Click(object sender, RoutedEventArgs e) => PanelHelper.Open(this);

    private void SaveAs_Click(object sender, RoutedEventArgs e) => PanelHelper.SaveAs(this, (RoutePage)PanelHost.Content);

    private void ClosePanel_Click(object sender, RoutedEventArgs e)
    {
        // ClosePanel runs only when a route is actually shown, but the host is cleared either way.
        if (PanelHost.Content is RoutePage route)
            App.Panels.ClosePanel(route);
        PanelHost.Content = null;
        Title = Strings.ApplicationName;
        SaveAsItem.IsEnabled = ClosePanelItem.IsEnabled = false;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void Settings_Click(object sender, RoutedEventArgs e) => new SettingsWindow { Owner = this }.ShowDialog();

    /// <summary>
    /// This window is shown without blocking, unlike the dialogs around it. Because its owner is
    /// set, WPF closes it when this window closes.
    /// </summary>
    private void DispatchersHistory_Click(object sender, RoutedEventArgs e) => new DispatchersHistory { Owner = this }.Show();

    private void Users_Click(object sender, RoutedEventArgs e) => new UsersWindow { Owner = this }.ShowDialog();

    private void ReportError_Click(object sender, RoutedEventArgs e) => new ErrorWindow(null) { Owner = this }.ShowDialog();

    /// <summary>Asks before the user closes the window as <see cref="Settings.CloseBehavior"/> says: always, with panel windows open, or never.</summary>
    private void Window_Closing(object sender, CancelEventArgs e)
    {
        // The first arm wins, so no question is asked while the app shuts down. For example,
        // CloseBehavior 1 with no panel windows open falls through to the last arm and gives null.
        // Any value other than 0 or 1 also gives null.
        string? question = Settings.Default.CloseBehavior switch
        {
            _ when App.IsShuttingDown => null,
            0 => Strings.CloseAppWarn,
            1 when App.OpenedWindows > 0 => Strings.CloseMultWindowsWarn,
            _ => null,
        };
        // Any answer other than Yes, including dismissing the box, cancels the close.
        if (question != null && MessageBox.Show(this, question, Strings.ApplicationName, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            e.Cancel = true;
            return;
        }

        // The loop walks a copy because each PanelWindow's Closed handler removes itself from
        // Windows.
        foreach (PanelWindow window in Windows.ToList())
            window.Close();
    }
}
