using System.Collections.Generic;

namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents the list of stations and the connections between them.
    /// </summary>
    public record StationsReponse(List<ApiStation> Stations, List<ApiStationConnection> StationConnections)
    {
    }
}
