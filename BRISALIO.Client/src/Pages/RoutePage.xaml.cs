/*
 * Hosts a route panel as three linked views: a station column, a time axis and a scrollable main
 * canvas, all built from the shared PanelData object. The scale properties write into PanelData
 * and rebuild their own strip, while the zoom buttons also tell the scroll control to rescale and
 * move. On Loaded the two strips are built and the view is scrolled to the current-time mark
 * before the panels are updated. Refresh redraws the time axis and recolours the dispatcher dots.
 * Dispatcher data is read only under App.ClientData.DispatchersLock.
 */
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BRISALIO.Client.Controls;
using BRISALIO.Client.Graphics;
using BRISALIO.Client.Localization;
using BRISALIO.Client.Models;
using BRISALIO.Client.Service;
using BRISALIO.Client.Windows;
using ModernWpf;
using Brushes = System.Windows.Media.Brushes;
using StatusBar = System.Windows.Controls.Primitives.StatusBar;
using StatusBarItem = System.Windows.Controls.Primitives.StatusBarItem;
using Application = System.Windows.Application;
using Action = System.Action;

namespace BRISALIO.Client.Pages
{
    public partial class RoutePage : UserControl
    {
        /// <summary>
        /// Maps a station ID to every dot drawn for it; a list is kept because the same ID can
        /// appear at more than one visible point. InitStationsCanvas fills it and
        /// UpdateOnlineStatuses reads it.
        /// </summary>
        private readonly Dictionary<int, List<Ellipse>> _stations;

        /// <summary>
        /// Set at the start of RoutePage_Loaded and exposed through Initialized; it is never reset
        /// here.
        /// </summary>
        private bool _isInitialized;

        internal PanelData Data { get; }

        public bool Initialized => _isInitialized;

        /// <summary>
        /// Vertical gap factor between stations. The setter rebuilds the station column only when
        /// the value actually changes, so assigning the current value costs nothing.
        /// </summary>
        private int StationScale
        {
            get => Data.StationScale;
            set
            {
                if (Data.StationScale != value)
                {
                    Data.StationScale = value;
                    InitStationsCanvas();
                }
            }
        }

        /// <summary>
        /// Horizontal pixels per minute on the time axis, since InitTimeCanvas places minute i at x
        /// = i * TimeScale. A changed value rebuilds the axis.
        /// </summary>
        private int TimeScale
        {
            get => Data.TimeScale;
            set
            {
                if (Data.TimeScale != value)
                {
                    Data.TimeScale = value;
                    InitTimeCanvas();
                }
            }
        }

        /// <summary>
        /// The drawing surface lives inside CustomScroll, so this is usable only after
        /// InitializeComponent has created it.
        /// </summary>
        private BRISALIOCanvas BrisalioCanvas => CustomScroll.BrisalioCanvas;

        /// <summary>
        /// Data is stored before InitializeComponent, and the scroll handler and side-train glyph
        /// are set up after it, because both need the controls it creates.
        /// </summary>
        public RoutePage(PanelData data)
        {
            Data = data;
            InitializeComponent();
            _stations = new Dictionary<int, List<Ellipse>>();
            CustomScroll.Data = data;
            CustomScroll.ScrollChanged += CustomScroll_ScrollChanged;
            SetSideRunningTrains();
            serverLabel.Content = string.Format(Strings.ServerDescriptor, App.ClientData.Server.ToUpper() + " [" + Settings.Default.ServerURL.TrimEnd('/').Replace("https://", null, StringComparison.InvariantCultureIgnoreCase).Replace("http://", null, StringComparison.InvariantCultureIgnoreCase) + "]");
            // Falls back to 0.0.0 when the assembly carries no version; ToString(3) keeps
            // major.minor.build.
            Version version = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0);
            versionString.Content = string.Format(Strings.VersionDescriptor, version.ToString(3));
            App.Service.OnlineChanged += SetOnlineLabel;
            App.VelocityService.OnlineChanged += SetVelocityLabel;
            // Without the WebView2 runtime the map button is disabled and its tooltip explains
            // why.
            if (!Extensions.IsWebView2Installed())
            {
                MapView.IsEnabled = false;
                MapView.ToolTip = Strings.WebView2Missing;
            }

        }

        /// <summary>
        /// Builds both strips before asking App.Panels for fresh data, so the axis and station
        /// positions exist when the first update draws.
        /// </summary>
        private async void RoutePage_Loaded(object sender, RoutedEventArgs e)
        {
            _isInitialized = true;
            Dispatcher.Invoke(() =>
            {
                InitStationsCanvas();
                InitTimeCanvas();
                // Minute 120 is the current server time, because InitTimeCanvas starts two hours
                // back. With TimeScale 14 that mark sits at x = 1680, and the scroll offset is set
                // a quarter of CanvasWidth before it.
                CustomScroll.SetScroll(120 * TimeScale - BrisalioCanvas.CanvasWidth / 4);
            });
            SetOnlineLabel(App.Service.IsOnline);
            SetVelocityLabel(App.VelocityService.IsWorking);
            await App.Panels.Update();
        }

        /// <summary>
        /// Rebuilds the station column from scratch: labels, context menus and dispatcher dots. It
        /// is called on load, on a StationScale change and after hiding a station.
        /// </summary>
        private void InitStationsCanvas()
        {
            // The map is emptied before rebuilding so UpdateOnlineStatuses never touches dots that
            // were removed from the canvas.
            _stations.Clear();
            StationsCanvas.Dispatcher.Invoke(() =>
            {
                StationsCanvas.Children.Clear();
                // The extra 50 pixels below PanelHeight leave room past the last station.
                StationsCanvas.Height = Data.PanelHeight + 50;

                try
                {
                    // The read lock covers the ServerStations and Dispatchers lookups for the
                    // whole loop and is released in finally even if building a label throws.
                    App.ClientData.DispatchersLock.EnterReadLock();

                    const double stationFontSize = 14;

                    // Starting half a font size above PanelData.TOP centres the first 14-point
                    // label on the top row.
                    double y = PanelData.TOP - stationFontSize / 2;

                    // Hidden points are skipped entirely. Points whose SimrailID is not among the
                    // server's stations get neither a label nor any vertical space.
                    foreach (PanelPoint point in Data.Points.Where(x => x.IsVisible))
                    {
                        if (App.ClientData.ServerStations.Any(x => x.SimrailID == point.SimrailID))
                        {
                            TextBlock textBlock = new()
                            {
                                Text = point.Name,
                                FontSize = stationFontSize,
                                FontWeight = FontWeights.Bold,
                            };

                            if (point.IsHighlighted)
                            {
                                textBlock.Foreground = Brushes.Green;
                            }

                            // Each label gets its own menu. The handlers capture this point and
                            // textBlock, so toggling affects only that station.
                            ContextMenu contextMenu = new();
                            MenuItem menuItemHighlight = new()
                            {
                                Header = Strings.Highlight
                            };
                            menuItemHighlight.Click += (object _, RoutedEventArgs _) =>
                            {
                                point.IsHighlighted = !point.IsHighlighted;
                                if (point.IsHighlighted)
                                {
                                    textBlock.Foreground = Brushes.Green;
                                }
                                else
                                {
                                    // A resource reference rather than a fixed brush lets the
                                    // un-highlighted colour follow later theme changes.
                                    textBlock.SetResourceReference(TextBlock.ForegroundProperty, "SystemControlForegroundBaseHighBrush");
                                }

                                BrisalioCanvas.Update(true);
                            };
                            contextMenu.Items.Add(menuItemHighlight);

                            // Created collapsed, so the Hide entry is never shown by this code
                            // although its handler is wired.
                            MenuItem menuItemHide = new()
                            {
                                Header = Strings.Hide,
                                Visibility = Visibility.Collapsed,
                            };

                            menuItemHide.Click += (object _, RoutedEventArgs _) =>
                            {
                                point.IsVisible = false;
                                InitStationsCanvas();
                                BrisalioCanvas.Update(true);
                            };
                            contextMenu.Items.Add(menuItemHide);

                            // Shown only when the signed-in user's role is Administrator or
                            // higher; with no user the comparison is false and it stays collapsed.
                            MenuItem menuItemDispatchersHistory = new()
                            {
                                Header = Strings.DispatchersHistory,
                                Visibility = App.ClientData.User?.Role >= UserRole.Administrator ? Visibility.Visible : Visibility.Collapsed,
                            };

                            menuItemDispatchersHistory.Click += (object _, RoutedEventArgs _) =>
                            {
                                if (point.ID is not null)
                                {
                                    new DispatchersHistory(point.ID.Value)
                                    {
                                        Owner = Window.GetWindow(this)
                                    }.Show();
                                }
                            };
                            contextMenu.Items.Add(menuItemDispatchersHistory);

                            textBlock.ContextMenu = contextMenu;

                            // Opens the menu explicitly on right-button release, anchored to the
                            // clicked label.
                            textBlock.MouseRightButtonUp += (sender, e) =>
                            {
                                textBlock.ContextMenu.PlacementTarget = sender as UIElement;
                                textBlock.ContextMenu.IsOpen = true;
                            };

                            StationsCanvas.Children.Add(textBlock);
                            Canvas.SetLeft(textBlock, 24);
                            Canvas.SetTop(textBlock, y);


                            // The dot and the vertical step point.Space * StationScale both sit
                            // inside this branch. Only points with an ID add a dot to _stations or
                            // move the next label down.
                            if (point.ID != null)
                            {
                                // Here Dispatcher is the type of the entries in
                                // App.ClientData.Dispatchers, not the WPF thread dispatcher. The
                                // first entry whose StationID matches decides the dot.
                                Dispatcher? dispatcher = App.ClientData.Dispatchers.FirstOrDefault(x => x.StationID == point.ID);
                                Ellipse circle = new()
                                {
                                    Width = stationFontSize - 2,
                                    Height = stationFontSize - 2,
                                    Fill = dispatcher != null ? Brushes.LimeGreen : Brushes.LightGray,
                                    ToolTip = dispatcher == null ? null : new ToolTip()
                                    {
                                        Content = GetDispatcherInfo(dispatcher)
                                    }
                                };

                                StationsCanvas.Children.Add(circle);

                                // Creates the list on first sight of an ID, so repeated IDs append
                                // to one list.
                                if (!_stations.ContainsKey(point.ID.Value))
                                {
                                    _stations.Add(point.ID.Value, new List<Ellipse>());
                                }
                                _stations[point.ID.Value].Add(circle);

                                Canvas.SetLeft(circle, 6);
                                Canvas.SetTop(circle, y + 4);

                                // For example, a point with Space 3 at StationScale 10 moves the
                                // next station 30 pixels down.
                                y += point.Space * StationScale;
                            }
                        }
                    }
                }
                finally
                {
                    App.ClientData.DispatchersLock.ExitReadLock();
                }
            });
        }

        /// <summary>
        /// Recolours existing dots without rebuilding the column: lime green with a tooltip when a
        /// dispatcher holds the station, light grey without one otherwise.
        /// </summary>
        private void UpdateOnlineStatuses()
        {
            try
            {
                App.ClientData.DispatchersLock.EnterReadLock();
                SolidColorBrush offline = Brushes.LightGray;
                SolidColorBrush online = Brushes.LimeGreen;

                foreach (KeyValuePair<int, List<Ellipse>> status in _stations)
                {
                    Dispatcher? dispatcher = App.ClientData.Dispatchers.FirstOrDefault(x => x.StationID == status.Key);
                    string? dispatcherInfo = dispatcher != null ? GetDispatcherInfo(dispatcher) : null;
                    Brush newFill = dispatcher != null ? online : offline;

                    foreach (Ellipse circle in status.Value)
                    {
                        // Assigning only on change avoids needless property updates on every
                        // refresh.
                        if (circle.Fill != newFill)
                        {
                            circle.Fill = newFill;
                        }

                        if (dispatcher != null)
                        {
                            // An existing tooltip whose text already matches is kept; any other
                            // case gets a fresh ToolTip.
                            if (circle.ToolTip is ToolTip tooltip)
                            {
                                if (tooltip.Content?.ToString() == dispatcherInfo)
                                {
                                    continue;
                                }
                            }
                            circle.ToolTip = new ToolTip()
                            {
                                Content = dispatcherInfo
                            };
                        }
                        else
                        {
                            circle.ToolTip = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to Sentry and swallowed, so one bad refresh leaves the dots
                // as they were instead of crashing the page.
                Sentry.SentrySdk.CaptureException(ex);
            }
            finally
            {
                App.ClientData.DispatchersLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Builds two lines, for example "name | full name" and then the FromDescriptor text with
        /// the shift start in general date/time format. The " | full name" part is omitted when
        /// FullName is null.
        /// </summary>
        private static string GetDispatcherInfo(Dispatcher dispatcher)
        {
            StringBuilder builder = new();
            builder.Append(dispatcher.Username);
            if (dispatcher.FullName != null)
            {
                builder.Append($" | {dispatcher.FullName}");
            }

            builder.AppendLine();
            builder.Append(string.Format(Strings.FromDescriptor, dispatcher.ShiftStart.ToString("G")));
            return builder.ToString();
        }

        /// <summary>
        /// Lays out the time axis while reusing existing children by position. Each call emits
        /// elements in the same order, so element k is normally the same kind of object as before,
        /// and any surplus at the end is removed.
        /// </summary>
        private void InitTimeCanvas()
        {
            TimeCanvas.Dispatcher.Invoke(() =>
            {
                TimeCanvas.Width = Data.PanelWidth + 50;
                const int start = -10;
                // Both the axis and the main canvas start two hours before server time, so minute
                // i here is the same instant as minute i on BrisalioCanvas.
                DateTime time = BrisalioCanvas.Start = App.ClientData.ServerTime.AddHours(-2);
                int elementIndex = 0;

                // The loop begins ten minutes before Start, giving negative x values for those
                // first minutes.
                for (int i = start; i < PanelData.MINUTES; ++i)
                {
                    int x = i * TimeScale;
                    DateTime minuteTime = time.AddMinutes(i);
                    // The now mark is added before the regular labels for the same minute. A full
                    // hour at i = 120 therefore also gets a normal bottom label at the same x.
                    if (i == 120)
                    {
                        UpdateOrCreateLine(ref elementIndex, x, Brushes.LimeGreen, 4);
                        UpdateOrCreateTextBlock(ref elementIndex, x, minuteTime.ToString("HH:mm"), 20, Brushes.LimeGreen, FontWeights.Bold, true);
                    }

                    // Full hours get 20-point labels and other ten-minute marks get 16-point ones.
                    // The size later decides the bottom offset.
                    if (minuteTime.Minute == 0)
                    {
                        UpdateOrCreateTextBlock(ref elementIndex, x, minuteTime.ToString("HH:mm"), 20, null, FontWeights.Normal, false);
                    }
                    else if (minuteTime.Minute % 10 == 0)
                    {
                        UpdateOrCreateTextBlock(ref elementIndex, x, minuteTime.ToString("HH:mm"), 16, null, FontWeights.Normal, false);
                    }
                }

                // A narrower range or fewer marks than last time leaves extra children past
                // elementIndex; they are cut off here.
                if (elementIndex < TimeCanvas.Children.Count)
                {
                    TimeCanvas.Children.RemoveRange(elementIndex, TimeCanvas.Children.Count - elementIndex);
                }
            });
        }


        /// <summary>
        /// Reuses the child at index if it is a Line. Otherwise a new line is inserted there,
        /// shifting later children right, or appended at the end. Either way index then points past
        /// this line.
        /// </summary>
        private void UpdateOrCreateLine(ref int index, double x, Brush stroke, double thickness)
        {
            // A child of another type, such as a TextBlock, is not reused as a line.
            Line? line = index < TimeCanvas.Children.Count ? TimeCanvas.Children[index] as Line : null;

            if (line == null)
            {
                line = new Line();

                if (index < TimeCanvas.Children.Count)
                {
                    TimeCanvas.Children.Insert(index, line);
                }
                else
                {
                    TimeCanvas.Children.Add(line);
                }
            }

            line.Stroke = stroke;
            line.StrokeThickness = thickness;
            line.X1 = x;
            line.X2 = x;
            line.Y1 = 50;
            line.Y2 = TimeCanvas.ActualHeight;

            index++;
        }


        /// <summary>
        /// Same reuse rule as UpdateOrCreateLine, but for labels. The label is centred horizontally
        /// on x and pinned either to the top or to the bottom edge.
        /// </summary>
        private void UpdateOrCreateTextBlock(ref int index, double x, string text, double fontSize, Brush? foreground, FontWeight weight, bool isTop)
        {
            TextBlock? textBlock = index < TimeCanvas.Children.Count ? TimeCanvas.Children[index] as TextBlock : null;

            if (textBlock == null)
            {
                textBlock = new TextBlock();

                if (index < TimeCanvas.Children.Count)
                {
                    TimeCanvas.Children.Insert(index, textBlock);
                }
                else
                {
                    TimeCanvas.Children.Add(textBlock);
                }
            }

            textBlock.Text = text;
            textBlock.FontSize = fontSize;
            textBlock.FontWeight = weight;
            // The theme brush is looked up once per call; a theme change takes effect the next
            // time InitTimeCanvas runs.
            textBlock.Foreground = foreground ?? (Brush)Application.Current.FindResource("SystemControlForegroundBaseHighBrush");
            // Measuring with unlimited space fills DesiredSize, so the width is known for centring
            // before layout runs.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            double left = x - textBlock.DesiredSize.Width / 2;
            Canvas.SetLeft(textBlock, left);
            // The unused edge is cleared with NaN because a reused label may move between top and
            // bottom, and both offsets set would conflict.
            if (isTop)
            {
                Canvas.SetTop(textBlock, 15);
                Canvas.SetBottom(textBlock, double.NaN);
            }
            else
            {
                // Hour labels (font above 16) sit 15 pixels up, ten-minute labels 5.
                Canvas.SetBottom(textBlock, fontSize > 16 ? 15 : 5);
                Canvas.SetTop(textBlock, double.NaN);
            }

            index++;
        }

        /// <summary>
        /// Stamps local time, shifts the axis to the current server time and recolours dispatcher
        /// dots.
        /// </summary>
        public void Refresh()
        {
            lastUpdateLabel.Content = string.Format(Strings.LastUpdateDescriptor, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"));
            InitTimeCanvas();
            UpdateOnlineStatuses();
        }

        /// <summary>
        /// Handles App.Service.OnlineChanged. BeginInvoke queues the update on the UI thread
        /// without blocking the caller, and the user label is refreshed at the same time.
        /// </summary>
        private void SetOnlineLabel(bool online)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (online)
                {
                    onlineLabel.Content = Strings.StatusOnline;
                    onlineLabel.Background = new SolidColorBrush(Color.FromRgb(5, 196, 107));
                }
                else
                {
                    onlineLabel.Content = Strings.StatusOffline;
                    onlineLabel.Background = new SolidColorBrush(Color.FromRgb(245, 59, 87));
                }

                userLabel.Content = string.Format(Strings.UserDescriptor, App.ClientData.User?.Username ?? Strings.AnonymousUser);
            });
        }

        private void SetVelocityLabel(bool online)
        {
            Dispatcher.BeginInvoke(() =>
            {
                velocityLabel.Visibility = online ? Visibility.Visible : Visibility.Hidden;
            });
        }

        /// <summary>
        /// Adds 6 pixels per minute, capped at 60. For example, 56 becomes 60 rather than 62, and
        /// the plus button is then disabled.
        /// </summary>
        private void TimeScalePlus_Click(object sender, RoutedEventArgs e)
        {
            if (TimeScale + 6 > 60)
            {
                TimeScale = 60;
            }
            else
            {
                TimeScale += 6;
            }
            CustomScroll.TimeZoomIn(TimeScale);
            SetTimeZoomEnabled();
        }

        /// <summary>
        /// Lowers the scale by 6 unless the result would show 480 or more minutes across the
        /// visible width; then the scale is set to the smallest value that shows at most 480 and
        /// zoom-out is disabled.
        /// </summary>
        private void TimeScaleMinus_Click(object sender, RoutedEventArgs e)
        {
            bool disableZoomOut = false;
            // Width 1920 at scale 8: 1920 / 2 = 960 ≥ 480, so the scale becomes 4. At scale 14:
            // 1920 / 8 = 240, so it drops to 8. A difference of 6 or less divides by 0, which
            // gives infinity for a positive width and takes the clamp branch.
            if (CustomScroll.ActualWidth / Math.Max(TimeScale - 6, 0) >= 480)
            {
                TimeScale = (int)Math.Ceiling(CustomScroll.ActualWidth / 480);
                disableZoomOut = true;
            }
            else
            {
                TimeScale -= 6;
            }
            CustomScroll.TimeZoomOut(TimeScale);
            SetTimeZoomEnabled(disableZoomOut);
        }

        /// <summary>
        /// Steps by 3. SetStationZoomEnabled disables plus once the value reaches 24 or more, so
        /// from the default of 10 it can climb 13, 16, 19, 22, 25.
        /// </summary>
        private void StationScalePlus_Click(object sender, RoutedEventArgs e)
        {
            StationScale += 3;
            CustomScroll.StationZoomIn();
            SetStationZoomEnabled();
        }

        private void StationScaleMinus_Click(object sender, RoutedEventArgs e)
        {
            StationScale -= 3;
            CustomScroll.StationZoomOut();
            SetStationZoomEnabled();
        }

        /// <summary>
        /// Both setters rebuild their strips only if the values differ. The scroll is then returned
        /// to the now mark as on load.
        /// </summary>
        private void DefaultScale_Click(object sender, RoutedEventArgs e)
        {
            StationScale = 10;
            TimeScale = 14;
            CustomScroll.ResetZoom();
            CustomScroll.SetScroll(120 * TimeScale - BrisalioCanvas.CanvasWidth / 4);
            SetTimeZoomEnabled();
            SetStationZoomEnabled();
        }

        /// <summary>
        /// Zoom-out stays disabled only until the next call without the flag, for example after
        /// zooming in.
        /// </summary>
        private void SetTimeZoomEnabled(bool disableZoomOut = false)
        {
            TimeScaleMinus.IsEnabled = !disableZoomOut;
            TimeScalePlus.IsEnabled = TimeScale < 60;
        }

        /// <summary>
        /// Going down from the default of 10, the sequence 7, 4 disables minus at 4.
        /// </summary>
        private void SetStationZoomEnabled()
        {
            StationScaleMinus.IsEnabled = StationScale > 4;
            StationScalePlus.IsEnabled = StationScale < 24;
        }

        /// <summary>
        /// Steps the theme through underlying values 0, 1 and 2, wrapping back to 0, then asks
        /// every panel to redraw.
        /// </summary>
        private async void themeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            App.ClientData.Theme = (Theme)(((byte)App.ClientData.Theme + 1) % 3);
            await App.Panels.RefreshPanels();
        }

        /// <summary>
        /// Marking the wheel event handled stops further handling along its route, so the element
        /// it reaches does not scroll by itself.
        /// </summary>
        private void DisableMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the station column aligned vertically and the time axis horizontally with the main
        /// canvas.
        /// </summary>
        private void CustomScroll_ScrollChanged(float scrollX, float scrollY)
        {
            StationsScroll.ScrollToVerticalOffset(scrollY);
            TimeScroll.ScrollToHorizontalOffset(scrollX);
        }

        private void MapView_Click(object sender, RoutedEventArgs e)
        {
            new RouteWindow
            {
                Owner = Window.GetWindow(this),
            }.Show();
        }

        /// <summary>
        /// Toggles the option on the canvas, saves it in settings, updates the button glyph and
        /// forces a redraw.
        /// </summary>
        private void ShowSideRunningTrains_Click(Object sender, RoutedEventArgs e)
        {
            BrisalioCanvas.ShowSideRunningTrains = !BrisalioCanvas.ShowSideRunningTrains;
            Settings.Default.ShowSideRunningTrains = BrisalioCanvas.ShowSideRunningTrains;
            SetSideRunningTrains();
            BrisalioCanvas.Update(true);
        }

        private async void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            await App.Panels.Update();
        }

        /// <summary>
        /// Shows a modal search window over the page's window, working against the main canvas.
        /// </summary>
        private void Search_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SearchWindow searchWindow = new(BrisalioCanvas)
            {
                Owner = Window.GetWindow(this),
            };
            searchWindow.ShowDialog();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Window? window = Window.GetWindow(this);
            window?.Close();
        }

        /// <summary>
        /// Shows one of two glyphs depending on the canvas flag. It is public and called from the
        /// constructor to match the saved state.
        /// </summary>
        public void SetSideRunningTrains()
        {
            AreSideRunningTrainsShown.Text = BrisalioCanvas.ShowSideRunningTrains ? "\uF0B7" : "\uF0B8";
        }
    }
}
