namespace BRISALIO.Client.Models;

/// <summary>
/// A train's live velocity (km/h) and the signal ahead of it: its name, the speed it allows (km/h) and its
/// distance (m); SignalName is null where there is no signal ahead.
/// </summary>
public readonly record struct TrainVelocityInfo(int Velocity, string? SignalName, double SignalSpeed, double SignalDistance);
