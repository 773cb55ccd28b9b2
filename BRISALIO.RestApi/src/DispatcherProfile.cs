using System;

namespace BRISALIO.RestApi
{
    /// <summary>
    /// Represents one shift of a dispatcher at a station, in game time and in local time.
    /// EndTime is null while the shift lasts.
    /// </summary>
    public record DispatcherProfile(string Username, string SteamId, DateTime StartTime, DateTime StartTimeLocal, DateTime? EndTime, DateTime? EndTimeLocal)
    {
    }
}
