using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using BRISALIO.Client.Models;
using BRISALIO.RestApi;

namespace BRISALIO.Client.Windows;
/// <summary>A window for creating new panels that allows users to specify start and end stations for a panel and select a route between them.</summary>
public partial class CreatePanelWindow : Window {
    /// <summary>The default brush used for rendering route lines in the station map visualization.</summary>
    private static readonly SolidColorBrush DEFAULT_ROUTE = new(Color.FromRgb(128, 142, 155));
    /// <summary>The brush used to highlight routes in the station map visualization.</summary>
    private static readonly SolidColorBrush HIGHLIGHTED_ROUTE = new(Color.FromRgb(15, 188, 249));
    /// <summary>The default brush used for rendering station icons in the station map visualization.</summary>
    private static readonly SolidColorBrush DEFAULT_STATION = new(Color.FromRgb(72, 84, 96));
    /// <summary>The brush used for rendering the starting station icon in the station map visualization.</summary>
    private static readonly SolidColorBrush FROM_STATION = new(Color.FromRgb(5, 196, 107));
    /// <summary>The brush used for rendering the destination station icon in the station map visualization.</summary>
    private static readonly SolidColorBrush TO_STATION = new(Color.FromRgb(245, 59, 87));
    /// <summary>The brush used for rendering intermediate stations ("vias") in the station map visualization.</summary>
    private static readonly SolidColorBrush VIA_STATION = new(Color.FromRgb(255, 168, 1));

    /// <summary>
    ///     Gets the ordered sequence of stations forming the selected route, or <see langword="null" /> if no
    ///     valid route has been determined.
    /// </summary>
    public ApiStation[]? SelectedPath { get; private set; }

    /// <summary>Gets the name given to the panel by the user, or <see langword="null" /> if not yet determined.</summary>
    public string? PanelName { get; private set; }

    /// <summary>The brush used to render station name labels, adapted to the current theme.</summary>
    private readonly SolidColorBrush NAME_BRUSH;
    /// <summary>The brush used for the semi-transparent background behind station name labels.</summary>
    private readonly SolidColorBrush NAME_BACKGROUND;

    /// <summary>The base diameter of the main station icon in device-independent pixels.</summary>
    private const byte MAIN_STATION_DIAMETER = 8;
    /// <summary>The base diameter of intermediate station icons in device-independent pixels.</summary>
    private const byte STATION_DIAMETER = 6;
    /// <summary>The base diameter of auxiliary point icons in device-independent pixels.</summary>
    private const byte OTHER_DIAMETER = 6;
    /// <summary>The base font size of station name labels in device-independent pixels.</summary>
    private const byte NAME_SIZE = 10;

    /// <summary>
    ///     The zoom level of the map (1 = fit to window, higher = more zoomed in).
    /// </summary>
    private double Scale = 1;
    /// <summary>Cached scale value from the previous mouse-wheel event, used to skip no-op scroll updates.</summary>
    private double? _lastScale;
    /// <summary>Cached mouse position from the previous mouse-move event used for drag panning, or <see langword="null" /> when no drag is in progress.</summary>
    private Point? _lastMousePosition;

    /// <summary>The horizontal distance in pixels between two consecutive longitude integer values on screen.</summary>
    private double DeltaX;
    /// <summary>The vertical distance in pixels between two consecutive latitude integer values on screen.</summary>
    private double DeltaY;

    /// <summary>The node chosen as the starting point of the route, or <see langword="null" /> when not yet selected.</summary>
    private AStarNode? From;
    /// <summary>The node chosen as the destination of the route, or <see langword="null" /> when not yet selected.</summary>
    private AStarNode? To;
    /// <summary>
    ///     The optional intermediate stops ("via" points) between <see cref="From" /> and <see cref="To" />,
    ///     ordered as visited. At most two vias are supported.
    /// </summary>
    private readonly List<AStarNode> Vias = [];

    /// <summary>The complete rectangular geographic bounds of all stations loaded from the server.</summary>
    private Rect MapArea;
    /// <summary>The currently visible portion of the map in geographic coordinates.</summary>
    private Rect ViewArea;

    /// <summary>All graph nodes built from stations that have valid geographic coordinates.</summary>
    private List<AStarNode> Nodes = [];
    /// <summary>All station-to-station connections, each tagged with a flag indicating whether it lies on the selected route.</summary>
    private List<(ApiStation Station1, ApiStation Station2, bool IsActive)> Connections = [];

    /// <summary>Initializes the create panel window, setting up the theme-dependent brushes and building the station graph.</summary>
    public CreatePanelWindow() {
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        SnapsToDevicePixels = true;

        if (App.ClientData.Theme == Theme.Dark) {
            NAME_BRUSH = new SolidColorBrush(Color.FromRgb(0, 216, 214));
            NAME_BACKGROUND = new SolidColorBrush(Color.FromArgb(158, 0, 0, 0));
        } else {
            NAME_BRUSH = new SolidColorBrush(Color.FromRgb(60, 64, 198));
            NAME_BACKGROUND = new SolidColorBrush(Color.FromArgb(158, 255, 255, 255));
        }

        InitializeComponent();
        InitializeData();
    }

    /// <summary>
    ///     Builds the graph structures (<see cref="Nodes" />, <see cref="Connections" />) from the
    ///     station data stored in <see cref="App.ClientData" />.
    /// </summary>
    [MemberNotNull(nameof(MapArea), nameof(ViewArea), nameof(Connections), nameof(Nodes))]
    private void InitializeData() {
        MapArea = new Rect();
        Nodes = new List<AStarNode>(App.ClientData!.ServerStations!.Count);

        for (int i = 0; i < App.ClientData.ServerStations.Count; i++) {
            ApiStation station = App.ClientData.ServerStations[i];

            if (station.Latitude is null || station.Longitude is null) continue;

            Nodes.Add(new AStarNode(station));

            #region Map Boundaries Expansion

            if (station.Longitude < MapArea.Left) {
                MapArea.Width += MapArea.Left - station.Longitude.Value;
                MapArea.X = station.Longitude.Value;
            } else if (MapArea.Left == 0)
                MapArea.X = station.Longitude.Value;

            if (station.Longitude > MapArea.Right)
                MapArea.Width = station.Longitude.Value - MapArea.X;

            if (station.Latitude < MapArea.Top) {
                MapArea.Height += MapArea.Top - station.Latitude.Value;
                MapArea.Y = station.Latitude.Value;
            } else if (MapArea.Top == 0)
                MapArea.Y = station.Latitude.Value;

            if (station.Latitude > MapArea.Bottom)
                MapArea.Height = station.Latitude.Value - MapArea.Y;

            #endregion
        }

        Connections = new List<(ApiStation, ApiStation, bool)>(App.ClientData.StationConnections!.Count);

        for (int i = 0; i < App.ClientData.StationConnections.Count; i++) {
            ApiStationConnection connection = App.ClientData.StationConnections[i];

            ApiStation? station1 = null, station2 = null;

            for (int j = 0; j < App.ClientData.ServerStations.Count; j++) {
                ApiStation station = App.ClientData.ServerStations[j];
                if (station.ID == connection.Station1)
                    station1 = station;
                else if (station.ID == connection.Station2)
                    station2 = station;

                if (station1 is not null && station2 is not null) break;
            }

            if (station1?.Longitude is null || station1.Latitude is null || station2 is null || station2.Longitude is null || station2.Latitude is null)
                continue;

            var node1 = Nodes.FirstOrDefault(x => x.Station.ID == station1.ID);
            var node2 = Nodes.FirstOrDefault(x => x.Station.ID == station2.ID);

            if (node1 is null || node2 is null)
                continue;

            var station1Position = new Point(station1.Longitude.Value, station1.Latitude.Value);
            var station2Position = new Point(station2.Longitude.Value, station2.Latitude.Value);

            double distance = GetDistanceBetweenNodes(station1Position, station2Position);

            node1.Connections.Add(new AStarConnection(node2, distance));
            node2.Connections.Add(new AStarConnection(node1, distance));

            Connections.Add((station1, station2, false));
        }

        ViewArea = MapArea;
    }

    /// <summary>
    ///     Clears and re-renders all map elements (lines and station ellipses) onto <see cref="MapCanvas" />
    ///     based on the current <see cref="ViewArea" />, <see cref="Scale" />, and selected route state.
    /// </summary>
    private void Draw() {
        double widthRatio = MapCanvas.ActualWidth * 0.9 / ViewArea.Width;
        double heightRatio = MapCanvas.ActualHeight * 0.9 / ViewArea.Height / 1.5;

        DeltaX = Math.Min(widthRatio, heightRatio);
        DeltaY = DeltaX * 1.5;

        double DeltaW = (MapCanvas.ActualWidth - ViewArea.Width * DeltaX) / 2;
        double DeltaH = MapCanvas.ActualHeight -
                        (MapCanvas.ActualHeight - ViewArea.Height * DeltaY) / 2;

        Point offset = new(DeltaW, DeltaH);

        MapCanvas.Children.Clear();

        #region Routes

        for (int i = 0; i < Connections.Count; i++) {
            var connection = Connections[i];

            var station1 = connection.Station1;
            var station2 = connection.Station2;
            var isActive = connection.IsActive;

            Point coords1 = GetStationOnScreenPosition(station1, offset);
            Point coords2 = GetStationOnScreenPosition(station2, offset);

            if (IsPointOnScreen(coords1) || IsPointOnScreen(coords2) || IntersectsScreen(coords1, coords2)) {
                var line = new Line {
                    X1 = coords1.X,
                    X2 = coords2.X,
                    Y1 = coords1.Y,
                    Y2 = coords2.Y,
                    StrokeThickness = 2,
                    Stroke = isActive
                        ? HIGHLIGHTED_ROUTE
                        : DEFAULT_ROUTE
                };

                MapCanvas.Children.Add(line);
            }
        }

        #endregion

        #region Node rendering

        for (int i = 0; i < Nodes.Count; i++) {
            var currentNode = Nodes[i];

            if (currentNode.Station.Longitude is null || currentNode.Station.Latitude is null) continue;

            Point onScreenCoords = GetStationOnScreenPosition(currentNode.Station.Longitude.Value, currentNode.Station.Latitude.Value, offset);

            if (!IsPointOnScreen(onScreenCoords)) continue;

            if (currentNode.Station.PointType == PointType.Other) {
                TextBlock borderIndicator = new() {
                    Text = "\uEA39", Foreground = GetStationBrush(currentNode.Station), FontSize = OTHER_DIAMETER * Scale,
                    FontFamily = (FontFamily)FindResource("IconFont"), FontWeight = FontWeights.Bold,
                    ToolTip = new ToolTip { Content = currentNode.Station.Name }
                };

                Panel.SetZIndex(borderIndicator, 1);

                Canvas.SetLeft(borderIndicator, onScreenCoords.X - OTHER_DIAMETER * Scale / 2);
                Canvas.SetTop(borderIndicator, onScreenCoords.Y - OTHER_DIAMETER * Scale / 2);
                MapCanvas.Children.Add(borderIndicator);
            } else {
                var nodeEllipse = GetNodeEllipse(currentNode);

                Panel.SetZIndex(nodeEllipse, 1);
                Canvas.SetLeft(nodeEllipse, onScreenCoords.X - nodeEllipse.Width / 2);
                Canvas.SetTop(nodeEllipse, onScreenCoords.Y - nodeEllipse.Height / 2);

                MapCanvas.Children.Add(nodeEllipse);
            }

            if (currentNode.Station.PointType == PointType.MainStation) {
                var station = new TextBlock {
                    Text = currentNode.Station.Name,
                    Foreground = NAME_BRUSH,
                    FontSize = NAME_SIZE * Scale,
                    Background = NAME_BACKGROUND
                };

                station.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                Panel.SetZIndex(station, 20);
                Canvas.SetLeft(station, onScreenCoords.X - station.DesiredSize.Width / 2);
                Canvas.SetTop(station, onScreenCoords.Y - station.DesiredSize.Height / 2 - 15 * Scale);

                MapCanvas.Children.Add(station);
            }

            #region Tooltip ellipse

            var tooltipEllipse = new Ellipse {
                Width = 15 * Scale,
                Height = 15 * Scale,
                Fill = Brushes.Transparent,
                ToolTip = new ToolTip { Content = currentNode.Station.Name }
            };

            tooltipEllipse.MouseLeftButtonUp +=
                (sender, _) => {
                    if (sender is Ellipse ellipse)
                        OnStationClick(ellipse, currentNode);
                };

            tooltipEllipse.MouseRightButtonUp +=
                (sender, _) => {
                    if (sender is Ellipse ellipse)
                        OnStationClick(ellipse, currentNode, via: true);
                };

            #endregion

            Panel.SetZIndex(tooltipEllipse, 100 - (int)currentNode.Station.PointType);
            Canvas.SetLeft(tooltipEllipse, onScreenCoords.X - tooltipEllipse.Width / 2);
            Canvas.SetTop(tooltipEllipse, onScreenCoords.Y - tooltipEllipse.Height / 2);

            MapCanvas.Children.Add(tooltipEllipse);
        }

        #endregion
    }

    /// <summary>
    ///     Creates an <see cref="Ellipse" /> representing a station node, with size and appearance
    ///     determined by the station's <see cref="PointType" /> and colored by its selection state.
    /// </summary>
    /// <param name="node">The station node to render.</param>
    /// <returns>
    ///     An <see cref="Ellipse" /> with the correct dimensions and brush for the station's type and
    ///     selection state.
    /// </returns>
    private Ellipse GetNodeEllipse(AStarNode node) {
        Ellipse ellipse = new();

        var brush = GetStationBrush(node.Station);

        switch (node.Station.PointType) {
            case PointType.MainStation:
                ellipse.Width = MAIN_STATION_DIAMETER * Scale;
                ellipse.Height = MAIN_STATION_DIAMETER * Scale;
                ellipse.Fill = brush;
                break;

            case PointType.Station:
                ellipse.Width = STATION_DIAMETER * Scale;
                ellipse.Height = STATION_DIAMETER * Scale;
                ellipse.Fill = brush;
                break;

            case PointType.Junction:
                ellipse.Width = STATION_DIAMETER * Scale;
                ellipse.Height = STATION_DIAMETER * Scale;
                ellipse.Stroke = brush;
                ellipse.StrokeThickness = 3;
                break;

            case PointType.Other:
                break;

            default:
                ellipse.Width = STATION_DIAMETER * Scale;
                ellipse.Height = STATION_DIAMETER * Scale;
                ellipse.Stroke = brush;
                ellipse.StrokeThickness = 2;
                break;
        }

        return ellipse;
    }

    /// <summary>
    ///     Returns the appropriate brush for a station's marker based on whether it is the route's
    ///     start, end, or an intermediate via point.
    /// </summary>
    /// <param name="station">The station being rendered.</param>
    /// <returns>The <see cref="SolidColorBrush" /> for the station's current selection state.</returns>
    private SolidColorBrush GetStationBrush(ApiStation station) {
        if (station.ID == From?.Station.ID)
            return FROM_STATION;
        else if (station.ID == To?.Station.ID)
            return TO_STATION;
        else if (Vias.Any(x => x.Station.ID == station.ID))
            return VIA_STATION;
        else
            return DEFAULT_STATION;
    }

    /// <summary>Handles the <see cref="Window.ContentRendered" /> event to perform the initial map render once the window is visible.</summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">Event data.</param>
    private void Window_ContentRendered(object sender, EventArgs e)
        => Draw();

    /// <summary>Handles the <see cref="UIElement.MouseMove" /> event over the map canvas to pan the viewport while the left button is held down.</summary>
    /// <param name="sender">The canvas that raised the event.</param>
    /// <param name="e">Mouse event data.</param>
    private void TrainMap_MouseMove(object sender, MouseEventArgs e) {
        if (e.LeftButton == MouseButtonState.Pressed) {
            Point currentMouse = e.GetPosition(MapCanvas);

            if (_lastMousePosition is not null) {
                ShiftView(
                    (_lastMousePosition.Value.X - currentMouse.X) / DeltaX,
                    (currentMouse.Y - _lastMousePosition.Value.Y) / DeltaY
                );

                Draw();
            }

            _lastMousePosition = currentMouse;
        } else
            _lastMousePosition = null;

        e.Handled = true;
    }

    /// <summary>Handles the <see cref="UIElement.MouseWheel" /> event over the map canvas to zoom in or out centered on the cursor position.</summary>
    /// <param name="sender">The canvas that raised the event.</param>
    /// <param name="e">Mouse wheel event data.</param>
    private void TrainMap_MouseWheel(object sender, MouseWheelEventArgs e) {

        Scale += e.Delta / 1000.0;

        if (Scale < 1) Scale = 1;
        if (Scale > 5) Scale = 5;

        e.Handled = true;

        if (_lastScale == Scale) return;

        ScrollView(e.GetPosition(MapCanvas));

        Draw();

        _lastScale = Scale;
    }

    /// <summary>
    ///     Adjusts <see cref="ViewArea" /> when zooming, resizing it to the current scale and shifting its
    ///     center towards the cursor position when zooming in.
    /// </summary>
    /// <param name="mouse">The current mouse position within the canvas, used as the zoom anchor.</param>
    private void ScrollView(Point mouse) {
        double NewWidth = GetScaledWidth();
        double NewHeight = GetScaledHeight();

        Point offset;

        if (NewWidth > ViewArea.Width || NewHeight > ViewArea.Height)
            offset = new Point(ViewArea.X + ViewArea.Width / 2, ViewArea.Y + ViewArea.Height / 2);
        else {
            Point moveRatio = new(mouse.X / (MapCanvas.ActualWidth / ViewArea.Width),
                (MapCanvas.ActualHeight - mouse.Y) / (MapCanvas.ActualHeight / ViewArea.Height));

            offset = new Point(ViewArea.X + (ViewArea.Width / 2 + moveRatio.X * 0.2) / 1.2,
                ViewArea.Y + (ViewArea.Height / 2 + moveRatio.Y * 0.2) / 1.2);
        }

        ViewArea = new Rect {
            X = offset.X - NewWidth / 2,
            Y = offset.Y - NewHeight / 2,
            Width = NewWidth,
            Height = NewHeight
        };

        CheckBoundaries(ref ViewArea);
    }

    /// <summary>Shifts <see cref="ViewArea" /> by the given geographic offsets and clamps to boundaries.</summary>
    /// <param name="offsetX">Geographic horizontal shift.</param>
    /// <param name="offsetY">Geographic vertical shift.</param>
    private void ShiftView(double offsetX, double offsetY) {
        ViewArea = new Rect {
            X = ViewArea.X + offsetX,
            Y = ViewArea.Y + offsetY,
            Width = ViewArea.Width,
            Height = ViewArea.Height
        };

        CheckBoundaries(ref ViewArea);
    }

    /// <summary>Clamps the given viewport rectangle so it stays fully within <see cref="MapArea" />.</summary>
    /// <param name="viewArea">The viewport rectangle to adjust in-place.</param>
    private void CheckBoundaries(ref Rect viewArea) {
        if (viewArea.X < MapArea.X)
            viewArea.X = MapArea.X;

        if (viewArea.Y < MapArea.Y)
            viewArea.Y = MapArea.Y;

        if (viewArea.Right > MapArea.Right)
            viewArea.X = MapArea.Right - viewArea.Width;

        if (viewArea.Bottom > MapArea.Bottom)
            viewArea.Y = MapArea.Bottom - viewArea.Height;
    }

    /// <summary>Returns the width of <see cref="ViewArea" /> after applying the current <see cref="Scale" />.</summary>
    /// <returns>Width in geographic units.</returns>
    private double GetScaledWidth()
        => MapArea.Width / (Scale * Scale);

    /// <summary>Returns the height of <see cref="ViewArea" /> after applying the current <see cref="Scale" />.</summary>
    /// <returns>Height in geographic units.</returns>
    private double GetScaledHeight()
        => MapArea.Height / (Scale * Scale);

    /// <summary>
    ///     Converts a station's geographic coordinates to a screen-space <see cref="Point" /> for
    ///     rendering, offset by the given screen origin.
    /// </summary>
    /// <param name="station">The station whose screen position is needed.</param>
    /// <param name="offset">The screen-space origin offset in pixels.</param>
    /// <returns>
    ///     The <see cref="Point" /> on <see cref="MapCanvas" /> where this station should be drawn.
    /// </returns>
    private Point GetStationOnScreenPosition(ApiStation station, Point offset) {
        return GetStationOnScreenPosition(station.Longitude!.Value, station.Latitude!.Value, offset);
    }

    /// <summary>
    ///     Converts geographic coordinates to screen-space canvas coordinates, applying the current
    ///     zoom scale and pan offset.
    /// </summary>
    /// <param name="lon">Longitude in geographic units.</param>
    /// <param name="lat">Latitude in geographic units.</param>
    /// <param name="offset">The screen-space origin offset in pixels.</param>
    /// <returns>The corresponding position on <see cref="MapCanvas" /> in device pixels.</returns>
    private Point GetStationOnScreenPosition(double lon, double lat, Point offset) {
        double x = offset.X + ((lon - ViewArea.Left) * DeltaX);
        double y = offset.Y - ((lat - ViewArea.Top) * DeltaY);

        return new Point(x, y);
    }

    /// <summary>Returns <see langword="true" /> if the specified point falls within the bounds of <see cref="MapCanvas" />.</summary>
    /// <param name="coords">The point in canvas coordinates to test.</param>
    /// <returns><see langword="true" /> if the point is on-screen; otherwise <see langword="false" />.</returns>
    private bool IsPointOnScreen(Point coords) {
        return IsPointOnScreen(coords.X, coords.Y);
    }

    /// <summary>Returns <see langword="true" /> if the point with the given coordinates falls within the bounds of <see cref="MapCanvas" />.</summary>
    /// <param name="x">The horizontal canvas coordinate to test.</param>
    /// <param name="y">The vertical canvas coordinate to test.</param>
    /// <returns><see langword="true" /> if the coordinates lie within the canvas rectangle; otherwise <see langword="false" />.</returns>
    private bool IsPointOnScreen(double x, double y) => x > 0 && y > 0 && x < MapCanvas.ActualWidth && y < MapCanvas.ActualHeight;

    /// <summary>
    ///     Determines whether the line segment between <paramref name="start" /> and <paramref name="end" />
    ///     passes through the visible canvas even when neither endpoint is within bounds.
    /// </summary>
    /// <param name="start">The first endpoint of the line segment in canvas coordinates.</param>
    /// <param name="end">The second endpoint of the line segment in canvas coordinates.</param>
    /// <returns>
    ///     <see langword="true" /> if any portion of the line segment lies within <see cref="MapCanvas" />;
    ///     otherwise <see langword="false" />.
    /// </returns>
    private bool IntersectsScreen(Point start, Point end) {
        (double left, double right, double top, double bottom) = Extensions.GetExtremes(start, end);

        if (right < 0 || left > MapCanvas.ActualWidth) return false;
        if (bottom < 0 || top > MapCanvas.ActualHeight) return false;

        double leftIntersection = Extensions.Interpolate(0, left, right, top, bottom);
        double rightIntersection = Extensions.Interpolate(MapCanvas.ActualWidth, left, right, top, bottom);

        if (leftIntersection < 0 && rightIntersection < 0) return false;
        if (leftIntersection > MapCanvas.ActualHeight && rightIntersection > MapCanvas.ActualHeight) return false;

        return true;
    }

    /// <summary>Handles the <see cref="FrameworkElement.SizeChanged" /> event on <see cref="MapCanvas" /> to re-render after a layout resize.</summary>
    /// <param name="sender">The canvas that raised the event.</param>
    /// <param name="e">Size changed event data.</param>
    private void MapCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        => Draw();

    /// <summary>Handles station ellipse click events to toggle station selection, updates the text fields, re-runs route-finding, and re-renders the map.</summary>
    /// <param name="sender">The ellipse that was clicked.</param>
    /// <param name="node">The graph node corresponding to the clicked station.</param>
    /// <param name="via">
    ///     When <see langword="true" />, treats the click as a via (intermediate stop) selection;
    ///     otherwise treats it as a from/to assignment.
    /// </param>
    private void OnStationClick(Ellipse sender, AStarNode node, bool via = false) {
        if (node is null) return;

        if (!via) {
            if (Vias.Any(x => x.Station.ID == node.Station.ID)) return;

            if (node.Station.ID == From?.Station.ID) {
                From = null;
                FromField.Text = string.Empty;

                sender.Fill = DEFAULT_STATION;
            } else if (node.Station.ID == To?.Station.ID) {
                To = null;
                ToField.Text = string.Empty;

                sender.Fill = DEFAULT_STATION;
            } else if (From is null) {
                From = node;
                FromField.Text = node.Station.Name;

                sender.Fill = FROM_STATION;
            } else if (To is null) {
                To = node;
                ToField.Text = node.Station.Name;

                sender.Fill = TO_STATION;
            }
        } else if (node.Station.ID != From?.Station.ID &&
                   node.Station.ID != To?.Station.ID) {
            if (Vias.Remove(node))
                sender.Fill = DEFAULT_STATION;
            else if (Vias.Count < 2) {
                Vias.Add(node);

                sender.Fill = VIA_STATION;
            }

            if (Vias.Count == 0) {
                Via1Field.Text = string.Empty;
                Via2Field.Text = string.Empty;
            } else if (Vias.Count == 1) {
                Via1Field.Text = Vias[0].Station.Name;
                Via2Field.Text = string.Empty;
            } else {
                Via1Field.Text = Vias[0].Station.Name;
                Via2Field.Text = Vias[1].Station.Name;
            }
        }

        StationsList.Items.Clear();

        SelectedPath = FindRoute();

        SaveButton.IsEnabled = SelectedPath != null;

        for (int i = 0; i < Connections.Count; i++) {
            var connection = Connections[i];

            var station1 = connection.Station1;
            var station2 = connection.Station2;

            Connections[i] = (station1, station2, IsInSelectedPath(station1, station2));
        }

        Draw();
    }

    /// <summary>Returns the Euclidean distance between two points in geographic coordinate space.</summary>
    /// <param name="node1">First coordinate.</param>
    /// <param name="node2">Second coordinate.</param>
    /// <returns>Straight-line distance in geographic units.</returns>
    private static double GetDistanceBetweenNodes(Point node1, Point node2) {
        double distanceX = node1.X - node2.X;
        double distanceY = node1.Y - node2.Y;

        return Math.Sqrt((distanceX * distanceX) + (distanceY * distanceY));
    }

    /// <summary>
    ///     Computes the optimal sequence of stations from <see cref="From" /> to <see cref="To" />,
    ///     routing through any <see cref="Vias" /> in the correct order, and updates
    ///     <see cref="StationsList" /> and <see cref="PanelName" /> accordingly.
    /// </summary>
    /// <returns>
    ///     An array of stations in travel order from departure to destination, or <see langword="null" />
    ///     if <see cref="From" /> or <see cref="To" /> is not yet set.
    /// </returns>
    private ApiStation[]? FindRoute() {
        if (From is null || To is null) return null;

        List<ApiStation>? stations;

        if (Vias.Count == 2) {
            var viaFromStations = FindPathBetweenPoints(From, Vias[0]);
            if (viaFromStations is null) return null;

            viaFromStations.RemoveAt(0);

            var viaBetweenStations = FindPathBetweenPoints(Vias[0], Vias[1]);
            if (viaBetweenStations is null) return null;

            viaBetweenStations.RemoveAt(0);

            var toViaStations = FindPathBetweenPoints(Vias[1], To);
            if (toViaStations is null) return null;

            stations = new List<ApiStation>(toViaStations);
            stations.AddRange(viaBetweenStations);
            stations.AddRange(viaFromStations);

            PanelName = $"{From.Station.Name} - {To.Station.Name} přes {Vias[0].Station.Name} a {Vias[1].Station.Name}";
        } else if (Vias.Count == 1) {
            var viaFromStations = FindPathBetweenPoints(From, Vias[0]);
            if (viaFromStations is null) return null;

            viaFromStations.RemoveAt(0);

            var toViaStations = FindPathBetweenPoints(Vias[0], To);
            if (toViaStations is null) return null;

            stations = new List<ApiStation>(toViaStations);
            stations.AddRange(viaFromStations);

            PanelName = $"{From.Station.Name} - {To.Station.Name} přes {Vias[0].Station.Name}";
        } else {
            stations = FindPathBetweenPoints(From, To);
            PanelName = From.Station.Name + " - " + To.Station.Name;
        }

        if (stations is null) return null;

        int maximum = stations.Count - 1;
        var selectedPath = new ApiStation[maximum + 1];

        for (int i = 0; i <= maximum; i++) {
            var station = stations[maximum - i];

            StationsList.Items.Add(station.Name);
            selectedPath[i] = station;
        }

        return selectedPath;
    }

    /// <summary>
    ///     Finds the shortest path between two graph nodes using the A* algorithm, using straight-line
    ///     distance as the heuristic.
    /// </summary>
    /// <param name="node1">The source node.</param>
    /// <param name="node2">The destination node.</param>
    /// <returns>
    ///     An ordered list of stations forming the shortest path from <paramref name="node2" /> back
    ///     to <paramref name="node1" /> (reversed path), or <see langword="null" /> if either node has
    ///     no connections or no path exists.
    /// </returns>
    private static List<ApiStation>? FindPathBetweenPoints(AStarNode node1, AStarNode node2) {
        if (node1.Connections.Count == 0 || node2.Connections.Count == 0)
            return null;

        int counter = 1;

        List<AStarNode> evaluated = [node1];
        Dictionary<int, double> distances = new() { { node1.Station.ID, 0 } };

        while (evaluated.Count > 0) {
            AStarNode current = GetNearestBoundaryNode(evaluated, distances, node2.Station);
            evaluated.Remove(current);

            if (current.Station.ID == node2.Station.ID) break;

            if (current.Connections.Count == 0)
                continue;

            counter++;

            double distance = distances[current.Station.ID];

            for (int i = 0; i < current.Connections.Count; i++) {
                var connection = current.Connections[i];

                var newDistance = distance + connection.Distance;

                if (!distances.TryGetValue(connection.Node.Station.ID, out double value) ||
                    value >= newDistance) {
                    connection.Node.Parent = current;

                    if (distances.ContainsKey(connection.Node.Station.ID))
                        distances[connection.Node.Station.ID] = newDistance;
                    else
                        distances.Add(connection.Node.Station.ID, newDistance);

                    evaluated.Add(connection.Node);
                }
            }
        }

        AStarNode? lastNode = node2;
        bool found = false;

        List<ApiStation> stations = [];

        for (int i = 0; i < counter; i++) {
            stations.Add(lastNode.Station);

            if (lastNode.Station.ID == node1.Station.ID) {
                found = true;
                break;
            } else if (lastNode.Parent is null)
                break;
            else
                lastNode = lastNode.Parent;
        }

        if (!found) return null;

        return stations;
    }

    /// <summary>
    ///     Returns the node from <paramref name="nodes" /> that has the lowest estimated total cost
    ///     (accumulated distance plus straight-line heuristic to <paramref name="targetStation" />).
    /// </summary>
    /// <param name="nodes">The candidate nodes to evaluate.</param>
    /// <param name="distances">A dictionary mapping station IDs to their accumulated travel distances from the origin.</param>
    /// <param name="targetStation">The destination station used to compute the heuristic distance.</param>
    /// <returns>The node with the minimum estimated total path cost.</returns>
    private static AStarNode GetNearestBoundaryNode(List<AStarNode> nodes, Dictionary<int, double> distances,
        ApiStation targetStation) {
        double? shortestDistance = null;
        AStarNode? shortestNode = null;

        for (int i = 0; i < nodes.Count; i++) {
            var node = nodes[i];

            var distance = distances[node.Station.ID] + GetDistanceBetweenNodes(new Point(node.Station.Longitude!.Value, node.Station.Latitude!.Value), new Point(targetStation.Longitude!.Value, targetStation.Latitude!.Value));

            if (distance < shortestDistance ||
                shortestDistance is null) {
                shortestNode = node;
                shortestDistance = distance;
            }
        }

        return shortestNode!;
    }

    /// <summary>
    ///     Returns <see langword="true" /> if the connection between two stations is part of the
    ///     currently selected route.
    /// </summary>
    /// <param name="station1">The first station of the connection.</param>
    /// <param name="station2">The second station of the connection.</param>
    /// <returns>
    ///     <see langword="true" /> if <see cref="SelectedPath" /> contains both stations adjacent to
    ///     each other; otherwise <see langword="false" />.
    /// </returns>
    private bool IsInSelectedPath(ApiStation station1, ApiStation station2) {
        for (int i = 0; i < SelectedPath?.Length; i++) {
            if (SelectedPath[i].ID != station1.ID) continue;

            if (i > 0 && SelectedPath[i - 1].ID == station2.ID) return true;
            if (i < SelectedPath.Length - 1 && SelectedPath[i + 1].ID == station2.ID) return true;
        }

        return false;
    }

    /// <summary>Handles the click event of the save button by closing the dialog with a positive result.</summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void SaveButton_Click(object sender, RoutedEventArgs e) {
        DialogResult = true;

        Close();
    }
}
