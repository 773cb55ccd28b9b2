namespace BRISALIO.Client.Models;

/// <summary>
/// A stop of a train's timetable as the server sends it.
/// </summary>
public class TimetableStop
{
    public TimetableStopType StopType { get; set; }
    public int StationID { get; set; }
    public string? Category { get; set; }
    public DateTime? Arrival { get; set; }
    public DateTime? Departure { get; set; }
    public string? Platform { get; set; }
    public int? Track { get; set; }
    public int? Line { get; set; }
    public string? StationName { get; set; }
}
