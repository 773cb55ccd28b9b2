/*
 * Shows, for one controlled station and one picked day, the dispatcher profiles the server
 * returns, and lets the user narrow that list by name. The constructor fills the station and date
 * pickers and binds the time columns; the display button, or the Loaded event when the window is
 * opened for a given station, fetches the list into _dispatchers. That field stays the unfiltered
 * source that every name filter reads from. A toggle switches both time columns between two sets
 * of properties, and each name link opens a profile page.
 */
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BRISALIO.RestApi;
using Extensions = BRISALIO.Client.Extensions;

namespace BRISALIO.Client.Windows
{
    public partial class DispatchersHistory : Window
    {
        /// <summary>
        /// Day first with a 24-hour clock, shared by the start and end column bindings.
        /// </summary>
        private const string DATE_FORMAT = "dd.MM.yyyy HH:mm";

        /// <summary>
        /// Set at the end of the constructor, so IsGameTime_Toggled returns early for any call made
        /// before that point.
        /// </summary>
        private readonly bool _loaded;
        /// <summary>
        /// Set only by the station constructor; it makes the Loaded handler fetch at once.
        /// </summary>
        private readonly bool _autoLoad;

        private List<DispatcherProfile> _dispatchers = [];
        /// <summary>
        /// MinValue lets the very first link click pass the 200 ms check.
        /// </summary>
        private DateTime _lastClick = DateTime.MinValue;

        public DispatchersHistory()
        {
            InitializeComponent();
            // Days after today can't be picked, and today is preselected.
            Date.DisplayDateEnd = DateTime.Today;
            Date.SelectedDate = DateTime.Today;
            // Only controlled stations are offered, sorted by name, and the first one is
            // preselected.
            Station.ItemsSource = App.ClientData.ServerStations.Where(x => x.IsControlled).OrderBy(x => x.Name).ToList();
            Station.SelectedIndex = 0;
            _loaded = true;
            // Runs after _loaded is set, so the guard lets it bind both columns.
            IsGameTime_Toggled(null, null); // Beide Spalten initial updaten
            Loaded += DispatchersHistory_Loaded;
        }

        public DispatchersHistory(int stationId) : this()
        {
            // When no station has this ID, FirstOrDefault gives null and IndexOf gives -1, so
            // nothing is selected and the automatic fetch returns early.
            Station.SelectedIndex = Station.Items.IndexOf(Station.Items.Cast<ApiStation>().FirstOrDefault(x => x.ID == stationId));
            _autoLoad = true;
        }

        private void DispatchersHistory_Loaded(object sender, RoutedEventArgs e)
        {
            if (_autoLoad)
            {
                // Reuses the button handler, which reads neither sender nor args.
                DisplayDispatchers_Click(this, e);
            }
        }

        private async void DisplayDispatchers_Click(object sender, RoutedEventArgs e)
        {
            // No request is sent unless both a station and a date are chosen.
            if (Station.SelectedItem is not ApiStation station || Date.SelectedDate == null) { return; }
            var response = await App.Service.GetDispatchers(station.ID, Date.SelectedDate.Value);
            // On any other response the list already shown is left as it was.
            if (response.Response == ApiResponse.Ok && response.Result != null)
            {
                DispatchersView.Dispatcher.Invoke(() =>
                {
                    // A new list also clears the name filter and rebuilds the suggestions: each
                    // username once, sorted.
                    _dispatchers = response.Result;
                    DispatchersView.ItemsSource = _dispatchers;
                    DispatcherName.Text = string.Empty;
                    DispatcherName.IsSuggestionListOpen = false;
                    DispatcherName.ItemsSource = _dispatchers.Select(x => x.Username).Distinct().OrderBy(x => x).ToList();
                });
            }
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not HyperlinkButton button || button.Content is not string content) { return; }

            // Verhindere Doppelklicks von HyperlinkButtons in einer ListView
            if ((DateTime.Now - _lastClick) < TimeSpan.FromMilliseconds(200)) { return; }
            // A second click 150 ms after the first is dropped; one 250 ms later opens the page
            // again.
            _lastClick = DateTime.Now;

            // The button's text is appended to a fixed profile address.
            Extensions.OpenURL("https://steamcommunity.com/profiles/" + content);
        }

        private void IsGameTime_Toggled(object sender, RoutedEventArgs e)
        {
            if (!_loaded) { return; }
            // On binds StartTime and EndTime, off binds StartTimeLocal and EndTimeLocal; a new
            // binding is built on each call because its property name changes.
            StartTimeCol.DisplayMemberBinding = new System.Windows.Data.Binding("StartTime" + (IsGameTime.IsOn ? string.Empty : "Local")) { StringFormat = DATE_FORMAT };
            EndTimeCol.DisplayMemberBinding = new System.Windows.Data.Binding("EndTime" + (IsGameTime.IsOn ? string.Empty : "Local")) { StringFormat = DATE_FORMAT };
        }

        private void DispatcherName_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            // Empty or whitespace text shows the full list again.
            if (string.IsNullOrWhiteSpace(sender.Text))
            {
                DispatchersView.ItemsSource = _dispatchers;
                return;
            }

            // Case-insensitive substring match, so "ab" keeps a user named "xAbc".
            var results = _dispatchers.Where(x => x.Username.Contains(sender.Text, StringComparison.OrdinalIgnoreCase)).ToList();
            DispatchersView.ItemsSource = results;
        }

        private void DispatcherName_SuggestionChosen(AutoSuggestBox sender, AutoSuggestBoxSuggestionChosenEventArgs args)
        {
            if (args.SelectedItem is string dispatcher)
            {
                // Exact, case-sensitive match on the chosen name, leaving only that dispatcher's
                // rows.
                DispatchersView.ItemsSource = _dispatchers.Where(x => x.Username == dispatcher).ToList();
            }
        }
    }
}
