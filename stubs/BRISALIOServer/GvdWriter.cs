// Stand-in for the BRISALIO server (which can't be had here): writes the binary answers of GetGVD and GetEvents
// in the layout the client's BinaryDeserializer reads (little-endian BinaryWriter, DateTimes as Int64 ticks).
using BRISALIO.RestApi;

namespace BRISALIOServer;

public static class GvdWriter
{
    public static byte[] WriteGvd(ServerState state, Session session)
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);

        var trains = state.SessionTrains(session).ToList();
        w.Write(trains.Count);
        foreach (var t in trains)
            WriteTrain(w, state, t);
        w.Write(state.Trains.SelectMany(t => t.Events).Where(state.HasCome).Select(e => e.Id).DefaultIfEmpty().Max());

        var shifts = state.Dispatchers.Where(state.OnDuty).ToList();
        w.Write(shifts.Count);
        foreach (var s in shifts)
            WriteDispatcher(w, state, s);
        w.Write(shifts.Select(s => s.Id).DefaultIfEmpty().Max());

        w.Flush();
        return ms.ToArray();
    }

    public static byte[] WriteEvents(ServerState state, Session session, ulong lastEvent, ulong lastDispatcher)
    {
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);

        var events = state.SessionTrains(session)
            .SelectMany(t => t.Events.Where(e => e.Id > lastEvent && state.HasCome(e)).Select(e => (Train: t, Event: e)))
            .OrderBy(x => x.Event.Id).ToList();
        w.Write(events.Count);
        foreach (var (t, e) in events)
            WriteEvent(w, state, e, t.Id);
        w.Write(state.Trains.SelectMany(t => t.Events).Where(state.HasCome).Select(e => e.Id).Append(lastEvent).Max());

        var onDuty = state.Dispatchers.Where(state.OnDuty).ToList();
        var shifts = onDuty.Where(s => s.Id > lastDispatcher).ToList();
        w.Write(shifts.Count);
        foreach (var s in shifts)
            WriteDispatcher(w, state, s);
        w.Write(shifts.Select(s => s.Id).Append(lastDispatcher).Max());

        w.Write(onDuty.Count);
        foreach (var s in onDuty)
            w.Write(s.Id);

        w.Flush();
        return ms.ToArray();
    }

    private static void WriteTrain(BinaryWriter w, ServerState state, TrainData t)
    {
        byte flags = (byte)((t.Category.Length > 0 ? 1 : 0) | (t.MaxSpeed != null ? 2 : 0) | (t.Length != null ? 4 : 0)
            | (t.Weight != null ? 8 : 0) | 16);
        w.Write(flags);
        w.Write(t.Id);
        w.Write(t.RunId.ToByteArray());
        w.Write(t.Number);
        if (t.Category.Length > 0)
            w.Write(t.Category);
        if (t.MaxSpeed is ushort maxSpeed)
            w.Write(maxSpeed);
        w.Write(state.Velocity(t));
        if (t.Length is ushort length)
            w.Write(length);
        if (t.Weight is ushort weight)
            w.Write(weight);
        w.Write(t.LocoType);

        var events = t.Events.Where(state.HasCome).ToList();
        w.Write((ushort)events.Count);
        foreach (var e in events)
            WriteEvent(w, state, e, null);

        w.Write((ushort)t.Stops.Count);
        string category = t.Category;
        foreach (var s in t.Stops)
        {
            bool newCategory = s.Category != null && s.Category != category;
            flags = (byte)((s.Arrival != null ? 1 : 0) | (s.Departure != null ? 2 : 0) | (newCategory ? 4 : 0)
                | (s.Platform != null ? 8 : 0) | (s.Track != null ? 16 : 0) | (s.Line != null ? 32 : 0));
            w.Write(flags);
            w.Write((byte)s.StopType);
            w.Write(s.StationId);
            if (newCategory)
                w.Write(category = s.Category!);
            if (s.Arrival is int arrival)
                w.Write(state.Game(arrival).Ticks);
            if (s.Departure is int departure)
                w.Write(state.Game(departure).Ticks);
            if (s.Platform != null)
                w.Write(s.Platform);
            if (s.Track is int track)
                w.Write(track);
            if (s.Line is int line)
                w.Write(line);
        }
    }

    private static void WriteEvent(BinaryWriter w, ServerState state, EventData e, ulong? trainId)
    {
        byte flags = (byte)((e.StationId != null ? 1 : 0) | (e.Delay != null ? 2 : 0) | (e.Player != null ? 8 : 0)
            | (trainId != null ? 64 : 0));
        w.Write(flags);
        w.Write(e.Id);
        if (e.StationId is int stationId)
            w.Write(stationId);
        if (e.Delay is short delay)
            w.Write(delay);
        w.Write(state.Game(e.Minute).Ticks);
        w.Write(state.Local(e.Minute).Ticks);
        w.Write((byte)e.Type);
        w.Write((byte)TrainEventFlags.None);
        if (e.Player != null)
        {
            w.Write(e.Player.SteamId);
            w.Write(e.Player.Username);
            w.Write(e.Player.FullName ?? "");
        }
        if (trainId is ulong id)
            w.Write(id);
    }

    private static void WriteDispatcher(BinaryWriter w, ServerState state, ShiftData s)
    {
        w.Write((byte)(s.FullName != null ? 1 : 0));
        w.Write(s.Id);
        w.Write(s.SteamId);
        w.Write(s.Username);
        if (s.FullName != null)
            w.Write(s.FullName);
        w.Write(s.StationId);
        w.Write(state.Game(s.Start).Ticks);
        w.Write(state.Local(s.Start).ToUniversalTime().Ticks);
    }
}
