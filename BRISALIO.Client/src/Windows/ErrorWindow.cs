/*
 * Collects a written error report with the sender's name and email and sends it as Sentry user
 * feedback, optionally linked to an event ID. The constructor decides which ID is shown: the one
 * passed in, or else the app's last server error. That last error can be attached through a
 * checkbox, which is shown only when no ID was passed and the window is not for a crash.
 * Submitting checks the fields, captures the feedback, waits up to ten seconds for it to be sent,
 * then confirms and closes.
 */
using Sentry;
using System;
using System.Net.Mail;
using System.Windows;
using BRISALIO.Client.Localization;

namespace BRISALIO.Client.Windows
{
    public partial class ErrorWindow : Window
    {
        /// <summary>
        /// Event ID from the caller; null when there is none.
        /// </summary>
        private readonly SentryId? _sentryException;

        public ErrorWindow(SentryId? sentryException, bool crash = false)
        {
            InitializeComponent();
            _sentryException = sentryException;

            // Wenn ein Fehlercode vorhanden ist, soll die checkbox nicht sichtbar sein, weil es dafuer keine Notwendigkeit gibt
            ServerError.Visibility = (_sentryException != null || crash) ? Visibility.Collapsed : Visibility.Visible;
            // The checkbox can only be ticked when a last server error exists.
            ServerError.IsEnabled = App.LastServerError != null;
            // Prefilled from the signed-in user; blank when there is no user.
            AuthorName.Text = App.ClientData.User?.Username;
            Email.Text = App.ClientData.User?.Email;

            if (sentryException != null)
            {
                ErrorID.Content = $"ID: {sentryException.Value}";
                ErrorID.Visibility = Visibility.Visible;
            }
            else if (App.LastServerError != null)
            {
                // Visibility of the ID label is left as it is here; ServerError_Checked shows or
                // hides it.
                ErrorID.Content = $"ID: {App.LastServerError.Value.EventId}";
                ServerError.Content = $"{Strings.ServerError}: {App.LastServerError.Value.Response.GetString()} ({App.LastServerError.Value.Time:g})";
            }

            if (crash)
            {
                CrashBox.Visibility = Visibility.Visible;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            WindowHelper.SetHWAcceleration(this);
            Dispatcher.Invoke(InvalidateVisual, System.Windows.Threading.DispatcherPriority.Render);
            base.OnSourceInitialized(e);
        }

        private void ServerError_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing while the box is disabled, which is the case whenever there is no last
            // server error.
            if (!ServerError.IsEnabled) { return; }
            ErrorID.Visibility = (ServerError.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
        }

        private async void SubmitButton_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ErrorDescription.Text)
                || string.IsNullOrWhiteSpace(Email.Text)
                || string.IsNullOrWhiteSpace(AuthorName.Text))
            {
                _ = MessageBox.Show(this, Strings.AllFieldsMustBeFilled, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Needs at least five characters and a value that MailAddress can parse.
            if (Email.Text.Length < 5 || !MailAddress.TryCreate(Email.Text, out _))
            {
                _ = MessageBox.Show(this, Strings.InvalidEmail, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // A ticked box sends the last server error's ID; otherwise the ID passed in, which
                // may be null.
                var errorID = ServerError.IsChecked != true ? _sentryException : App.LastServerError?.EventId;

                // The window stays disabled while sending; the finally block enables it again on
                // every path.
                Dispatcher.Invoke(() => IsEnabled = false);

                SentrySdk.CaptureFeedback(new SentryFeedback(ErrorDescription.Text, Email.Text, AuthorName.Text, null, null, errorID));
                // Waits up to ten seconds for the queued feedback to be sent before the success
                // message.
                await SentrySdk.FlushAsync(TimeSpan.FromSeconds(10));

                Dispatcher.Invoke(() => MessageBox.Show(this, Strings.ErrorReportSuccesfullySent, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
                Dispatcher.Invoke(Close);
            }
            catch
            {
                // Any exception shows a failure message and leaves the window open, so the report
                // can be sent again.
                _ = Dispatcher.Invoke(() => MessageBox.Show(this, Strings.ErrorOccuredWhileSubmittingReport, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
            }
            finally
            {
                Dispatcher.Invoke(() => IsEnabled = true);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
