/*
 * Tests VelocityService against a local HTTP listener that serves a fixed train-list reply. Serve
 * starts that listener on a free loopback port and returns the URL to pass to Start.
 * WaitForWorking polls IsWorking because the service updates it in the background. One test checks
 * the values read from a good list and a single OnlineChanged(true). The other checks that a false
 * result or an error status leaves the service not working and raises no event.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BRISALIO.Client.Models;
using BRISALIO.Client.Service;

public class VelocityServiceTests
{
    private static readonly Guid RunId = Guid.NewGuid();

    /// <summary>Answers every request on a free loopback port with the given status and body.</summary>
    private static (HttpListener Listener, string Url) Serve(HttpStatusCode status, string body)
    {
        // Binding to port 0 lets the OS pick a free port; the socket is stopped at once so
        // HttpListener can claim that port.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        string url = $"http://127.0.0.1:{port}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // Every request gets the same status and body, so repeated polls by the service
                // see identical data.
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = (int)status;
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        });
        return (listener, url + "trains-open?serverCode=pl1");
    }

    private static async Task<bool> WaitForWorking(VelocityService service, bool expected)
    {
        // Polls up to 100 times, 50 ms apart, giving the service about five seconds.
        for (int i = 0; i < 100 && service.IsWorking != expected; i++)
            await Task.Delay(50);
        return service.IsWorking == expected;
    }

    [Fact]
    public async Task ReadsVelocitySignalAndVehiclesOfTheGamesTrainList()
    {
        (HttpListener listener, string url) = Serve(HttpStatusCode.OK, $$$"""
            {"result":true,"data":[{"RunId":"{{{RunId}}}","TrainNoLocal":"40123","Vehicles":["EN57/EN57-1219"],
            "TrainData":{"Velocity":96.6,"SignalInFront":"DG_A","SignalInFrontSpeed":40,"DistanceToSignalInFront":1286.5}}]}
            """);
        using HttpListener server = listener;
        var service = new VelocityService();
        var changes = new List<bool>();
        service.OnlineChanged += changes.Add;

        service.Start(url);

        Assert.True(await WaitForWorking(service, true));
        Assert.True(service.TryGetTrainVelocityInfo(RunId, out TrainVelocityInfo info));
        // The served velocity 96.6 is expected as 97, so the service rounds it.
        Assert.Equal(new TrainVelocityInfo(97, "DG_A", 40, 1286.5), info);
        Assert.True(service.TryGetTrainComposition(RunId, out var carriages));
        Assert.Equal(["EN57/EN57-1219"], carriages);
        Assert.False(service.TryGetTrainVelocityInfo(Guid.NewGuid(), out _));
        // By this point exactly one OnlineChanged event, carrying true, has been raised.
        Assert.Equal([true], changes);
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, """{"result":false,"data":null}""")]
    [InlineData(HttpStatusCode.ServiceUnavailable, "")]
    public async Task IsNotWorkingWhenTheListFails(HttpStatusCode status, string body)
    {
        (HttpListener listener, string url) = Serve(status, body);
        using HttpListener server = listener;
        var service = new VelocityService();
        bool answered = false;
        service.OnlineChanged += _ => answered = true;

        service.Start(url);
        // A fixed wait is used here, since a failing service has no state change to poll for.
        await Task.Delay(500);

        Assert.False(answered);
        Assert.False(service.IsWorking);
        Assert.False(service.TryGetTrainComposition(RunId, out _));
    }
}
