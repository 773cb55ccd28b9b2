/*
 * Lets the user view and edit the client's stored settings and account details. The constructor
 * copies each value from Settings.Default into its control, and SaveButton_Click writes them all
 * back, saves, applies the theme and font sizes, refreshes the panels, and only then handles an
 * optional password change before closing. The _isInitialized flag stops the language handler from
 * reacting while the constructor fills the controls. ClearCache_Click resets the stored route view
 * and empties the route cache directory.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRISALIO.Client.Graphics;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Windows;

/// <summary>
/// SettingsWindow.xaml 的交互逻辑
/// </summary>
public partial class SettingsWindow : Window
{
    /// <summary>
    /// Set only as the constructor's last step, so selection events raised while controls are being
    /// filled are ignored.
    /// </summary>
    private readonly bool _isInitialized;

    public SettingsWindow()
    {
        InitializeComponent();
        Background = App.ClientData.GetBackgroundColor();
        ShowSideRunningTrains.IsChecked = Settings.Default.ShowSideRunningTrains;
        TrainFontSize.Value = Settings.Default.TrainFontSize;
        DelayFontSize.Value = Settings.Default.DelayFontSize;
        // The stored period goes through Clamp with bounds 30 and 300 before it is shown, so the
        // slider gets a value in that range even if the stored one lies outside it.
        RefreshInterval.Value = Settings.Default.UpdatePanelPeriod.Clamp(30, 300);
        SinglePanelMode.IsChecked = Settings.Default.SinglePanelMode;
        ShowInvalidTrains.IsChecked = Settings.Default.ShowInvalidTrains;
        ShowSignal.IsChecked = Settings.Default.ShowSignal;
        HWAcceleration.IsChecked = Settings.Default.UseHWAcceleration;
        // CloseBehavior 0, 1 and 2 each check one of the three radio buttons; any other value
        // leaves all three unchecked.
        NotifyCloseAlways.IsChecked = Settings.Default.CloseBehavior == 0;
        NotifyCloseMultiple.IsChecked = Settings.Default.CloseBehavior == 1;
        NotifyCloseNever.IsChecked = Settings.Default.CloseBehavior == 2;
        LightTheme.IsChecked = Settings.Default.DefaultAppTheme == (byte)Theme.Light;
        GrayTheme.IsChecked = Settings.Default.DefaultAppTheme == (byte)Theme.Gray;
        DarkTheme.IsChecked = Settings.Default.DefaultAppTheme == (byte)Theme.Dark;
        DrawWholePanel.IsChecked = Settings.Default.DrawWholePanel;
        HighlightStationLine.IsChecked = Settings.Default.HighlightStationLine;
        SrtdUrl.Text = Settings.Default.SRTD_URL;

        if (string.IsNullOrWhiteSpace(Settings.Default.CultureName))
        {
            LanguageSelect.SelectedIndex = 0;
        }
        else
        {
            // When no item has the stored culture, FirstOrDefault yields null and IndexOf returns
            // -1, leaving nothing selected; saving then stores an empty culture.
            LanguageSelect.SelectedIndex = LanguageSelect.Items.IndexOf(LanguageSelect.Items.OfType<LanguageComboBoxItem>().FirstOrDefault(x => x.Culture == Settings.Default.CultureName));
        }

        // Password changes are offered only to a signed-in user with an ID; anonymous users see
        // the placeholder name.
        NewPasswordBox.IsEnabled = App.ClientData.User?.ID != null;
        UserID.Content = App.ClientData.User?.ID.ToString();
        Username.Content = App.ClientData.User?.Username ?? Strings.AnonUserPlaceholder;
        Email.Content = App.ClientData.User?.Email;
        UserPermission.Content = (App.ClientData.User?.Role).GetUserRoleString();
        DeviceID.Content = App.HWID.ToString();

        _isInitialized = true;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        // Runs here because the window's native source exists only once OnSourceInitialized is
        // reached.
        WindowHelper.SetHWAcceleration(this);

        base.OnSourceInitialized(e);
    }

    private async void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // If neither Light nor Gray is checked, Dark is used; the same fallback gives
        // CloseBehavior 2 below.
        byte theme = LightTheme.IsChecked == true ? (byte)Theme.Light : GrayTheme.IsChecked == true ? (byte)Theme.Gray : (byte)Theme.Dark;
        bool themeChanged = Settings.Default.DefaultAppTheme != theme;
        if (SrtdUrl.Text.Contains('#'))
        {
            SrtdUrl.Text = SrtdUrl.Text[..SrtdUrl.Text.IndexOf('#')].Trim();
        }
        Settings.Default.UpdatePanelPeriod = (int)RefreshInterval.Value;
        Settings.Default.ShowSideRunningTrains = ShowSideRunningTrains.IsChecked == true;
        Settings.Default.TrainFontSize = (int)TrainFontSize.Value;
        Settings.Default.DelayFontSize = (int)DelayFontSize.Value;
        Settings.Default.SinglePanelMode = SinglePanelMode.IsChecked == true;
        Settings.Default.ShowInvalidTrains = ShowInvalidTrains.IsChecked == true;
        Settings.Default.ShowSignal = ShowSignal.IsChecked == true;
        Settings.Default.UseHWAcceleration = HWAcceleration.IsChecked == true;
        Settings.Default.CloseBehavior = (byte)(NotifyCloseAlways.IsChecked == true ? 0 : NotifyCloseMultiple.IsChecked == true ? 1 : 2);
        Settings.Default.DefaultAppTheme = theme;
        Settings.Default.DrawWholePanel = DrawWholePanel.IsChecked == true;
        Settings.Default.HighlightStationLine = HighlightStationLine.IsChecked == true;
        // Index 0 (or no selection, -1) means the default language and is stored as an empty
        // culture name.
        Settings.Default.CultureName = LanguageSelect.SelectedIndex <= 0 ? string.Empty : ((LanguageComboBoxItem)LanguageSelect.SelectedItem).Culture;
        Settings.Default.SRTD_URL = SrtdUrl.Text.Trim();
        // Settings are saved and applied before the password is checked, so a rejected password
        // keeps the window open while everything else is already stored.
        Settings.Default.Save();

        if (themeChanged)
        {
            App.ClientData.Theme = (Theme)Settings.Default.DefaultAppTheme;
        }

        DrawUtils.SetTrainFontSize((int)TrainFontSize.Value);
        DrawUtils.SetDelayFontSize((int)DelayFontSize.Value);
        await App.Panels.RefreshPanels();

        if (NewPasswordBox.IsEnabled && NewPassword.Password.Length > 0)
        {
            if (NewPassword.Password != NewPasswordCheck.Password)
            {
                await Dispatcher.BeginInvoke(() =>MessageBox.Show(Strings.PasswordsAreNotSame, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error));
                return;
            }
            else if (NewPassword.Password.Length < 6)
            {
                await Dispatcher.BeginInvoke(() =>MessageBox.Show(Strings.PasswordNeedsToBeSixCharLong, Strings.ApplicationName, MessageBoxButton.OK,MessageBoxImage.Error));
                return;
            }
            else if (NewPassword.Password.Trim().ToLower() == App.ClientData.User?.Username)
            {
                await Dispatcher.BeginInvoke(() =>MessageBox.Show(Strings.PasswordCantBeUsername, Strings.ApplicationName, MessageBoxButton.OK,MessageBoxImage.Error));
                return;
            }
            else if (App.ClientData.User?.ID != null)
            {
                // A null reply or a false Result both count as failure, and the window then stays
                // open.
                if ((await App.Service.ChangePassword(NewPassword.Password))?.Result ?? false)
                {
                    await Dispatcher.BeginInvoke(() =>MessageBox.Show(Strings.PasswordChangeSuccess, Strings.ApplicationName, MessageBoxButton.OK,MessageBoxImage.Information));
                }
                else
                {
                    await Dispatcher.BeginInvoke(() =>MessageBox.Show(Strings.PasswordChangeFailed, Strings.ApplicationName, MessageBoxButton.OK,MessageBoxImage.Error));
                    return;
                }
            }
        }

        // Reached only when no new password was entered or the change succeeded.
        await Dispatcher.BeginInvoke(Close);
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e) => Close();

    private void LanguageSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_isInitialized)
        {
            return;
        }

        if (LanguageSelect.SelectedItem is LanguageComboBoxItem item && !string.IsNullOrWhiteSpace(item.Culture))
        {
            // Only a non-empty culture is applied; choosing the default entry changes nothing
            // here, but the warning below is still shown.
            App.SetApplicationCulture(System.Globalization.CultureInfo.GetCultureInfo(item.Culture));
        }

        _ = MessageBox.Show(this, Strings.LanguageChangeWarning, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Warning);
    }

    private async void ClearCache_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Resets the stored route view before deleting files, so the saved view no longer
            // refers to cached data.
            Settings.Default.RouteViewSettings = RouteWindow.NoView;
            Settings.Default.Save();

            // The directory is deleted and recreated only if it already exists; a missing cache
            // directory is not created.
            if (Directory.Exists(RouteWindow.CACHE))
            {
                Directory.Delete(RouteWindow.CACHE, true);
                _ = Directory.CreateDirectory(RouteWindow.CACHE);
            }

            await Dispatcher.BeginInvoke(() => MessageBox.Show(Strings.ClearCacheSuccess, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
        }
        catch (Exception ex)
        {
            // Any failure is reported at Info level and the user gets a failure message instead of
            // an exception.
            _ = Sentry.SentrySdk.CaptureException(ex, s => s.Level = Sentry.SentryLevel.Info);
            await Dispatcher.BeginInvoke(() => MessageBox.Show(Strings.ClearCacheFailed, Strings.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Information));
        }
    }
}
