/*
 * Dialog that shows the saved server address and certificate choice, lets the user test them and
 * saves them on confirmation. A test runs a handshake on a worker thread with the window disabled,
 * then turns the result into a message box. Only Save writes the address and persists the
 * settings, and it closes the dialog with a true result.
 */
using System.Windows;
using BRISALIO.Client.Localization;

namespace BRISALIO.Client.Windows;

/// <summary>
/// Asks for the server address and whether to trust its certificate, and tests the connection.
/// </summary>
public partial class ConnectionSettings : Window
{
    public ConnectionSettings(Window owner)
    {
        InitializeComponent();
        Owner = owner;
        ServerAddress.Text = Settings.Default.ServerURL;
        TrustCertificate.IsChecked = Settings.Default.TrustServerCertificate;
    }

    /// <summary>
    /// Makes the handshake with the server at <paramref name="url"/>; true where it answers with this client's version.
    /// </summary>
    public static bool TryTestConnection(string url, out TestResult result)
    {
        try
        {
            // The test uses its own service with a ten-second timeout, disposed once the handshake
            // returns.
            using var service = new BRISALIOService(url, TimeSpan.FromSeconds(10));
            // Blocks on the handshake; Test_Click runs this inside Task.Run so the UI thread does
            // not wait on it.
            result = service.Handshake().GetAwaiter().GetResult();
        }
        catch (Exception)
        {
            // Any exception, a timeout included, becomes Error and is shown as a failed address
            // check.
            result = TestResult.Error;
        }
        return result == TestResult.Ok;
    }

    private async void Test_Click(object sender, RoutedEventArgs e)
    {
        string url = ServerAddress.Text.Trim();
        // The certificate choice goes into the settings before the test, but only Save_Click calls
        // Settings.Save.
        Settings.Default.TrustServerCertificate = TrustCertificate.IsChecked == true;
        IsEnabled = false;
        TestResult result = await Task.Run(() =>
        {
            TryTestConnection(url, out var tested);
            return tested;
        });
        IsEnabled = true;

        switch (result)
        {
            case TestResult.Ok:
                MessageBox.Show(this, Strings.ConnectedToServer, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information);
                break;
            case TestResult.InvalidVersion:
                MessageBox.Show(this, Strings.IncompatibleVersion, Strings.ConnectionErrorTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                break;
            case TestResult.CertificateError:
                // Answering Yes only ticks the box; the user must test again or save for it to
                // count.
                if (MessageBox.Show(this, Strings.TryCheckingCertNoVerify, Strings.SecurityError, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    TrustCertificate.IsChecked = true;
                break;
            default:
                MessageBox.Show(this, Strings.FailedToVerifyAddress, Strings.ConnectionErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                break;
        }
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // An empty or whitespace-only address is refused; otherwise the trimmed text is stored.
        if (string.IsNullOrWhiteSpace(ServerAddress.Text))
        {
            MessageBox.Show(this, Strings.ServerAddressMustNotBeEmpty, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Settings.Default.ServerURL = ServerAddress.Text.Trim();
        Settings.Default.TrustServerCertificate = TrustCertificate.IsChecked == true;
        Settings.Default.Save();
        DialogResult = true;
    }
}
