// Stand-in for the BRISALIO server (which can't be had here): the in-memory state, loaded from data.json.
// Times in the data are minutes relative to the server start; game time = local time + gameTimeOffsetMinutes.
using System.Text.Json;
using BRISALIO.RestApi;

namespace BRISALIOServer;

public record StationData(int Id, string SimrailId, string Name, bool IsControlled, double Latitude, double Longitude, PointType PointType, bool IsEntryPoint);

public record PlayerData(string SteamId, string Username, string? FullName);

public record EventData(TrainEventType Type, int? StationId, int Minute, short? Delay, PlayerData? Player)
{
    public ulong Id { get; set; }
}

public record StopData(int StationId, TimetableStopType StopType, string? Category, int? Arrival, int? Departure, int? Track, int? Line, string? Platform);

public record TrainData(ulong Id, Guid RunId, string Number, string Category, ushort? MaxSpeed, ushort? Length, ushort? Weight,
    string LocoType, List<string> Vehicles, List<StopData> Stops, List<EventData> Events);

public record ShiftData(ulong Id, int StationId, string SteamId, string Username, string? FullName, int Start, int? End);

public class UserData
{
    public int Id { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string Email { get; set; } = "";
    public UserRole Role { get; set; }
}

public class Session
{
    public Guid Token { get; init; }
    public int UserId { get; init; }
    public string Server { get; init; } = "";
    public string MachineId { get; init; } = "";
    public DateTime LastSeen { get; set; }
    public List<int> Stations { get; set; } = [];
}

/// <summary>Live position of a running train: velocity and the signal ahead.</summary>
public record LiveInfo(double Velocity, string SignalName, double SignalSpeed, double Distance);

public class ServerState
{
    public double GameTimeOffsetMinutes { get; set; }
    public bool AllowRegister { get; set; }
    public string ClientVersion { get; set; } = "";
    public List<string> Servers { get; set; } = [];
    public List<StationData> Stations { get; set; } = [];
    public List<ApiStationConnection> Connections { get; set; } = [];
    public List<UserData> Users { get; set; } = [];
    public List<TrainData> Trains { get; set; } = [];
    public List<ShiftData> Dispatchers { get; set; } = [];

    public readonly Lock Sync = new();
    public readonly Dictionary<Guid, Session> Sessions = [];
    private DateTime _start;

    public static ServerState Load(string path)
    {
        var state = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), JsonSerializerOptions.Web)!;
        state._start = DateTime.Now;
        ulong id = 1;
        foreach (var e in state.Trains.SelectMany(t => t.Events).OrderBy(e => e.Minute))
            e.Id = id++;
        return state;
    }

    public double NowMinutes => (DateTime.Now - _start).TotalMinutes;

    public DateTime GameNow => DateTime.SpecifyKind(DateTime.Now.AddMinutes(GameTimeOffsetMinutes), DateTimeKind.Unspecified);

    public DateTime Local(int minute) => _start.AddMinutes(minute);

    public DateTime Game(int minute) => DateTime.SpecifyKind(_start.AddMinutes(minute + GameTimeOffsetMinutes), DateTimeKind.Unspecified);

    public bool HasCome(EventData e) => e.Minute <= NowMinutes;

    public bool OnDuty(ShiftData s) => s.Start <= NowMinutes && (s.End == null || s.End > NowMinutes);

    /// <summary>Finds the live session of a token and marks it seen; drops it if it has expired.</summary>
    public Session? Touch(Guid token)
    {
        if (!Sessions.TryGetValue(token, out var session))
            return null;
        if (!IsLive(session))
        {
            Sessions.Remove(token);
            return null;
        }
        session.LastSeen = DateTime.Now;
        return session;
    }

    public static bool IsLive(Session s) => DateTime.Now - s.LastSeen < TimeSpan.FromMinutes(2);

    public IEnumerable<TrainData> SessionTrains(Session s) => Trains.Where(t => t.Stops.Any(x => s.Stations.Contains(x.StationId)));

    /// <summary>Where a train is now, or null when it is not running (not created yet, cancelled or at its last stop).</summary>
    public LiveInfo? Live(TrainData t)
    {
        var come = t.Events.Where(HasCome).ToList();
        if (!come.Any(e => e.Type == TrainEventType.Creation) || come.Any(e => e.Type == TrainEventType.Cancellation)
            || come.Any(e => e.Type == TrainEventType.Arrival && e.StationId == t.Stops[^1].StationId))
            return null;

        double m = NowMinutes - (come.LastOrDefault(e => e.Delay != null)?.Delay ?? 0);
        int i = t.Stops.FindIndex(s => (s.Departure ?? int.MaxValue) > m);
        var next = t.Stops[i];
        bool standing = i == 0 || (next.StopType != TimetableStopType.NoStop && next.Arrival <= m);
        double distance = 0;
        if (!standing)
        {
            var prev = t.Stops[i - 1];
            double from = (prev.Departure ?? prev.Arrival)!.Value, to = (next.Arrival ?? next.Departure)!.Value;
            distance = to > from ? 3000 * Math.Clamp((to - m) / (to - from), 0, 1) : 0;
        }
        var station = Stations.Single(s => s.Id == next.StationId);
        double signalSpeed = i == t.Stops.Count - 1 || (distance <= 400 && next.StopType != TimetableStopType.NoStop) ? 0
            : next.StopType == TimetableStopType.NoStop && station.PointType == PointType.Junction ? 40 : 160;
        return new LiveInfo(standing ? 0 : (t.MaxSpeed ?? 100) * 0.8, station.SimrailId + "_A", signalSpeed, distance);
    }

    public short Velocity(TrainData t) => (short)Math.Round(Live(t)?.Velocity ?? 0);
}
