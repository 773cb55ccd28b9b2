/*
 * Builds train, event and dispatcher records byte by byte in the layout BinaryDeserializer reads,
 * then checks what ReadTrain, ReadEvent and ReadDispatcher return and how Train.ComputeStops joins
 * timetable stops with events into TrainStops. Every time is written as a minute offset from T0,
 * so expected arrivals, departures and delays read as minute differences. Each record starts with
 * a flag byte whose bits say which optional fields follow, and the fields come in a fixed order
 * the reader must match.
 */
using BRISALIO.Client;
using BRISALIO.Client.Models;
using BRISALIO.Client.Serializers;

public class TrainDataTests
{
    private static readonly DateTime T0 = new(2026, 12, 18, 12, 0, 0);
    /// <summary>
    /// A fresh Guid on each run; the tests only compare it with what was written, so any value
    /// works.
    /// </summary>
    private static readonly Guid RunId = Guid.NewGuid();

    /// <summary>
    /// One event to write: null optionals are left out and flagged absent, and Minute is the offset
    /// from T0.
    /// </summary>
    private record Evt(ulong ID, TrainEventType Type, int? Station, short? Delay = null, int Minute = 0,
        Player? Player = null, bool Revoked = false, ulong? Chained = null, ulong? TrainID = null);

    private static void WriteEvent(BinaryWriter w, Evt e)
    {
        // Flag bits are 1 station, 2 delay, 8 player, 16 chained event, 32 revoked and 64 own
        // train ID; the value 4 is never set by this writer. For example, a revoked event with a
        // station gets 1 | 32 = 33.
        byte flags = (byte)((e.Station != null ? 1 : 0) | (e.Delay != null ? 2 : 0) | (e.Player != null ? 8 : 0)
            | (e.Chained != null ? 16 : 0) | (e.Revoked ? 32 : 0) | (e.TrainID != null ? 64 : 0));
        w.Write(flags);
        w.Write(e.ID);
        if (e.Station != null) w.Write(e.Station.Value);
        if (e.Delay != null) w.Write(e.Delay.Value);
        // Two tick values follow, both set to the same moment, so the reader's field order stays
        // aligned.
        w.Write(T0.AddMinutes(e.Minute).Ticks);
        w.Write(T0.AddMinutes(e.Minute).Ticks);
        w.Write((byte)e.Type);
        w.Write((byte)TrainEventFlags.None);
        // Player fields go in SteamID, Username, FullName order; a null string among them would
        // make BinaryWriter.Write throw.
        if (e.Player != null)
        {
            w.Write(e.Player.SteamID!);
            w.Write(e.Player.Username!);
            w.Write(e.Player.FullName!);
        }
        if (e.Chained != null) w.Write(e.Chained.Value);
        if (e.TrainID != null) w.Write(e.TrainID.Value);
    }

    /// <summary>
    /// A train from station 1 to 4 as the server sends it: the category changes at station 3 and is inherited
    /// at 2 and 4; no length flag, and the train's own category only where one is given.
    /// </summary>
    private static BinaryReader TrainBytes(Evt[] events, string? category = "EIJ")
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // Bit 1 adds the category. The set bits 2, 8 and 16 go with the max speed, velocity and
        // weight written below, and the clear bit 4 leaves Length null, as the first test expects.
        w.Write((byte)(0b11010 | (category != null ? 1 : 0))); // category, max speed, weight, velocity
        // Train ID 7, which events written without their own train ID are expected to inherit.
        w.Write(7UL);
        w.Write(RunId.ToByteArray());
        w.Write("14101");
        if (category != null) w.Write(category);
        w.Write((ushort)160);
        w.Write((short)87);
        w.Write((ushort)420);
        w.Write("EP07");
        // Event count as a ushort, then each event in WriteEvent's layout.
        w.Write((ushort)events.Length);
        foreach (Evt e in events)
            WriteEvent(w, e);
        (int station, int? arr, int? dep, string? category)[] stops =
            [(1, null, 0, "EIJ"), (2, 10, 12, null), (3, 20, 25, "ROJ"), (4, 40, null, null)];
        // Four stops in minutes from T0: station 1 departs at 0; station 2 arrives at 10 and
        // departs at 12; station 3 arrives at 20 and departs at 25; station 4 arrives at 40. Only
        // 1 (EIJ) and 3 (ROJ) carry a category.
        w.Write((ushort)stops.Length);
        foreach (var (station, arr, dep, stopCategory) in stops)
        {
            // Stop flags: 1 arrival, 2 departure, 4 category, with 16 set on every stop. Each stop
            // ends with a track number of station + 1, so station 3 gets 4.
            w.Write((byte)((arr != null ? 1 : 0) | (dep != null ? 2 : 0) | (stopCategory != null ? 4 : 0) | 16));
            w.Write((byte)TimetableStopType.CommercialStop);
            w.Write(station);
            if (stopCategory != null) w.Write(stopCategory);
            if (arr != null) w.Write(T0.AddMinutes(arr.Value).Ticks);
            if (dep != null) w.Write(T0.AddMinutes(dep.Value).Ticks);
            w.Write(station + 1);
        }
        stream.Position = 0;
        return new BinaryReader(stream);
    }

    /// <summary>
    /// Reads the train and runs ComputeStops, which fills TrainStops and the derived state (online,
    /// driver, cancellations) the later tests check.
    /// </summary>
    private static Train ReadComputed(params Evt[] events)
    {
        Train train = BinaryDeserializer.ReadTrain(TrainBytes(events));
        train.ComputeStops();
        return train;
    }

    [Fact]
    public void ReadTrain_ReadsFlaggedFieldsEventsAndInheritsStopCategories()
    {
        Train train = BinaryDeserializer.ReadTrain(TrainBytes([new Evt(5, TrainEventType.Creation, 1)]));

        Assert.Equal(7UL, train.ID);
        Assert.Equal(RunId, train.RunID);
        Assert.Equal(("14101", "EIJ", "EP07"), (train.Number, train.Category, train.LocoType));
        Assert.Equal((ushort?)160, train.MaxSpeed);
        Assert.Equal(87, train.Velocity);
        Assert.Null(train.Length);
        Assert.Equal((ushort?)420, train.Weight);
        // The event was written without its own train ID, so it is expected to carry the train's
        // ID 7.
        Assert.Equal(7UL, Assert.Single(train.Events).TrainID);
        // Stations 2 and 4 have no category of their own and take the one of the stop before them.
        Assert.Equal(["EIJ", "EIJ", "ROJ", "ROJ"], train.TimetableStops.Select(x => x.Category));
        Assert.Equal(T0.AddMinutes(25), train.TimetableStops[2].Departure);
        Assert.Equal(4, train.TimetableStops[2].Track);
    }

    [Fact]
    public void ReadTrain_ReadsNoCategoryWhereNotFlagged()
    {
        Train train = BinaryDeserializer.ReadTrain(TrainBytes([], category: null));

        // With the category bit clear, the train's Category is expected to be empty rather than
        // null, and the stop categories are unaffected.
        Assert.Equal(("14101", "", "EP07"), (train.Number, train.Category, train.LocoType));
        Assert.Equal(["EIJ", "EIJ", "ROJ", "ROJ"], train.TimetableStops.Select(x => x.Category));
    }

    [Fact]
    public void ReadEvent_ReadsPlayerChainRevocationAndOwnTrainId()
    {
        var stream = new MemoryStream();
        WriteEvent(new BinaryWriter(stream), new Evt(9, TrainEventType.CrewChange, null, Player: new("765", "jan", "Jan K"),
            Revoked: true, Chained: 3, TrainID: 42));
        stream.Position = 0;

        // The second argument 7 is the train's ID; the event's own ID 42 is expected to take its
        // place.
        TrainEvent evt = BinaryDeserializer.ReadEvent(new BinaryReader(stream), 7);

        Assert.Equal((9UL, 42UL, TrainEventType.CrewChange), (evt.ID, evt.TrainID, evt.Type));
        Assert.Null(evt.StationID);
        Assert.Equal(new Player("765", "jan", "Jan K"), evt.Player);
        Assert.Equal(3UL, evt.ChainedEvent);
        Assert.True(evt.IsRevoked);
    }

    [Fact]
    public void ReadDispatcher_ReadsFullNameOnlyWhenFlagged()
    {
        var stream = new MemoryStream();
        var w = new BinaryWriter(stream);
        // Two dispatcher records back to back, with the full-name flag 1 and then 0, so the second
        // read only works if the first consumed exactly its own bytes. ShiftStart is expected to
        // be the first long, T0.
        foreach (string? fullName in new[] { "Anna Nowak", null })
        {
            w.Write((byte)(fullName != null ? 1 : 0));
            w.Write(11UL);
            w.Write("7656");
            w.Write("anna");
            if (fullName != null) w.Write(fullName);
            w.Write(3);
            w.Write(T0.Ticks);
            w.Write(T0.AddHours(-1).Ticks);
        }
        stream.Position = 0;
        var r = new BinaryReader(stream);

        Dispatcher first = BinaryDeserializer.ReadDispatcher(r);
        Dispatcher second = BinaryDeserializer.ReadDispatcher(r);

        Assert.Equal(("anna", "Anna Nowak", 3, T0), (first.Username, first.FullName, first.StationID, first.ShiftStart));
        Assert.Null(second.FullName);
        Assert.Equal((11UL, 3), (second.ID, second.StationID));
    }

    [Fact]
    public void ComputeStops_JoinsTimetableAndEvents()
    {
        Train train = ReadComputed(
            new Evt(1, TrainEventType.Creation, 1, Minute: -5),
            new Evt(2, TrainEventType.Departure, 1, Delay: 2, Minute: 2),
            new Evt(3, TrainEventType.Arrival, 2, Minute: 13),
            new Evt(4, TrainEventType.Departure, 2, Minute: 15));

        List<TrainStop> stops = train.TrainStops;
        Assert.Equal([1, 2, 3, 4], stops.Select(x => x.StationID));
        // Timetable times at station 2 stay 10 and 12, while events at minutes 13 and 15 confirm
        // both sides with delays of 3 (13 - 10, 15 - 12).
        Assert.Equal((T0.AddMinutes(10), T0.AddMinutes(12)), (stops[1].Arrival, stops[1].Departure));
        Assert.Equal((true, 2), (stops[0].DepartureConfirmed, stops[0].DepartureDelay));
        Assert.Equal((true, true, 3, 3), (stops[1].ArrivalConfirmed, stops[1].DepartureConfirmed, stops[1].ArrivalDelay, stops[1].DepartureDelay));
        Assert.False(stops[2].ArrivalConfirmed);
        // The first stop has no arrival category and the last no departure category; at station 3
        // the train arrives as EIJ and leaves as ROJ.
        Assert.Equal((null, "EIJ"), (stops[0].CategoryArr, stops[0].CategoryDep));
        Assert.Equal(("EIJ", "ROJ"), (stops[2].CategoryArr, stops[2].CategoryDep));
        Assert.Equal(("ROJ", null), (stops[3].CategoryArr, stops[3].CategoryDep));
        // Track is expected as the string "5" for station 4 (4 + 1).
        Assert.Equal("5", stops[3].Track);
        // Expected online after these events, and not user controlled, since no crew change event
        // names a player.
        Assert.True(train.IsOnline);
        Assert.False(train.IsUserControlled);
    }

    [Fact]
    public void ComputeStops_IgnoresRevokedEvents()
    {
        // The departure at station 1 is revoked itself, and the transit at station 2 is revoked by
        // the later Revoke event chained to ID 2, so no stop should be confirmed.
        Train train = ReadComputed(
            new Evt(1, TrainEventType.Departure, 1, Revoked: true),
            new Evt(2, TrainEventType.Transit, 2, Minute: 11),
            new Evt(3, TrainEventType.Revoke, 2, Chained: 2));

        Assert.DoesNotContain(train.TrainStops, x => x.ArrivalConfirmed || x.DepartureConfirmed);
    }

    [Fact]
    public void ComputeStops_TransitConfirmsBothWithDelayFromTime()
    {
        // A transit at station 3 at minute 24 confirms both sides: 24 - 20 = 4 against the arrival
        // and 24 - 25 = -1 against the departure.
        Train train = ReadComputed(new Evt(1, TrainEventType.Transit, 3, Minute: 24));

        TrainStop stop = train.TrainStops[2];
        Assert.Equal((true, true, 4, -1), (stop.ArrivalConfirmed, stop.DepartureConfirmed, stop.ArrivalDelay, stop.DepartureDelay));
    }

    [Fact]
    public void ComputeStops_CancellationAtStationEndsTrainThere()
    {
        Train train = ReadComputed(
            new Evt(1, TrainEventType.Creation, 1),
            new Evt(2, TrainEventType.Arrival, 2, Minute: 10),
            new Evt(3, TrainEventType.Cancellation, 2, Minute: 14));

        // Cancelled at station 2 after arriving there: station 2 keeps its arrival but loses its
        // departure, every later stop is cancelled both ways, and the train is expected offline.
        Assert.Equal([false, false, true, true], train.TrainStops.Select(x => x.IsCancelledArr));
        Assert.Equal([false, true, true, true], train.TrainStops.Select(x => x.IsCancelledDep));
        Assert.False(train.IsOnline);
    }

    [Fact]
    public void ComputeStops_CancellationEnRouteEndsTrainAfterLastStopReached()
    {
        Train train = ReadComputed(
            new Evt(1, TrainEventType.Departure, 2, Minute: 12),
            new Evt(2, TrainEventType.Cancellation, null, Minute: 16));

        // Departed station 2 at minute 12, then cancelled with no station at 16: station 2 keeps
        // both sides, while stations 3 and 4, not yet reached, are cancelled both ways.
        Assert.Equal([false, false, true, true], train.TrainStops.Select(x => x.IsCancelledArr));
        Assert.Equal([false, false, true, true], train.TrainStops.Select(x => x.IsCancelledDep));
    }

    [Fact]
    public void Driver_IsThePlayerOfTheLastCrewChange()
    {
        var player = new Player("765", "jan", "");
        Train train = ReadComputed(
            new Evt(1, TrainEventType.CrewChange, 1, Player: player),
            new Evt(2, TrainEventType.CrewChange, 2, Minute: 11));

        // A later crew change without a player leaves no driver. With only the first crew change,
        // its player is the driver and the train counts as user controlled.
        Assert.Null(train.Driver);
        Train driven = ReadComputed(new Evt(1, TrainEventType.CrewChange, 1, Player: player));
        Assert.Equal(player, driven.Driver);
        Assert.True(driven.IsUserControlled);
    }

    /// <summary>
    /// The departure category is used unless the stop is last or has none; then the arrival
    /// category is used. MPE with no departure gives Ex, ROJ/PWJ gives Sv from PWJ but Os from ROJ
    /// at the last stop, and TME maps to no category.
    /// </summary>
    [Theory]
    [InlineData("EIJ", "EIJ", false, TrainCategory.Ex)]
    [InlineData("MPE", null, false, TrainCategory.Ex)]
    [InlineData("ROJ", "PWJ", false, TrainCategory.Sv)]
    [InlineData("ROJ", "PWJ", true, TrainCategory.Os)]
    [InlineData("TME", "TME", false, null)]
    public void GetCategory_ReadsDepartureCategoryOrArrivalAtLastStop(string? arrival, string? departure, bool isLast, TrainCategory? expected)
    {
        var stop = new TrainStop { CategoryArr = arrival, CategoryDep = departure };

        Assert.Equal(expected, stop.GetCategory(isLast));
    }

    [Fact]
    public void GetNextStationID_SkipsEventsWithoutStationOrRevoked()
    {
        List<TrainEvent> events =
        [
            new() { StationID = 1 },
            new() { StationID = 2, IsRevoked = true },
            new() { StationID = null },
            new() { StationID = 3 },
        ];

        // Searches from the given index, forward when true and backward when false, skipping
        // revoked entries and those without a station. Backward from 2 finds 1, forward from 1
        // finds 3, and a start outside the list finds nothing.
        Assert.Equal(1, events.GetNextStationID(2, false));
        Assert.Equal(3, events.GetNextStationID(1, true));
        Assert.Null(events.GetNextStationID(4, true));
        Assert.Null(events.GetNextStationID(-1, false));
    }
}
