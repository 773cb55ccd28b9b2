/*
 * Splash window that does startup or refresh work and then closes itself. Created with
 * initializing set, it deletes a leftover updater from the temp folder, derives the device ID and
 * tests the server connection. It also checks for a newer client version and, when there is one,
 * downloads and starts the updater, then loops through the connection settings dialog until a
 * connection works or the user gives up. Otherwise it reloads the stations and the server time
 * through App.Service, which must already exist. Failures it cannot get past end the process
 * through Environment.Exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Hashing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BRISALIO.Client.Localization;
using BRISALIO.RestApi;
using Microsoft.Win32;

namespace BRISALIO.Client.Windows
{
    public partial class LoadingWindow : Window
    {
        private const string UPDATER_FILE_NAME = "BRISALIOUpdater.exe";
        /// <summary>
        /// Fixed file in the user's temp folder, written by DownloadUpdater and deleted again at
        /// the next startup.
        /// </summary>
        private static readonly string _updaterPath = Path.Combine(Path.GetTempPath(), UPDATER_FILE_NAME);

        /// <summary>
        /// True selects the startup path, false the refresh path.
        /// </summary>
        private readonly bool _initializing;

        public LoadingWindow(bool initializing)
        {
            InitializeComponent();
            Background = App.ClientData.GetBackgroundColor();
            _initializing = initializing;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowHelper.SetHWAcceleration(this);
            base.OnSourceInitialized(e);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_initializing)
            {
                // Updater bereits beim Initialisieren loeschen
                try
                {
                    if (File.Exists(_updaterPath))
                    {
                        File.Delete(_updaterPath);
                    }
                }
                catch { }

                await ConnectToServer();
            }
            else
            {
                // Bei jedem Aufrufen soll die aktuelle Stationsliste vom Server abgerufen werden, um die Daten lokal aktuell zu halten
                await DownloadStations();

                // Bei jedem Aufrufen muss die aktuelle Serverzeit abgerufen, nicht lokal offline berechnet, werden.
                await SyncTime();
            }

            // Reached only after the awaited work; every Environment.Exit call ends the process
            // before this.
            Close();
        }

        private async Task ConnectToServer()
        {
            LoadingHeaderText.Content = Strings.LoadingInProgress;

            // The device ID is derived on the thread pool; false shows a stop message and exits
            // with code -1.
            if (!await Task.Run(InitSerial))
            {
                _ = MessageBox.Show(this, Strings.FailedToLoadDeviceID, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Stop);
                Environment.Exit(-1);
            }

            await Task.Run(async () =>
            {
                // The test result drives both the update check and the retry loop below.
                bool connectionSuccess = ConnectionSettings.TryTestConnection(Settings.Default.ServerURL, out var result);

                // The update check runs only when the server answered, with either a usable or a
                // mismatched version.
                if (result == TestResult.Ok || result == TestResult.InvalidVersion)
                {
                    var updateAvailable = CheckForUpdate(App.RemoteClientVersion);
                    // DownloadUpdater ends the process on success, so execution only continues
                    // here if it failed.
                    if (updateAvailable == true)
                    {
                        await DownloadUpdater();
                    }

                    // Reached with null, when the version could not be read or parsed, or with
                    // true when the updater did not end the process; any answer but Yes exits with
                    // code 0.
                    if (updateAvailable != false)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            if (MessageBox.Show(this, Strings.FailedToCheckUpdate, Strings.UpdateCheckErrorTitle,
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                            {
                                Environment.Exit(0);
                            }
                        });
                    }
                }

                // Each pass shows a message that fits the result; with no message shown, as with
                // an empty server URL, messageResult stays Yes and the settings dialog opens
                // straight away.
                while (!connectionSuccess)
                {
                    var messageResult = MessageBoxResult.Yes;

                    if (result == TestResult.Error && !string.IsNullOrWhiteSpace(Settings.Default.ServerURL))
                    {
                        messageResult = Dispatcher.Invoke(() => MessageBox.Show(this, Strings.FailedToConnect,
                            Strings.ConnectionErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Error));
                    }
                    else if (result == TestResult.InvalidVersion)
                    {
                        messageResult = Dispatcher.Invoke(() => MessageBox.Show(this, Strings.ClientVersionNotCompatible,
                            Strings.ConnectionErrorTitle, MessageBoxButton.YesNo, MessageBoxImage.Error));
                    }

                    if (messageResult == MessageBoxResult.Yes)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            var connectionSettings = new ConnectionSettings(this);

                            // A cancelled dialog exits with code 0; otherwise the new URL is
                            // tested at the end of the pass.
                            if (connectionSettings.ShowDialog() == false)
                            {
                                Environment.Exit(0);
                            }
                        });
                    }
                    else if (result != TestResult.InvalidVersion)
                    {
                        Environment.Exit(0);
                    }
                    else
                    {
                        // Answering No to a version mismatch sets the flag and leaves the loop
                        // without a working connection.
                        App.ServerVersionMismatch = true;
                        break;
                    }

                    connectionSuccess = ConnectionSettings.TryTestConnection(Settings.Default.ServerURL, out result);
                }
            });

            // Created only when none exists yet; DownloadUpdater may already have made one with
            // the same URL.
            App.Service ??= new BRISALIOService(Settings.Default.ServerURL);
        }

        /// <summary>
        /// Hashes facts of this machine into the device ID; false where Windows gives no machine GUID.
        /// </summary>
        private static bool InitSerial()
        {
            // Without a machine GUID string in the registry it returns false, and the caller
            // exits.
            if (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) is not string machineGuid)
            {
                return false;
            }

            // The three facts are joined with '|', for example "guid|NAME|8"; the 128-bit hash is
            // exactly the 16 bytes a Guid needs.
            string facts = string.Join('|', machineGuid, Environment.MachineName, Environment.ProcessorCount);
            App.HWID = new Guid(XxHash128.Hash(Encoding.UTF8.GetBytes(facts)));
            // Serial is the Guid's default hyphenated form, 36 characters long.
            App.Serial = App.HWID.ToString();
            return true;
        }

        private async Task DownloadStations()
        {
            LoadingHeaderText.Content = Strings.StationsSynchronizationInProgress;
            var stationsResponse = await App.Service.GetStations();

            // Only success is checked here; the returned list isn't used in this method.
            if (stationsResponse.Response != ApiResponse.Ok || stationsResponse.Result == null)
            {
                _ = Dispatcher.Invoke(() => MessageBox.Show(this, Strings.FailedToSynchronizeStations,
                    Strings.ConnectionErrorTitle, MessageBoxButton.OK, MessageBoxImage.Stop));

                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Returns true when the server's client version is newer than this executable's file
        /// version, false when it isn't, and null when either version can't be read or parsed.
        /// </summary>
        private static bool? CheckForUpdate(string version)
        {
            try
            {
                var path = Process.GetCurrentProcess().MainModule?.FileName;
                if (path == null) { return null; }

                var fileVersionInfo = FileVersionInfo.GetVersionInfo(path);
                if (fileVersionInfo.FileVersion == null) { return null; }

                var currentVersion = new Version(fileVersionInfo.FileVersion);
                var newVersion = new Version(version);

                return newVersion > currentVersion;
            }
            catch
            {
                return null;
            }
        }

        private static async Task DownloadUpdater()
        {
            // The service is created here when this runs before ConnectToServer has created it.
            App.Service ??= new BRISALIOService(Settings.Default.ServerURL);
            var response = await App.Service.DownloadUpdater();
            // A failed download returns quietly, and the caller then asks whether to continue.
            if (response.Response != ApiResponse.Ok || response.Result == null) { return; }

            try
            {
                using (var file = File.OpenWrite(_updaterPath))
                {
                    response.Result.CopyTo(file);
                    response.Result.Flush();
                }

                var path = Process.GetCurrentProcess().MainModule?.FileName;
                if (path == null) { return; }

                // The updater gets the folder of the running executable and the server URL as its
                // two arguments; this process then exits with code 0.
                _ = Process.Start(_updaterPath, new[] { Path.GetDirectoryName(path) ?? string.Empty, Settings.Default.ServerURL ?? string.Empty });

                Environment.Exit(0);
            }
            catch { }
        }

        private async Task SyncTime()
        {
            LoadingHeaderText.Content = Strings.TimeSynchronizationInProgress;
            var timeResponse = await App.Service.GetTime();

            // Result is a bool here; false is treated like a failed call and exits with code -1.
            if (timeResponse.Response != ApiResponse.Ok || !timeResponse.Result)
            {
                _ = Dispatcher.Invoke(() => MessageBox.Show(this, Strings.FailedToSynchronizeTime,
                    Strings.ConnectionErrorTitle, MessageBoxButton.OK, MessageBoxImage.Stop));

                Environment.Exit(-1);
            }
        }
    }
}
