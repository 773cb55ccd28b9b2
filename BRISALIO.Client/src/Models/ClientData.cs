namespace BRISALIO.Client.Models;

/// <summary>
/// Holds what the client knows of the server: the user, the stations, the trains and dispatchers of the open
/// panels, the server time and the theme.
/// </summary>
public class ClientData
{
    public class UserData(int? id, string username, string? email, UserRole role)
    {
        public int? ID { get; } = id;
        public string Username { get; } = username;
        public string? Email { get; } = email;
        public UserRole Role { get; } = role;
    }

    private TimeSpan _serverTimeOffset;
    private Theme _theme;

    public UserData? User { get; set; }
    public string Server { get; set; } = string.Empty;

    public List<ApiStation> ServerStations { get; set; } = [];
    public List<ApiStationConnection> StationConnections { get; set; } = [];

    /// <summary>
    /// Stopwatch timestamp of the last download; 0 asks for the whole timetable again.
    /// </summary>
    public long LastDataDownload { get; set; }

    public ReaderWriterLockSlim TrainsLock { get; } = new();
    public ReaderWriterLockSlim DispatchersLock { get; } = new();
    public List<Train> Trains { get; } = [];
    public List<Dispatcher> Dispatchers { get; } = [];
    public ulong LastEvent { get; set; }
    public ulong LastDispatcher { get; set; }

    public DateTime ServerTime => DateTime.Now + _serverTimeOffset;

    public Theme Theme
    {
        get => _theme;
        set
        {
            _theme = value;
            ThemeColors.Apply(value);
        }
    }

    public void SetTime(DateTime serverTime)
    {
        _serverTimeOffset = serverTime - DateTime.Now;
    }
}
