namespace BRISALIO.Client.Models;

/// <summary>
/// A train with its timetable and events; <see cref="ComputeStops"/> joins the two into <see cref="TrainStops"/>.
/// </summary>
public class Train
{
    public ulong ID { get; set; }
    public Guid RunID { get; set; }
    public string Number { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public ushort? MaxSpeed { get; set; }
    public short Velocity { get; set; }
    public ushort? Length { get; set; }
    public ushort? Weight { get; set; }
    public string LocoType { get; set; } = string.Empty;

    public List<TrainEvent> Events { get; } = [];
    public List<TimetableStop> TimetableStops { get; } = [];
    public List<TrainStop> TrainStops { get; private set; } = [];

    /// <summary>
    /// The train runs in the game now: it was created and has neither ended nor been cancelled.
    /// </summary>
    public bool IsOnline =>
        ValidEvents().Any(x => x.Type == TrainEventType.Creation)
        && !TrainStops.Any(x => x.IsCancelledDep)
        && TrainStops.LastOrDefault()?.ArrivalConfirmed != true;

    /// <summary>
    /// The player of the last crew change, or null while a bot drives.
    /// </summary>
    public Player? Driver => ValidEvents().LastOrDefault(x => x.Type == TrainEventType.CrewChange)?.Player;

    public bool IsUserControlled => Driver != null;

    /// <summary>
    /// The events that stand: neither flagged as revoked nor revoked by a later Revoke event.
    /// </summary>
    private IEnumerable<TrainEvent> ValidEvents()
    {
        var revoked = Events.Where(x => x.Type == TrainEventType.Revoke && x.ChainedEvent != null)
            .Select(x => x.ChainedEvent!.Value).ToHashSet();
        return Events.Where(x => x.Type != TrainEventType.Revoke && !x.IsRevoked && !revoked.Contains(x.ID));
    }

    public void ComputeStops()
    {
        var stops = new List<TrainStop>(TimetableStops.Count);
        for (int i = 0; i < TimetableStops.Count; i++)
        {
            TimetableStop stop = TimetableStops[i];
            stops.Add(new TrainStop
            {
                StationID = stop.StationID,
                StationName = stop.StationName,
                StopType = stop.StopType,
                Arrival = stop.Arrival,
                Departure = stop.Departure,
                Track = stop.Track?.ToString(),
                Line = stop.Line,
                CategoryArr = i > 0 ? TimetableStops[i - 1].Category : null,
                CategoryDep = i < TimetableStops.Count - 1 ? stop.Category : null,
            });
        }

        // Events come in order; each one confirms the first stop at its station from the current one on.
        int current = 0;
        foreach (TrainEvent evt in ValidEvents().OrderBy(x => x.ID))
        {
            int index = evt.StationID == null ? -1 : stops.FindIndex(current, x => x.StationID == evt.StationID);
            if (evt.Type == TrainEventType.Cancellation)
            {
                CancelFrom(stops, index);
                continue;
            }

            if (index == -1)
                continue;

            TrainStop trainStop = stops[index];
            switch (evt.Type)
            {
                case TrainEventType.Arrival:
                    trainStop.ArrivalConfirmed = true;
                    trainStop.ArrivalDelay = GetDelay(evt, trainStop.Arrival ?? trainStop.Departure);
                    break;
                case TrainEventType.Departure:
                    trainStop.DepartureConfirmed = true;
                    trainStop.DepartureDelay = GetDelay(evt, trainStop.Departure ?? trainStop.Arrival);
                    break;
                case TrainEventType.Transit:
                    trainStop.ArrivalConfirmed = trainStop.DepartureConfirmed = true;
                    trainStop.ArrivalDelay = GetDelay(evt, trainStop.Arrival ?? trainStop.Departure);
                    trainStop.DepartureDelay = GetDelay(evt, trainStop.Departure ?? trainStop.Arrival);
                    break;
                default:
                    continue;
            }
            current = index;
        }

        TrainStops = stops;
    }

    /// <summary>
    /// A cancellation at a stop of the timetable ends the train there; one elsewhere ends it after the last stop it
    /// reached.
    /// </summary>
    private static void CancelFrom(List<TrainStop> stops, int index)
    {
        if (index != -1)
            stops[index].IsCancelledDep = true;
        else
            index = stops.FindLastIndex(x => x.ArrivalConfirmed || x.DepartureConfirmed);

        for (int i = index + 1; i < stops.Count; i++)
            stops[i].IsCancelledArr = stops[i].IsCancelledDep = true;
    }

    private static int? GetDelay(TrainEvent evt, DateTime? planned)
    {
        if (evt.Delay != null)
            return evt.Delay;
        return planned == null ? null : (int)Math.Round((evt.Time - planned.Value).TotalMinutes);
    }
}
