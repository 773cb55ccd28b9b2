namespace BRISALIO.Client.Models;

/// <summary>
/// A station in the route search of the panel creation map, with its connections.
/// </summary>
public class AStarNode(ApiStation station)
{
    public ApiStation Station { get; } = station;
    public List<AStarConnection> Connections { get; } = [];
    public AStarNode? Parent { get; set; }
}

public record AStarConnection(AStarNode Node, double Distance);
