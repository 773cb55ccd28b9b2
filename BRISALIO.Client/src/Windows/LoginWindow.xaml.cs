/*
 * Window for logging in, registering and asking for a password reset through App's service. On
 * load it fills the server list. Each button disables the window while its request runs, enables
 * it again and turns the result code into a message box. A successful login stores the chosen
 * server in ClientData and closes the dialog with a true result; registering and resetting only
 * show messages.
 */
using System.Net.Http;
using System.Windows;
using BRISALIO.Client.Localization;

namespace BRISALIO.Client.Windows;

/// <summary>
/// Logs the user in to a game server, registers a new user, or asks for a password reset.
/// </summary>
public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
        // The background is taken once from the current theme, so a later theme change does not
        // alter this window.
        Background = App.ClientData.GetBackgroundColor();
        // The warning shows only when App has flagged a server version mismatch.
        VersionWarning.Visibility = App.ServerVersionMismatch ? Visibility.Visible : Visibility.Collapsed;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        WindowHelper.SetHWAcceleration(this);
        base.OnSourceInitialized(e);
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Login reads the selected item as a string, so this list is expected to hold server
            // names.
            Server.ItemsSource = await App.Service.GetServers();
        }
        catch (Exception exc) when (exc is HttpRequestException or TaskCanceledException)
        {
            // Only HTTP failures and timeouts are caught here; the server list then stays empty
            // and Login warns that no server is selected.
            Show(Strings.ConnectionFailed, MessageBoxImage.Error);
        }
    }

    private async void Login_Click(object sender, RoutedEventArgs e)
    {
        // Nothing selected, or an item that is not a string, gives a warning and sends no request.
        if (Server.SelectedItem is not string server)
        {
            Show(Strings.NoServerSelected, MessageBoxImage.Warning);
            return;
        }

        IsEnabled = false;
        // The username is trimmed but the password is sent as typed, together with App's serial.
        LoginResult result = await App.Service.Login(Username.Text.Trim(), Password.Password, server, App.Serial);
        IsEnabled = true;

        if (result == LoginResult.Success)
        {
            App.ClientData.Server = server;
            DialogResult = true;
            return;
        }

        // Unknown machine and unknown address share one message; any other code falls back to the
        // connection failure message.
        Show(result switch
        {
            LoginResult.Unauthorized => Strings.FailedToLogin,
            LoginResult.UnknownMachine or LoginResult.UnknownAddress => Strings.UnknownDevice,
            LoginResult.LoggedIn => Strings.ThisMachineAlreadyLoggedIn,
            LoginResult.Banned => Strings.UserIsBanned,
            _ => Strings.ConnectionFailed,
        }, MessageBoxImage.Error);
    }

    private async void Register_Click(object sender, RoutedEventArgs e)
    {
        // App.CanRegister is checked before any request is sent.
        if (!App.CanRegister)
        {
            Show(Strings.RegistrationsClosed, MessageBoxImage.Warning);
            return;
        }

        IsEnabled = false;
        // The username is trimmed and lower-cased before registering, e.g. " Driver1 " becomes
        // "driver1", whereas Login only trims it.
        RegisterResult result = await App.Service.RegisterUser(Username.Text.Trim().ToLower(), Password.Password, Email.Text.Trim(), App.Serial);
        IsEnabled = true;

        // Only Success is shown with the information icon; every other code is shown as an error.
        Show(result switch
        {
            RegisterResult.Success => Strings.UserCreated,
            RegisterResult.RegistrationsClosed => Strings.RegistrationsClosed,
            RegisterResult.UnknownMachine or RegisterResult.UnknownAddress => Strings.UnknownDevice,
            RegisterResult.UsernameTooShort => Strings.UsernameTooShort,
            RegisterResult.PasswordTooShort => Strings.PasswordNeedsToBeSixCharLong,
            RegisterResult.InvalidEmail => Strings.InvalidEmail,
            RegisterResult.EmailExists => Strings.EmailAlreadyExists,
            RegisterResult.UsernameExists => Strings.UserAlreadyExists,
            RegisterResult.PasswordSameAsUsername => Strings.PasswordCantBeUsername,
            _ => Strings.RegisterUnknownError,
        }, result == RegisterResult.Success ? MessageBoxImage.Information : MessageBoxImage.Error);
    }

    private async void ForgotPassword_Click(object sender, RoutedEventArgs e)
    {
        IsEnabled = false;
        // A reset needs only the email field; no server has to be selected.
        ResetPasswordResult result = await App.Service.ResetPassword(Email.Text.Trim());
        IsEnabled = true;

        Show(result switch
        {
            ResetPasswordResult.Success => Strings.ResetPasswordSuccess,
            ResetPasswordResult.InvalidEmail => Strings.InvalidEmail,
            ResetPasswordResult.UserNotFound => Strings.UserNotFoundReset,
            ResetPasswordResult.UnknownMachine or ResetPasswordResult.UnknownIP => Strings.UnknownDevice,
            _ => Strings.ResetPasswordError,
        }, result == ResetPasswordResult.Success ? MessageBoxImage.Information : MessageBoxImage.Error);
    }

    /// <summary>
    /// Every message of this window carries the application's name as its title.
    /// </summary>
    private void Show(string message, MessageBoxImage image)
    {
        MessageBox.Show(this, message, Strings.ApplicationName, MessageBoxButton.OK, image);
    }
}
