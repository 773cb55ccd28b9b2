/*
 * An admin window that lists users from App.Service, filters them by search text, opens create and
 * edit dialogs, and deletes the selected user. After it loads, and after each create, edit,
 * successful delete, refresh click or toggle change, it calls RefreshUsers. That method fetches
 * the list again and wraps each record as a UserItem. It then attaches the search filter to the
 * list's default collection view. UserItem adds a role display string for binding.
 */
using ModernWpf.Controls.Primitives;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using BRISALIO.Client.Localization;
using BRISALIO.RestApi;

namespace BRISALIO.Client.Windows.Admin
{
    public partial class UsersWindow : Window
    {
        public UsersWindow()
        {
            InitializeComponent();

            // A signed-in user whose role byte is below App.UserRoleNeeded gets the window closed;
            // BeginInvoke defers the close until after construction finishes. With no user, no
            // check is made.
            if (App.ClientData.User is not null && ((byte)App.ClientData.User.Role) < App.UserRoleNeeded)
                Dispatcher.BeginInvoke(Close);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowHelper.SetHWAcceleration(this);
            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// The edit dialog is modal, so the refresh runs only after it closes, whatever the user
        /// did in it.
        /// </summary>
        private async void EditUser_Click(object sender, RoutedEventArgs e)
        {
            if (Users.SelectedIndex == -1)
                return;

            Dispatcher.Invoke(() =>
            {
                new UpdateUserWindow((UserRecord)Users.SelectedItem) { Owner = this }.ShowDialog();
            });
            await RefreshUsers();
        }

        private async void AddUser_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                new CreateUserWindow() { Owner = this }.ShowDialog();
            });
            await RefreshUsers();
        }

        private async void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (Users.SelectedIndex == -1)
                return;

            // When offline, the delete is not attempted: an error is shown and the whole window
            // closes.
            if (!App.Service.IsOnline)
            {
                await Dispatcher.BeginInvoke(() => MessageBox.Show(this, Strings.ServerConnectionLostCantCreate, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
                await Dispatcher.BeginInvoke(Close);
                return;
            }

            UserRecord user = (UserRecord)Users.SelectedItem;
            ApiResponseHandler<bool> result = await App.Service.DeleteUser(user.ID);

            // Only a true result refreshes the list; on false the failure message is shown and the
            // stale list stays.
            if (result.Result)
            {
                await Dispatcher.BeginInvoke(() => MessageBox.Show(this, string.Format(Strings.UserRemoveSuccess, user.Username), Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
                await RefreshUsers();
            }
            else
            {
                await Dispatcher.BeginInvoke(() => MessageBox.Show(this, string.Format(Strings.UserRemoveFailed, user.Username), Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
            }
        }

        private void DontRemove_Click(object sender, RoutedEventArgs e)
        {
            DeleteFlyout.Hide();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await RefreshUsers();
        }

        /// <summary>
        /// The toggle state is read through the dispatcher before the awaited call, and the server
        /// does the online-only filtering.
        /// </summary>
        private async Task RefreshUsers()
        {
            bool onlineOnly = Dispatcher.Invoke(() => OnlineOnly.IsOn);

            var userResponse = await App.Service.GetUsers(onlineOnly);
            if (userResponse.Response == ApiResponse.Ok)
            {
                // Each refresh assigns a new list, which gets a new default view, so the Filter
                // must be attached again every time.
                Users.ItemsSource = userResponse.Result?.Select(x => new UserItem(x)).ToList();

                ICollectionView? collectionView = CollectionViewSource.GetDefaultView(Users.ItemsSource);
                collectionView.Filter = Filter;

                // The count shows how many users were fetched, not how many pass the search
                // filter.
                Dispatcher.Invoke(() => UsersCount.Text = (userResponse.Result?.Count ?? 0).ToString());
            }
        }

        private async void Refresh_Click(object sender, RoutedEventArgs e)
        {
            await RefreshUsers();
        }

        private void Users_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected, both Remove and Edit are disabled.
            if (Users.SelectedIndex < 0)
            {
                Remove.IsEnabled = EditUser.IsEnabled = false;
                return;
            }

            UserRecord user = (UserRecord)Users.SelectedItem;
            // Remove is disabled on the signed-in user's own row, so an admin cannot delete
            // themselves here.
            Remove.IsEnabled = user.ID != App.ClientData.User?.ID;
            EditUser.IsEnabled = true;
        }

        /// <summary>
        /// A user matches when the search text appears anywhere in the username or email, ignoring
        /// case: "ann" matches "Joanna". An empty search shows everyone.
        /// </summary>
        private bool Filter(object item)
        {
            if (string.IsNullOrEmpty(Search.Text))
                return true;

            return item is UserItem user &&
                (user.Username.IndexOf(Search.Text, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                (user.Email != null && user.Email.IndexOf(Search.Text, StringComparison.InvariantCultureIgnoreCase) >= 0));
        }

        private void Search_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Refresh re-runs Filter on the existing view; the null-conditional covers typing
            // before the first load has set ItemsSource.
            CollectionViewSource.GetDefaultView(Users.ItemsSource)?.Refresh();
        }

        private async void OnlineOnly_Toggled(object sender, RoutedEventArgs e)
        {
            await RefreshUsers();
        }
    }

    /// <summary>
    /// A UserRecord subclass that exposes the role as display text for the list's bindings.
    /// </summary>
    public record UserItem : UserRecord
    {
        public UserItem(int ID, string Username, string? Email, UserRole Role)
            : base(ID, Username, Email, Role) { }

        public UserItem(UserRecord record) : base(record) { }

        public string RoleString => Role.GetUserRoleString();

        /// <summary>
        /// Appends RoleString to the record's generated ToString output, adding a separator only
        /// when the base printed members.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
        {
            if (base.PrintMembers(builder))
                builder.Append(", ");

            builder.Append("RoleString = ");
            builder.Append(RoleString);
            return true;
        }
    }
}
