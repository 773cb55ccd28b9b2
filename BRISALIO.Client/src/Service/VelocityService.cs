/*
 * Polls a JSON list of trains over HTTP every five seconds on a background task and keeps the
 * latest list in a dictionary keyed by run ID. Lookups by run ID give a train's velocity, its
 * next-signal data or its vehicle names. Each read replaces the dictionary reference whole, so a
 * lookup sees either the old list or the new one. OnlineChanged is raised only when the list turns
 * from readable to unreadable or back.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;
using BRISALIO.Client.Models;

namespace BRISALIO.Client.Service;

/// <summary>
/// Reads the game's public list of trains of the chosen server: their velocities, the signals ahead and their vehicles.
/// </summary>
internal class VelocityService
{
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

    private readonly HttpClient _client = new() { Timeout = TimeSpan.FromSeconds(10) };
    private Dictionary<Guid, OpenTrain> _trains = [];
    private CancellationTokenSource? _cts;

    public event OnlineChangedEventHandler? OnlineChanged;

    public bool IsWorking { get; private set; }

    /// <summary>
    /// Starts reading the list at <paramref name="url"/> every few seconds; called again, it stops the former reading first.
    /// </summary>
    public void Start(string url)
    {
        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        CancellationToken token = _cts.Token;
        _ = Task.Run(() => RunAsync(url, token));
    }

    public bool TryGetTrainVelocityInfo(Guid runId, out TrainVelocityInfo info)
    {
        // An unknown run ID and a train without TrainData both give false.
        if (_trains.TryGetValue(runId, out OpenTrain? train) && train.TrainData is { } data)
        {
            // Velocity is rounded to whole km/h, e.g. 59.6 becomes 60.
            info = new TrainVelocityInfo((int)Math.Round(data.Velocity), data.SignalInFront,
                data.SignalInFrontSpeed, data.DistanceToSignalInFront);
            return true;
        }
        info = default;
        return false;
    }

    public bool TryGetTrainComposition(Guid runId, out IEnumerable<string> carriages)
    {
        // A null or empty vehicle list counts as unknown and gives false.
        if (_trains.TryGetValue(runId, out OpenTrain? train) && train.Vehicles is { Count: > 0 } vehicles)
        {
            carriages = vehicles;
            return true;
        }
        carriages = [];
        return false;
    }

    private async Task RunAsync(string url, CancellationToken token)
    {
        using var timer = new PeriodicTimer(Interval);
        try
        {
            do
            {
                // The do-loop reads once at once, then waits five seconds between later reads;
                // cancelling the token ends the wait and the loop.
                await ReadAsync(url, token);
            }
            while (await timer.WaitForNextTickAsync(token));
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
    }

    private async Task ReadAsync(string url, CancellationToken token)
    {
        bool working;
        try
        {
            using Stream stream = await _client.GetStreamAsync(url, token);
            TrainList? list = await JsonSerializer.DeserializeAsync<TrainList>(stream, JsonSerializerOptions.Web, token);
            // Only a result of true with a data list counts as working; otherwise the dictionary
            // is emptied so no stale trains are reported.
            working = list is { Result: true, Data: not null };
            // ToDictionary throws on a repeated run ID, and the catch below then treats the read
            // as not working.
            _trains = working ? list!.Data!.ToDictionary(x => x.RunId) : [];
        }
        catch (Exception) when (!token.IsCancellationRequested)
        {
            // Any failure other than cancellation counts as offline; a cancellation passes on to
            // RunAsync, which ends quietly.
            working = false;
            _trains = [];
        }

        // The event fires only on a change, not on every read.
        if (working != IsWorking)
        {
            IsWorking = working;
            OnlineChanged?.Invoke(working);
        }
    }

    // The shape of the game's list: "result" and "data" in camelCase, the trains' names in PascalCase (read case-insensitively).
    private record TrainList(bool Result, List<OpenTrain>? Data);

    private record OpenTrain(Guid RunId, List<string>? Vehicles, OpenTrainData? TrainData);

    private record OpenTrainData(double Velocity, string? SignalInFront, double SignalInFrontSpeed, double DistanceToSignalInFront);
}
