namespace BRISALIO.Client.Models;

/// <summary>
/// A stop of a train's timetable joined with the events that happened there: planned times, delays in minutes,
/// what was confirmed and what was cancelled.
/// </summary>
public class TrainStop
{
    public int StationID { get; init; }
    public string? StationName { get; init; }
    public TimetableStopType StopType { get; init; }
    public DateTime? Arrival { get; init; }
    public DateTime? Departure { get; init; }
    public string? Track { get; init; }
    public int? Line { get; init; }
    /// <summary>The category the train arrives with; null at the first stop.</summary>
    public string? CategoryArr { get; init; }
    /// <summary>The category the train departs with; null at the last stop.</summary>
    public string? CategoryDep { get; init; }

    public bool ArrivalConfirmed { get; set; }
    public bool DepartureConfirmed { get; set; }
    public int? ArrivalDelay { get; set; }
    public int? DepartureDelay { get; set; }
    public bool IsCancelledArr { get; set; }
    public bool IsCancelledDep { get; set; }

    /// <summary>
    /// The kind of the train at this stop, from the first letter of its category (E, M: express, R: regional,
    /// P: empty stock); at the last stop from the category it arrives with. Null for any other train.
    /// </summary>
    public TrainCategory? GetCategory(bool isLast)
    {
        string? category = isLast ? CategoryArr : CategoryDep ?? CategoryArr;
        return category?.TrimStart().FirstOrDefault() switch
        {
            'E' or 'M' => TrainCategory.Ex,
            'R' => TrainCategory.Os,
            'P' => TrainCategory.Sv,
            _ => null,
        };
    }
}

public enum TrainCategory
{
    Ex,
    Os,
    Sv,
}
