/*
 * Edits an existing user: the admin ticks which of username, password, e-mail and role to change,
 * and only ticked fields carry values in the request while the rest are sent as null. Each
 * checkbox handler enables its own input and recomputes the Save button, so Save is usable only
 * while at least one box is ticked. Validation, the offline check and reply handling mirror the
 * create window. The one addition is a user-not-found reply, which closes the window.
 */
using System.Net;
using System.Windows;
using System.Windows.Input;

using MsgBoxResult = System.Windows.MessageBoxResult;

using UserRecord = BRISALIO.RestApi.UserRecord;

namespace BRISALIO.Client.Windows.Admin;
/// <summary>
/// Interaction logic for UpdateUserWindow.xaml
/// </summary>
public partial class UpdateUserWindow : Window
{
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

	/// <summary>
	/// The record being edited; its ID names the target of the update and its fields seed the
	/// inputs.
	/// </summary>
	private readonly UserRecord _user;

	public UpdateUserWindow(UserRecord user)
	{
		InitializeComponent();
		_user = user;
		Username.Text = user.Username;
		Email.Text = user.Email;
		// The role checkbox is disabled when the edited user is the logged-in user, matched
		// case-insensitively, so nobody can change their own role here; the null-forgiving
		// operator assumes a user is logged in.
		RoleSelect.IsEnabled = !user.Username.Equals(App.ClientData.User!.Username, StringComparison.OrdinalIgnoreCase);
		Role.ItemsSource = _roles;
		// Preselects the user's current role among the map's keys.
		Role.SelectedValue = user.Role;
		Role.SelectedValuePath = nameof(KeyValuePair<,>.Key);
		Role.DisplayMemberPath = nameof(KeyValuePair<,>.Value);
	}

	protected override void OnSourceInitialized(EventArgs e)
	{
		this.SetHWAcceleration();
		Dispatcher.Invoke(InvalidateVisual, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
		base.OnSourceInitialized(e);
	}

	/// <summary>
	/// Each emptiness check applies only to a ticked field. For example, an empty password box
	/// passes when the password box is unticked.
	/// </summary>
	private async void SaveButton_Click(object sender, RoutedEventArgs e)
	{
		if ((UsernameSelect.IsChecked == true && string.IsNullOrWhiteSpace(Username.Text))
			|| (PasswordSelect.IsChecked == true && string.IsNullOrWhiteSpace(Password.Password))
			|| (RoleSelect.IsChecked == true && Role.SelectedIndex == -1))
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.AllSelectedFieldsMustBeFilled,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			return;
		}
		// The six-character minimum likewise applies only when a new password is being sent.
		if (PasswordSelect.IsChecked == true && Password.Password.Length < 6)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(
				Localization.Strings.PasswordNeedsToBeSixCharLong,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			return;
		}
		if (!App.Service.IsOnline)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.ServerConnectionLostCantEdit,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			await Dispatcher.BeginInvoke(Close);
			return;
		}
		// An unticked field becomes null regardless of what its input holds. A ticked username is
		// trimmed and lowercased as on creation.
		var response = await App.Service.UpdateUser(new(
			_user.ID,
			UsernameSelect.IsChecked == true ? Username.Text.Trim().ToLower() : null,
			PasswordSelect.IsChecked == true ? Password.Password : null,
			EmailSelect.IsChecked == true ? Email.Text : null,
			RoleSelect.IsChecked == true ? (UserRole)Role.SelectedValue : null));
		if (response.Result)
		{
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.UserEdited,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
			await Dispatcher.BeginInvoke(Close);
		}
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "User not found")
		{
			// Unlike the other rejections, a missing user also closes the window.
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.UserNotFound,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
			await Dispatcher.BeginInvoke(Close);
		}
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "User already exists")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.UserAlreadyExists,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
		else if (response.StatusCode == HttpStatusCode.BadRequest && response.Message == "Insufficient permissions")
			await Dispatcher.BeginInvoke(() => MessageBox.Show(this,
				Localization.Strings.InsufficientPermissionsEditUser,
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
				Localization.Strings.FailedToEditUser,
				Localization.Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
	}

	private void CancelButton_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	/// <summary>
	/// True when any of the four checkboxes is ticked. It is called after every checkbox click, so
	/// it always reflects the current ticks.
	/// </summary>
	private void EnableSaveButton()
	{
		SaveButton.IsEnabled = UsernameSelect.IsChecked == true
				|| PasswordSelect.IsChecked == true
				|| EmailSelect.IsChecked == true
				|| RoleSelect.IsChecked == true;
	}

	/// <summary>
	/// Unticking only disables the input and keeps its text; that text is ignored on save because
	/// the request uses the tick, not the field's content.
	/// </summary>
	private void UsernameSelect_Click(object sender, RoutedEventArgs e)
	{
		Username.IsEnabled = UsernameSelect.IsChecked == true;
		EnableSaveButton();
	}

	private void PasswordSelect_Click(object sender, RoutedEventArgs e)
	{
		Password.IsEnabled = PasswordSelect.IsChecked == true;
		EnableSaveButton();
	}

	private void RoleSelect_Click(object sender, RoutedEventArgs e)
	{
		Role.IsEnabled = RoleSelect.IsChecked == true;
		EnableSaveButton();
	}

	private void EmailSelect_Click(object sender, RoutedEventArgs e)
	{
		Email.IsEnabled = EmailSelect.IsChecked == true;
		EnableSaveButton();
	}
}
