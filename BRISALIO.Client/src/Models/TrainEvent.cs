namespace BRISALIO.Client.Models;

/// <summary>
/// Something that happened to a train: its creation, a crew change, an arrival, a departure, a cancellation…
/// </summary>
public class TrainEvent
{
    public ulong ID { get; set; }
    public ulong TrainID { get; set; }
    public int? StationID { get; set; }
    public short? Delay { get; set; }
    /// <summary>Game time of the event.</summary>
    public DateTime Time { get; set; }
    /// <summary>Local time when it was recorded.</summary>
    public DateTime Timestamp { get; set; }
    public TrainEventType Type { get; set; }
    public TrainEventFlags Flags { get; set; }
    public string? Data { get; set; }
    public Player? Player { get; set; }
    public ulong? ChainedEvent { get; set; }
    public bool IsRevoked { get; set; }
}

public record Player(string? SteamID, string? Username, string? FullName);
