namespace BRISALIO.Client.Models;

/// <summary>
/// A dispatcher on duty at a station.
/// </summary>
public class Dispatcher
{
    public ulong ID { get; set; }
    public string SteamID { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string? FullName { get; set; }
    public int StationID { get; set; }
    public DateTime ShiftStart { get; set; }
    public DateTime ShiftStartUTC { get; set; }
}
