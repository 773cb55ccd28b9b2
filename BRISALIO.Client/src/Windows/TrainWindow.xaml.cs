/*
 * Displays one train's details: the constructor finds the train by ID under the client's trains
 * read lock and then fills every section once. Those sections are the header, the current station
 * with its times, delay and category, the driver, a termination entry, crew-change rows and the
 * full stop list. Only the speed display and signal aspect refresh afterwards, through a
 * one-second timer whose ticks are queued to the UI thread and which runs only if the train was
 * online when the window opened. The nested records are row models added to the window's lists,
 * each deriving display text from TrainStop, TrainEvent and ApiStation data. Where data is missing
 * they fall back to "[UNKNOWN]", "N/A" or empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRISALIO.Client.Controls;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Models;
using BRISALIO.RestApi;

namespace BRISALIO.Client.Windows
{
    public partial class TrainWindow : Window
    {
        /// <summary>
        /// Format shared by every displayed timestamp: time of day, then day and month, with no
        /// year.
        /// </summary>
        private const string TIME_PATTERN = "HH:mm:ss   dd.MM.";
        private readonly Train _train;
        /// <summary>
        /// Polls velocity once per second; created in the constructor and disposed when the window
        /// closes.
        /// </summary>
        private readonly System.Timers.Timer _velocityTimer;

        /// <summary>
        /// Result of the last velocity lookup; _velocityData is only read by SetVelocity when
        /// _hasLiveData is true.
        /// </summary>
        private bool _hasLiveData;
        private TrainVelocityInfo _velocityData;
        /// <summary>
        /// Bot flag captured at construction so DriverIsBot_Click can undo any toggle made by the
        /// user.
        /// </summary>
        private readonly bool _isBot;

        internal TrainWindow(ulong trainId)
        {
            try
            {
                // The read lock is held only for the lookup and released in the finally block,
                // even when First throws because no train has this ID.
                App.ClientData.TrainsLock.EnterReadLock();

                // we're already checking if the train exists in the train list
                _train = App.ClientData.Trains.First(x => x.ID == trainId);
            }
            finally
            {
                App.ClientData.TrainsLock.ExitReadLock();
            }

            // Controls must exist before any of them are filled; GetVelocityData only sets fields,
            // so SetVelocity below can show a first value without waiting for a timer tick.
            InitializeComponent();
            GetVelocityData();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Background = App.ClientData.GetBackgroundColor();
            _velocityTimer = new System.Timers.Timer(TimeSpan.FromSeconds(1));
            _velocityTimer.Elapsed += VelocityTimer_Elapsed;
            // The timer starts only for a train that is online at this moment; nothing re-enables
            // it later, so an offline train keeps the values shown at opening.
            _velocityTimer.Enabled = _train.IsOnline;
            // Disposing on Closed stops further ticks from updating a closed window.
            Closed += (_, _) => _velocityTimer.Dispose();
            
            TNumber.Text = _train.Number;
            TCategoryLong.Text = _train.Category;
            TrainID.Text = _train.ID.ToString();
            TrainGUID.Text = _train.RunID.ToString();
            Title += " " + _train.Number;

            // When no composition is known the whole composition section is collapsed instead of
            // showing an empty list.
            if (App.VelocityService.TryGetTrainComposition(_train.RunID, out var carriages))
            {
                // Each composition string becomes one TrainCarriage row.
                Composition.ItemsSource = carriages.Select(x => new TrainCarriage(x));
                CompositionCategory.Visibility = Visibility.Visible;
            }
            else
            {
                CompositionCategory.Visibility = Visibility.Collapsed;
            }

            SetVelocity();

            // The current stop is the last one with a confirmed arrival or departure; it is null
            // when the train has not reached any stop yet.
            TrainStop currentStop = _train.TrainStops.LastOrDefault(x => x.ArrivalConfirmed || x.DepartureConfirmed);
            ApiStation currentApiStation = App.ClientData.ServerStations.FirstOrDefault(x => x.ID == currentStop?.StationID);
            // current station only tells me the name of the station, but not the current category
            if(currentStop != null && currentApiStation != null)
            {
                // This block runs only when the current stop's station is also found in
                // ServerStations.
                CName.Text = currentApiStation.Name;

                // Times are shown only for confirmed events, so a planned but unconfirmed
                // departure leaves its field blank.
                if (currentStop.ArrivalConfirmed && currentStop.Arrival != null)
                {
                    CArrival.Text = currentStop.Arrival.Value.ToString(TIME_PATTERN);
                }
                else
                {
                    CArrival.Text = string.Empty;
                }

                if (currentStop.DepartureConfirmed && currentStop.Departure != null)
                {
                    CDeparture.Text = currentStop.Departure.Value.ToString(TIME_PATTERN);
                }
                else
                {
                    CDeparture.Text = string.Empty;
                }

                // A confirmed departure delay wins over the arrival delay, so the later of the two
                // confirmed events is the one shown.
                if (currentStop.DepartureConfirmed && currentStop.DepartureDelay != null)
                {
                    CDelay.Text = currentStop.DepartureDelay.Value.ToString();
                }
                else if (currentStop.ArrivalConfirmed && currentStop.ArrivalDelay != null)
                {
                    CDelay.Text = currentStop.ArrivalDelay.Value.ToString();
                }
                else
                {
                    CDelay.Text = string.Empty;
                }

                // Category falls back from departure to arrival, then to "N/A".
                TCategory.Text = currentStop.CategoryDep ?? currentStop.CategoryArr ?? "N/A";
            }
            else
            {
                // With no current stop, the category comes from the first stop's departure
                // category.
                TCategory.Text = _train.TrainStops.FirstOrDefault()?.CategoryDep ?? "N/A";
            }

            // The checkbox and _isBot get the same value: checked when the train is not user
            // controlled.
            DriverIsBot.IsChecked = _isBot = !_train.IsUserControlled;
            DriverUsername.Text = _train.Driver?.Username ?? string.Empty;
            DriverName.Text = _train.Driver?.FullName ?? string.Empty;

            // Walks the stops backwards from the terminus looking for a cancelled section; the
            // scan ends at the last confirmed stop after checking it, and the first match adds one
            // row. Example: with stops A B C D, A confirmed, D's arrival cancelled and C's
            // departure not cancelled, the row reads "C - D".
            for (int i = _train.TrainStops.Count - 1; i >= 0; i--)
            {
                TrainStop currentTrainStop = _train.TrainStops[i];
                // A stop reached normally but left with a cancelled departure is where the train
                // terminates, so the row names only that station.
                if (!currentTrainStop.IsCancelledArr && currentTrainStop.IsCancelledDep)
                {
                    string stationName = GetStationName(currentTrainStop);
                    // The row's time comes from the latest cancellation event, or is empty when
                    // there is none.
                    TrainEvent lastBan = _train.Events.LastOrDefault(x => x.Type == TrainEventType.Cancellation);
                    TrainBans.Items.Add(new BanItem(stationName, lastBan?.Timestamp.ToString(TIME_PATTERN) ?? string.Empty, Strings.TrainTermination));
                    break;
                }

                // A cancelled arrival following an uncancelled departure marks the first cancelled
                // section; i > 0 keeps the index valid at the first stop.
                if (currentTrainStop.IsCancelledArr && i > 0 && !_train.TrainStops[i - 1].IsCancelledDep)
                {
                    // Means that this stop is also a station (e.g. ilegal termination)
                    string endStation = GetStationName(currentTrainStop);
                    string startStation = GetStationName(_train.TrainStops[i - 1]);
                    TrainEvent lastBan = _train.Events.LastOrDefault(x => x.Type == TrainEventType.Cancellation);
                    TrainBans.Items.Add(new BanItem(startStation + " - " + endStation, lastBan?.Timestamp.ToString(TIME_PATTERN) ?? string.Empty, Strings.TrainTermination));
                    break;
                }

                // break out of the bans check if this stop is before the train starts
                if (currentTrainStop.ArrivalConfirmed || currentTrainStop.DepartureConfirmed)
                {
                    break;
                }
            }

            // Needs the ShowAllEvents checkbox from InitializeComponent; the same method runs
            // again when that checkbox is clicked.
            ComputeCrewChanges();

            for (int i = 0; i < _train.TrainStops.Count; i++)
            {
                // isLast lets StopItem compute the category differently for the terminus.
                var stop = new StopItem(_train.Number, _train.TrainStops[i], i == _train.TrainStops.Count - 1);
                if (i == 0) // we're at the start
                {
                    StationFrom.Text = stop.Name;
                }
                if (i == _train.TrainStops.Count - 1) // we're at the end
                {
                    StationTo.Text = stop.Name;
                }
                StationsList.Items.Add(stop);
            }

            // FindLastIndex yields -1 when no stop is confirmed, which clears the selection, so
            // the null check then skips scrolling.
            StationsList.SelectedIndex = _train.TrainStops.FindLastIndex(x => x.ArrivalConfirmed || x.DepartureConfirmed);
            if(StationsList.SelectedItem != null)
                StationsList.ScrollIntoView(StationsList.SelectedItem);

            // Only a null StationName falls through to the station table here, so an empty name is
            // returned as is; "[UNKNOWN]" is used when the ID is not in ServerStations either.
            static string GetStationName(TrainStop trainStop)
            {
                return trainStop.StationName
                    ?? App.ClientData.ServerStations.FirstOrDefault(x => x.ID == trainStop.StationID)?.Name
                    ?? "[UNKNOWN]";
            }
        }

        private void GetVelocityData()
        {
            // _velocityData is only meaningful when this returns true.
            _hasLiveData = App.VelocityService.TryGetTrainVelocityInfo(_train.RunID, out _velocityData);
        }

        private void VelocityTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the lookup and the control updates are
            // queued to the window's dispatcher; BeginInvoke returns without waiting.
            Dispatcher.BeginInvoke(() =>
            {
                GetVelocityData();
                SetVelocity();
            });
        }

        private void SetVelocity()
        {
            // Speed and signal appear only when the velocity service reports it is working and the
            // last lookup found data for this train; otherwise both are cleared so stale values do
            // not remain.
            if (App.VelocityService.IsWorking && _hasLiveData)
            {
                CVelocity.Text = _velocityData.Velocity.ToString();

                Signal.SetAspect(_velocityData);
            }
            else
            {
                CVelocity.Text = string.Empty;
                Signal.Hide();
            }
        }

        private void ComputeCrewChanges()
        {
            // Cleared first because this method runs again on every ShowAllEvents click.
            TrainReadyStations.Items.Clear();
            bool isFirst = true;
            IEnumerable<TrainEvent> crewChanges = _train.Events
                .Where(x => x.Type == TrainEventType.CrewChange);
            // crewChanges is a lazy query, evaluated again by each Any, FirstOrDefault, Last and
            // foreach below.
            if (!crewChanges.Any())
            {
                // If there are no crew changes, we are in sandbox
                TrainReadyStations.Items.Add(new TrainReadyItem(_train, true));
                return;
            }

            // Checked shows every crew change in order, marking only the first as a composition
            // change; unchecked shows just the first and, when it differs, the last, so five
            // events give two rows.
            if (ShowAllEvents.IsChecked == true)
            {
                foreach (var evt in crewChanges)
                {
                    TrainReadyStations.Items.Add(new TrainReadyItem(_train, isFirst, evt));
                    isFirst = false;
                }
            }
            else
            {
                var first = crewChanges.FirstOrDefault();
                if (first is not null)
                {
                    TrainReadyStations.Items.Add(new TrainReadyItem(_train, true, first));
                    var last = crewChanges.Last();
                    // A single crew change yields one row, because first and last are then the
                    // same event.
                    if (first != last)
                    {
                        TrainReadyStations.Items.Add(new TrainReadyItem(_train, false, last));
                    }
                }
            }
        }

        private void Composition_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The scroll target is the first ScrollViewer found depth-first in the sender's visual
            // tree, the sender itself included.
            var scrollViewer = FindScrollViewer(sender as DependencyObject);
            if (scrollViewer != null)
            {
                // Each wheel notch moves the offset by 4 whatever the size of Delta; a positive
                // Delta (wheel turned away from the user) scrolls left. Setting Handled stops the
                // event from being processed further.
                scrollViewer.ScrollToHorizontalOffset(
                    scrollViewer.HorizontalOffset - (Math.Sign(e.Delta) * 4));
                e.Handled = true;
            }
        }

        private static ScrollViewer FindScrollViewer(DependencyObject d)
        {
            // Returns null when no ScrollViewer exists at or below d.
            if (d is ScrollViewer sv) return sv;

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var result = FindScrollViewer(System.Windows.Media.VisualTreeHelper.GetChild(d, i));
                if (result != null)
                    return result;
            }
            return null;
        }

        private void ShowAllEvents_Click(object sender, RoutedEventArgs e)
        {
            ComputeCrewChanges();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs at the point where the window's native handle has been created, before the base
            // handler raises SourceInitialized.
            WindowHelper.SetHWAcceleration(this);

            base.OnSourceInitialized(e);
        }

        /// <summary>
        /// Puts back the value from the constructor, so the checkbox only displays the driver state
        /// and cannot be changed.
        /// </summary>
        private void DriverIsBot_Click(object sender, RoutedEventArgs e)
        {
            // revert to the first value
            DriverIsBot.IsChecked = _isBot;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        /// <summary>
        /// One row of StationsList per timetable stop, with every value preformatted as text or a
        /// brush.
        /// </summary>
        public record StopItem
        {
            public Brush Status { get; set; }
            public string Name { get; set; }
            public string U { get; set; }
            public string TrainNumber { get; set; }
            public string Arrival { get; set; }
            public string Departure { get; set; }
            public string Delay { get; set; }
            public string Track { get; set; }
            public string Line { get; set; }
            public string Category { get; set; }
            public string Category2 { get; set; }

            internal StopItem(string number, TrainStop stop, bool isLast)
            {
                // The status colour has four states: arrival and departure both confirmed, only
                // arrival, only departure, or neither.
                if (stop.ArrivalConfirmed && stop.DepartureConfirmed)
                {
                    Status = ThemeColors.MintyGreen;
                }
                else if (stop.ArrivalConfirmed)
                {
                    Status = ThemeColors.VibrantYellow;
                }
                else if (stop.DepartureConfirmed)
                {
                    Status = ThemeColors.SpiroDiscoBall;
                }
                else
                {
                    Status = ThemeColors.HintOfElusiveBlue;
                }

                // Unlike GetStationName, an empty name here also falls back to the station table.
                if (string.IsNullOrEmpty(stop.StationName))
                {
                    Name = App.ClientData.ServerStations.FirstOrDefault(x => x.ID == stop.StationID)?.Name
                        ?? "[UNKNOWN]";
                }
                else
                {
                    Name = stop.StationName;
                }

                // Only commercial stops and other stops get a code; any other stop type shows
                // nothing.
                U = stop.StopType switch
                {
                    TimetableStopType.CommercialStop => "ph",
                    TimetableStopType.OtherStop => "pt",
                    _ => string.Empty
                };

                TrainNumber = number;
                Arrival = stop.Arrival != null ? stop.Arrival.Value.ToString(TIME_PATTERN) : string.Empty;
                Departure = stop.Departure != null ? stop.Departure.Value.ToString(TIME_PATTERN) : string.Empty;
                // Unlike the header, the row shows a delay whether or not it is confirmed,
                // preferring the departure delay.
                Delay = stop.DepartureDelay != null ? stop.DepartureDelay.Value.ToString()
                    : stop.ArrivalDelay != null ? stop.ArrivalDelay.Value.ToString()
                    : string.Empty;
                Track = stop.Track != null ? stop.Track : string.Empty;
                // A null or non-positive line number shows as empty, because null > 0 is false for
                // a nullable int.
                Line = stop.Line > 0 ? stop.Line.Value.ToString() : string.Empty;
                Category = stop.CategoryDep ?? stop.CategoryArr ?? "N/A";
                // The category computed for this stop is reduced to three codes: Ex and Os share
                // one, Sv has its own, and everything else, null included, gets the third.
                TrainCategory? computedCategory = stop.GetCategory(isLast);
                if (computedCategory == TrainCategory.Ex || computedCategory == TrainCategory.Os)
                    Category2 = "ODv";
                else if (computedCategory == TrainCategory.Sv)
                    Category2 = "ODn";
                else
                    Category2 = "ND";
            }
        }

        /// <summary>
        /// One row of TrainReadyStations, describing the train at journey start or at one crew
        /// change, together with the driver from that change.
        /// </summary>
        public record TrainReadyItem
        {
            private readonly Train _train;

            public Visibility TypeDriver { get; set; }
            public Visibility TypeRobot { get; set; } = Visibility.Collapsed;
            public Visibility TypeTrain { get; set; }
            public string Station { get; set; }
            public string Ready { get; set; }
            public string Length { get; set; }
            public string Weight { get; set; }
            public string MaxSpeed { get; set; }
            public string Locomotive { get; set; }
            public string Driver { get; set; }

            internal TrainReadyItem(Train train, bool compositionChanged, TrainEvent crewChange = null)
            {
                _train = train;
                // Length, weight, maximum speed and locomotive are the train's current values, so
                // every row shows the same figures.
                Length = train.Length.ToString();
                Weight = train.Weight.ToString();
                MaxSpeed = train.MaxSpeed.ToString();
                Locomotive = train.LocoType;
                // compositionChanged decides whether the train data is visible; the
                // start-of-journey branch below always makes it visible.
                TypeTrain = compositionChanged ? Visibility.Visible : Visibility.Collapsed;

                string driverName = null;
                // No event means journey start: the ready point is the first stop at a controlled
                // station, timed by its departure or, failing that, its arrival.
                if (crewChange == null)
                {
                    // Start of journey
                    TrainStop firstControlledStop = train.TrainStops.FirstOrDefault(x =>
                        App.ClientData.ServerStations
                            .Where(y => y.IsControlled)
                            .Select(z => z.ID)
                            .Contains(x.StationID));

                    // If no controlled stop exists, or it has neither time, the row shows an empty
                    // time and "[UNKNOWN]" as the station.
                    if ((firstControlledStop?.Departure ?? firstControlledStop?.Arrival) is { } readyTime)
                    {
                        Ready = readyTime.ToString(TIME_PATTERN);
                        Station = GetStationName(firstControlledStop);
                    }
                    else
                    {
                        Ready = string.Empty;
                        Station = "[UNKNOWN]";
                    }

                    TypeTrain = Visibility.Visible;
                }
                else
                {
                    Ready = crewChange.Time.ToString(TIME_PATTERN);
                    Station = ComputeStation(crewChange);

                    // A crew change without a player leaves driverName null, so the row is shown
                    // as a bot.
                    if(crewChange.Player != null)
                    {
                        driverName = GetDriverName(crewChange.Player);
                    }
                }

                // Journey-start rows never set driverName, so they always show the bot marker.
                if (driverName != null)
                {
                    TypeDriver = Visibility.Visible;
                    TypeRobot = Visibility.Collapsed;
                    Driver = driverName;
                }
                else
                {
                    TypeDriver = Visibility.Collapsed;
                    TypeRobot = Visibility.Visible;
                    Driver = "[BOT]";
                }
            }

            /// <summary>
            /// Places a crew change on the route as one station or a "from - to" section. Events
            /// not before the last confirmed stop's arrival are located from the neighbouring
            /// events; earlier ones are located by comparing the event time with timetable times.
            /// </summary>
            private string ComputeStation(TrainEvent evt)
            {
                var time = evt.Time;

                // A null time makes these comparisons false; First and Last throw on an empty stop
                // list.
                bool isBeforeStart = _train.TrainStops.First().Departure >= time;
                bool isAfterEnd = _train.TrainStops.Last().Arrival <= time;

                TrainStop lastStarted = _train.TrainStops.LastOrDefault(x => x.ArrivalConfirmed || x.DepartureConfirmed);
                // Also true when no stop is confirmed or its arrival is null, because a lifted
                // comparison with null is false.
                if (!(lastStarted?.Arrival > time))
                {
                    // The event is not before the last confirmed stop, locate it by the neighbouring events
                    int index = _train.Events.IndexOf(evt);
                    if (index == -1) return "[UNKNOWN]";

                    // Station IDs are taken from the event positions just before and just after
                    // this one; FindIndex then maps each ID to its first matching stop, or -1 when
                    // there is none.
                    var prevStationID = _train.Events.GetNextStationID(index - 1, false);
                    var nextStationID = _train.Events.GetNextStationID(index + 1, true);

                    int prevStationIndex = _train.TrainStops.FindIndex(x => x.StationID == prevStationID);
                    int nextStationIndex = _train.TrainStops.FindIndex(x => x.StationID == nextStationID);
                    if (prevStationIndex == -1 && nextStationIndex == -1)
                        return "[UNKNOWN]";

                    // Reached only when at least one index was found, so equal indexes are never
                    // both -1.
                    if (prevStationIndex == nextStationIndex)
                    {
                        // Both neighbouring events point to the same stop
                        return GetStationName(_train.TrainStops[prevStationIndex]);
                    }

                    // A missing side is taken from the stop next to the known one: with prev
                    // unknown and next at index 3, prevStop is stop 2; with next unknown and prev
                    // at the last index, nextStop is null.
                    var prevStop = prevStationIndex == -1
                        ? (nextStationIndex > 0 ? _train.TrainStops[nextStationIndex - 1] : null) // If the previous stop is unknown, take the one before the next stop
                        : _train.TrainStops[prevStationIndex];

                    var nextStop = nextStationIndex == -1
                        ? (prevStationIndex < (_train.TrainStops.Count - 1) ? _train.TrainStops[prevStationIndex + 1] : null)
                        : _train.TrainStops[nextStationIndex];

                    if(prevStop == null && nextStop == null)
                        return "[UNKNOWN]";

                    if (prevStop == null)
                        return GetStationName(nextStop);

                    if (nextStop == null)
                        return GetStationName(prevStop);

                    return GetStationName(prevStop) + " - " + GetStationName(nextStop);
                }

                // Time-based placement: a stop whose arrival-to-departure window contains the
                // time, or a time outside the journey, gives a single station.
                if (_train.TrainStops.Any(x => x.Arrival <= time && x.Departure >= time) || isBeforeStart || isAfterEnd)
                {
                    TrainStop after;
                    if (isBeforeStart)
                    {
                        after = _train.TrainStops.First();
                    }
                    else if (isAfterEnd)
                    {
                        after = _train.TrainStops.Last();
                    }
                    else
                    {
                        after = _train.TrainStops.First(x => x.Arrival <= time && x.Departure >= time);
                    }

                    return GetStationName(after);
                }
                else
                {
                    // Otherwise the event lies between stops, from the last stop departed before
                    // the time to the first stop arriving after it; Last and First throw if either
                    // finds no match.
                    TrainStop before = _train.TrainStops.Last(x => x.Departure < time);
                    TrainStop after = _train.TrainStops.First(x => x.Arrival > time);

                    return GetStationName(before) + " - " + GetStationName(after);
                }
            }

            private static string GetStationName(TrainStop trainStop)
            {
                return trainStop.StationName
                    ?? App.ClientData.ServerStations.FirstOrDefault(x => x.ID == trainStop.StationID)?.Name
                    ?? "[UNKNOWN]";
            }

            /// <summary>
            /// Returns the trimmed username, plus the trimmed full name in parentheses when
            /// present: " user " with full name "Name" gives "user (Name)".
            /// </summary>
            private static string GetDriverName(Player player)
            {
                StringBuilder builder = new StringBuilder(player.Username?.Trim() ?? "[UNKNOWN]");
                if(!string.IsNullOrWhiteSpace(player.FullName))
                {
                    builder.Append($" ({player.FullName.Trim()})");
                }
                return builder.ToString();
            }
        }

        public record BanItem
        {
            public string Empty { get; } = string.Empty;
            public string Station { get; set; }
            public string Time { get; set; }
            public string Reason { get; set; }

            public BanItem(string station, string time, string reason)
            {
                Station = station;
                Time = time;
                Reason = reason;
            }
        }

        /// <summary>
        /// Display model for one composition string: a carriage identifier and a formatted type
        /// code.
        /// </summary>
        public record TrainCarriage
        {
            public string Name { get; init; }
            public string Type { get; init; }

            public TrainCarriage(string input)
            {
                // A carriage is described either as (ID)/(Type), or (ID)_(Vehicle Number)@(train).
                // A carriage can also be described with the full representation, which contains a colon (:)
                // followed by all placement properties. We skip here to get just the type of the carriage.
                string[] split = input.Split(new char[] { '/', '_', '@', ':' }, 3,
                    StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                switch (split.Length)
                {
                    case 0:
                        Name = "???";
                        Type = string.Empty;
                        break;
                    case 1:
                        Name = split[0];
                        Type = string.Empty;
                        break;
                    default:
                        Name = split[0];
                        Type = FormatCode(split[1]);
                        break;
                }
            }

            // Make sure codes are formatted correctly, report only if passengers we incorrectly format properly given documentation
            public string FormatCode(string code)
            {
                // Null or empty codes are returned unchanged.
                if (string.IsNullOrEmpty(code))
                    return code;

                // If the string is already correctly cased, simply return it
                bool hasUppercase = false;
                for (int i = 0; i < code.Length; i++)
                {
                    if (char.IsUpper(code[i]))
                    {
                        hasUppercase = true;
                        break;
                    }
                }
                if (hasUppercase)
                    return code;

                // Builds a string of the same length in place, writing every position in each
                // branch; the static lambda receives the code as its state.
                return string.Create(code.Length, code,
                    static (span, input) =>
                    {
                        // Must be passenger if the code is at least 3 characters and the 3rd character is a digit
                        if (input.Length > 2 && char.IsDigit(input[2]))
                        {
                            // Example: "ep09" has a digit in third place and starts with e
                            // followed by p, so it becomes "EP09".
                            char char0 = input[0];
                            char char1 = input[1];

                            // If it's a non-Modos electric loco, ensure it's capitalized
                            if (char0 == 'e' && (char1 == 'p' || char1 == 'u' || char1 == 't' || char1 == 'm'))
                            {
                                for (int i = 0; i < input.Length; i++)
                                    span[i] = char.ToUpperInvariant(input[i]);
                                return;
                            }
                        }

                        // Handle freight cars: uppercase the first char, lowercase the rest
                        char firstChar = input[0];
                        // Checked before the passenger rule, so codes starting with f, l, r or s,
                        // which are also passenger markers, take this path. Example: "eaos"
                        // becomes "Eaos", and "ea09" also lands here because a is not one of p, u,
                        // t, m.
                        if (_freightStarters.Contains(firstChar))
                        {
                            span[0] = char.ToUpperInvariant(firstChar);
                            for (int i = 1; i < input.Length; i++)
                                span[i] = input[i];
                            return;
                        }

                        // Handle passenger carriages, first find where type markers end
                        int suffixStart = -1;
                        // suffixStart is the first position not in the marker set. Example:
                        // "bdhmnu" gives 2 and becomes "BDhmnu"; "ab" is all markers and becomes
                        // "AB"; a code starting with a non-marker gives 0 and is returned
                        // unchanged.
                        for (int i = 0; i < input.Length; i++)
                        {
                            if (!_passengerTypeMarkers.Contains(input[i]))
                            {
                                suffixStart = i;
                                break;
                            }
                        }

                        // If every character is a type marker, uppercase everything
                        if (suffixStart == -1)
                        {
                            for (int i = 0; i < input.Length; i++)
                                span[i] = char.ToUpperInvariant(input[i]);
                            return;
                        }

                        // uppercase the base part
                        for (int i = 0; i < suffixStart; i++)
                            span[i] = char.ToUpperInvariant(input[i]);

                        // make sure suffix stays lowercase
                        for (int i = suffixStart; i < input.Length; i++)
                            span[i] = input[i];
                    });
            }

            /// <summary>
            /// Letters counted as the leading type part of a passenger code.
            /// </summary>
            private static readonly HashSet<char> _passengerTypeMarkers = new HashSet<char> { 'a', 'b', 'w', 'l', 'r', 'd', 's', 'f' };
            /// <summary>
            /// First letters that send a code down the freight path; this set shares f, l, r and s
            /// with the marker set.
            /// </summary>
            private static readonly HashSet<char> _freightStarters = new HashSet<char> { 'e', 'f', 'g', 'h', 'i', 'k', 'l', 'o', 'r', 's', 't', 'u', 'z' };
        }
    }
}
