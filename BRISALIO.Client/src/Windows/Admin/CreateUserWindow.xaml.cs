/*
 * Collects a new account's username, password, e-mail and role, checks them locally, then sends
 * one create request through App.Service and turns the reply into a localized message box. The
 * role picker is bound to a shared static map, so each entry shows a localized label while its
 * selected value is the UserRole key. The window closes itself after a successful create or when
 * the service is offline; local validation failures and server rejections leave it open for
 * correction.
 */
using System.Net;
using System.Windows;
using System.Windows.Input;

using MsgBoxResult = System.Windows.MessageBoxResult;

namespace BRISALIO.Client.Windows.Admin;
/// <summary>
/// Interaction logic for CreateUserWindow.xaml
/// </summary>
public partial class CreateUserWindow : Window
{
	/// <summary>
	/// Built once per type, so every window shares this map and reads each label only once, when
	/// the type is first used.
	/// </summary>
	private static readonly Dictionary<UserRole, string> _roles = new()
	{
		{ UserRole.Banned, Localization.Strings.UserRoleBanned },
		{ UserRole.AnonymousUser, Localization.Strings.UserRoleAnonymous },
		{ UserRole.BasicUser, Localization.Strings.UserRoleBasic },
		{ UserRole.Dispatcher, Localization.Strings.UserRoleDispatcher },
		{ UserRole.Supervisor, Localization.Strings.UserRoleSupervisor },
		{ UserRole.SystemManager, Localization.Strings.UserRoleSystemManager },
		{ UserRole.Administrator, Localization.Strings.UserRoleAdmin }
	};



	public CreateUserWindow()
	{
		InitializeComponent();
		Role.ItemsSource = _roles;
		Role.SelectedValue = UserRole.BasicUser;
		// Entries are KeyValuePair items, so SelectedValue yields the UserRole key and the combo
		// box shows the localized Value; BasicUser is the preset choice.
		Role.SelectedValuePath = nameof(KeyValuePair<,>.Key);
		Role.DisplayMemberPath = nameof(KeyValuePair<,>.Value);
	}

	/// <summary>
	/// Runs once the native window exists, the earliest point at which SetHWAcceleration can find
	/// an HwndSource; a redraw is then requested at idle priority.
	/// </summary>
	protected override void OnSourceInitialized(EventArgs e)
	{
		this.SetHWAcceleration();
		Dispatcher.Invoke(InvalidateVisual, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		base.OnSourceInitialized(e);
	}

	/// <summary>
	/// Checks run in a fixed order: an empty field or no role, then a password under 6 characters,
	/// then connectivity; each failure shows an error and returns before any request is sent.
	/// </summary>
	private async void CreateUser_Click(object sender, RoutedEventArgs e)
	{
		if (string.IsNullOrWhiteSpace(Username.Text) || string.IsNullOrWhiteSpace(Password.Password) || Role.SelectedIndex == -1)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.AllFieldsMustBeFilled,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			return;
		}
		if (Password.Password.Length < 6)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(
				Localization.Strings.PasswordNeedsToBeSixCharLong,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			return;
		}
		if (!App.Service.IsOnline)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.ServerConnectionLostCantCreate,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			await Dispatcher.BeginInvoke(Close);
			return;
		}
		// Only the username is normalized, e.g. "  Alice " is sent as "alice"; the password and
		// e-mail go as typed, and the e-mail is not checked locally.
		var response = await App.Service.CreateUser(new CreateUserRequest(Username.Text.Trim().ToLower(), Password.Password, Email.Text, (UserRole)Role.SelectedValue));
		// Known rejections are told apart by BadRequest plus an exact message string; any other
		// failure shows a generic error with the server's message appended.
		if (response.Result)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.UserCreated,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
			await Dispatcher.BeginInvoke(Close);
		}
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "User already exists")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.UserAlreadyExists,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "Insufficient permissions")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.InsufficientPermissionsCreateUser,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "Invalid e-mail")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.InvalidEmail,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "E-mail already exists")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.EmailAlreadyExists,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
		else
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.FailedToCreateUser + Environment.NewLine + response.Message,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}
}
