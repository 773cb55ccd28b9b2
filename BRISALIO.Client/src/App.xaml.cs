using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using BRISALIO.Client.Graphics;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Models;
using BRISALIO.Client.Service;
using BRISALIO.Client.Windows;
using Sentry;

namespace BRISALIO.Client;

public partial class App : Application
{
    /// <summary>The role from which the main window offers user administration.</summary>
    internal const byte UserRoleNeeded = (byte)UserRole.SystemManager;

    internal static ClientData ClientData { get; } = new();
    internal static BRISALIOService Service { get; set; } = null!;
    internal static VelocityService VelocityService { get; } = new();
    internal static PanelManager Panels { get; } = new();
    internal static MainWindow Window { get; private set; } = null!;
    internal static ServerErrorLog? LastServerError { get; set; }
    internal static string RemoteClientVersion { get; set; } = "0.0.0.0";
    internal static bool CanRegister { get; set; }
    internal static bool ServerVersionMismatch { get; set; }
    internal static string Serial { get; set; } = string.Empty;
    internal static Guid HWID { get; set; }
    internal static int OpenedWindows { get; set; }
    /// <summary>Set when the program itself ends, so that the main window closes without asking.</summary>
    internal static bool IsShuttingDown { get; private set; }

    private static bool _loggingIn;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        SentrySdk.Init(options => options.Dsn = Settings.Default.SentryDsn);
        DispatcherUnhandledException += App_DispatcherUnhandledException;

        if (!string.IsNullOrWhiteSpace(Settings.Default.CultureName))
            SetApplicationCulture(CultureInfo.GetCultureInfo(Settings.Default.CultureName));
        ClientData.Theme = (Theme)Settings.Default.DefaultAppTheme;
        DrawUtils.SetTrainFontSize(Settings.Default.TrainFontSize);
        DrawUtils.SetDelayFontSize(Settings.Default.DelayFontSize);

        // The loading and login dialogs close before the main window shows.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        new LoadingWindow(true).ShowDialog();
        Service.LoggedOut += Service_LoggedOut;
        Window = new MainWindow();
        if (!LogIn())
        {
            IsShuttingDown = true;
            Shutdown();
            return;
        }
        new LoadingWindow(false).ShowDialog();

        MainWindow = Window;
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        Window.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (ClientData.User != null)
        {
            Service.LoggedOut -= Service_LoggedOut;
            Service.Logout().Wait(TimeSpan.FromSeconds(5));
        }
        base.OnExit(e);
    }

    /// <summary>Shows the login window; once logged in, the live train data of the chosen server starts.</summary>
    private static bool LogIn()
    {
        if (new LoginWindow().ShowDialog() != true)
            return false;
        VelocityService.Start(string.Format(Settings.Default.TrainListURL, ClientData.Server));
        return true;
    }

    /// <summary>The server ended the session: say so, and log in again, or end the program.</summary>
    private void Service_LoggedOut(IApiResponseHandler handler)
    {
        Dispatcher.BeginInvoke(async () =>
        {
            if (_loggingIn)
                return;
            _loggingIn = true;
            MessageBox.Show(Strings.LoggedOffMessage_line1 + Environment.NewLine + Strings.LoggedOffMessage_line2,
                Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
            if (!LogIn())
            {
                IsShuttingDown = true;
                Shutdown();
                return;
            }
            _loggingIn = false;
            Panels.SendStations();
            await Panels.Update();
        });
    }

    internal static void SetApplicationCulture(CultureInfo culture)
    {
        Strings.Culture = culture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
    }

    private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        e.Handled = true;
        new ErrorWindow(SentrySdk.CaptureException(e.Exception), crash: true).ShowDialog();
        IsShuttingDown = true;
        Shutdown(-1);
    }
}
