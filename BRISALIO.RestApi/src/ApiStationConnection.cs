namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents the API data transfer object for a station connection.
    /// </summary>
    public record ApiStationConnection(int Station1, int Station2, byte Priority)
    {
    }
}
