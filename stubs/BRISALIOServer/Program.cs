// Stand-in for the BRISALIO server (which can't be had here): the routes the client calls, served from memory.
// Run: dotnet run --project stubs/BRISALIOServer -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.Json;
using BRISALIO.RestApi;
using BRISALIOServer;

const string ServerVersion = "Ver1.2.0";

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var state = ServerState.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
var log = app.Logger;

static IResult Error(ApiResponse code, string message, int status = StatusCodes.Status400BadRequest) =>
    Results.Json(new ApiResponseMessage<object>((int)code, message), statusCode: status);

static bool IsEmail(string? email) => MailAddress.TryCreate(email, out var address) && address.Address == email;

static Session CurrentSession(HttpContext http) => (Session)http.Items[nameof(Session)]!;

// Checks the "Token" header against the live sessions and the role the route needs.
EndpointFilterDelegate RequireSession(UserRole role, EndpointFilterDelegate next) => async context =>
{
    var http = context.HttpContext;
    lock (state.Sync)
    {
        var session = Guid.TryParse(http.Request.Headers["Token"], out var token) ? state.Touch(token) : null;
        var user = session == null ? null : state.Users.SingleOrDefault(u => u.Id == session.UserId);
        if (session == null || user == null)
            return Error(ApiResponse.Unauthorized, "Not logged in", StatusCodes.Status401Unauthorized);
        if (user.Role < role)
            return Error(ApiResponse.UnsufficientRights, "Insufficient rights", StatusCodes.Status403Forbidden);
        http.Items[nameof(Session)] = session;
    }
    return await next(context);
};

var open = app.MapGroup("BRISALIO");
var api = app.MapGroup("BRISALIO").AddEndpointFilterFactory((_, next) => RequireSession(UserRole.Banned, next));
var admin = app.MapGroup("Admin").AddEndpointFilterFactory((_, next) => RequireSession(UserRole.SystemManager, next));

open.MapGet("Handshake", () => new Handshake(ServerVersion, state.ClientVersion, state.AllowRegister));

open.MapGet("GetServers", () => state.Servers);

open.MapPost("Login", (LoginRequest request) =>
{
    lock (state.Sync)
    {
        var user = state.Users.SingleOrDefault(u => u.Username.Equals(request.Username, StringComparison.OrdinalIgnoreCase));
        LoginResult result = user == null || user.Password != request.Password || !state.Servers.Contains(request.Server) ? LoginResult.Unauthorized
            : string.IsNullOrEmpty(request.MachineID) ? LoginResult.UnknownMachine
            : user.Role == UserRole.Banned ? LoginResult.Banned
            : state.Sessions.Values.Any(s => s.MachineId == request.MachineID && s.UserId != user.Id && ServerState.IsLive(s)) ? LoginResult.LoggedIn
            : LoginResult.Success;
        if (result != LoginResult.Success)
            return Results.Json(result, statusCode: StatusCodes.Status401Unauthorized);

        foreach (var old in state.Sessions.Values.Where(s => s.MachineId == request.MachineID).ToList())
            state.Sessions.Remove(old.Token);
        var session = new Session { Token = Guid.NewGuid(), UserId = user!.Id, Server = request.Server, MachineId = request.MachineID, LastSeen = DateTime.Now };
        state.Sessions[session.Token] = session;
        return Results.Json(new LoginResponse(LoginResult.Success, user.Id, user.Username, user.Email, ServerVersion, user.Role, session.Token));
    }
});

open.MapPut("RegisterUser", (string? machineId, RegisterRequest request) =>
{
    lock (state.Sync)
    {
        RegisterResult result = !state.AllowRegister ? RegisterResult.RegistrationsClosed
            : string.IsNullOrEmpty(machineId) ? RegisterResult.UnknownMachine
            : (request.Username?.Length ?? 0) < 3 ? RegisterResult.UsernameTooShort
            : (request.Password?.Length ?? 0) < 6 ? RegisterResult.PasswordTooShort
            : !IsEmail(request.Email) ? RegisterResult.InvalidEmail
            : state.Users.Any(u => u.Email.Equals(request.Email, StringComparison.OrdinalIgnoreCase)) ? RegisterResult.EmailExists
            : state.Users.Any(u => u.Username.Equals(request.Username, StringComparison.OrdinalIgnoreCase)) ? RegisterResult.UsernameExists
            : request.Password!.Equals(request.Username, StringComparison.OrdinalIgnoreCase) ? RegisterResult.PasswordSameAsUsername
            : RegisterResult.Success;
        if (result == RegisterResult.Success)
            state.Users.Add(new UserData { Id = state.Users.Max(u => u.Id) + 1, Username = request.Username!, Password = request.Password!, Email = request.Email, Role = UserRole.BasicUser });
        return Results.Json(result, statusCode: result == RegisterResult.Success ? StatusCodes.Status200OK : StatusCodes.Status400BadRequest);
    }
});

open.MapPost("ResetPassword", (PasswordResetRequest request) =>
{
    lock (state.Sync)
    {
        ResetPasswordResult result = string.IsNullOrEmpty(request.MachineID) ? ResetPasswordResult.UnknownMachine
            : !IsEmail(request.Email) ? ResetPasswordResult.InvalidEmail
            : !state.Users.Any(u => u.Email.Equals(request.Email, StringComparison.OrdinalIgnoreCase)) ? ResetPasswordResult.UserNotFound
            : ResetPasswordResult.Success;
        if (result != ResetPasswordResult.Success)
            return Results.Json(result, statusCode: StatusCodes.Status400BadRequest);
        log.LogInformation("A password reset would be mailed to {Email}", request.Email);
        return Results.Ok();
    }
});

open.MapGet("DownloadUpdater", () => Error(ApiResponse.Error, "No updater available", StatusCodes.Status404NotFound));

api.MapPost("Logout", (HttpContext http) =>
{
    lock (state.Sync)
        state.Sessions.Remove(CurrentSession(http).Token);
    return Results.Ok();
});

api.MapPost("ChangePassword", (HttpContext http, PasswordChangeRequest request) =>
{
    if ((request.Password?.Length ?? 0) < 6)
        return Error(ApiResponse.Error, "Password too short");
    lock (state.Sync)
        state.Users.Single(u => u.Id == CurrentSession(http).UserId).Password = request.Password!;
    return Results.Ok();
});

api.MapGet("GetStations", () => new StationsReponse(
    state.Stations.Select(s => new ApiStation(s.Id, s.SimrailId, s.Name, s.IsControlled, s.Latitude, s.Longitude, s.PointType, s.IsEntryPoint)).ToList(),
    state.Connections));

api.MapPut("SetStations", (HttpContext http, List<int> stations) =>
{
    lock (state.Sync)
        CurrentSession(http).Stations = stations;
    return Results.Ok();
});

api.MapGet("GetGVD", (HttpContext http) =>
{
    lock (state.Sync)
        return Results.Bytes(GvdWriter.WriteGvd(state, CurrentSession(http)), "application/octet-stream");
});

api.MapGet("GetEvents", (HttpContext http, ulong lastEvent, ulong lastDispatcher) =>
{
    lock (state.Sync)
        return Results.Bytes(GvdWriter.WriteEvents(state, CurrentSession(http), lastEvent, lastDispatcher), "application/octet-stream");
});

api.MapGet("GetTime", () => state.GameNow);

api.MapGet("Ping", () => Results.Ok());

api.MapGet("GetTrainVelocity", (ulong trainId) =>
{
    lock (state.Sync)
    {
        var train = state.Trains.SingleOrDefault(t => t.Id == trainId);
        return train == null ? Error(ApiResponse.Error, "Train not found", StatusCodes.Status404NotFound) : Results.Json(state.Velocity(train));
    }
});

api.MapGet("GetDispatchersHistory", (int station, string from, string to) =>
{
    var fromLocal = DateTime.Parse(from, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
    var toLocal = DateTime.Parse(to, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
    lock (state.Sync)
    {
        return state.Dispatchers
            .Where(s => s.StationId == station && s.Start <= state.NowMinutes)
            .Select(s => (Shift: s, End: s.End is int end && end <= state.NowMinutes ? end : (int?)null))
            .Where(x => state.Local(x.Shift.Start) < toLocal && (x.End == null || state.Local(x.End.Value) > fromLocal))
            .Select(x => new DispatcherProfile(x.Shift.Username, x.Shift.SteamId, state.Game(x.Shift.Start), state.Local(x.Shift.Start),
                x.End == null ? null : state.Game(x.End.Value), x.End == null ? null : state.Local(x.End.Value)))
            .ToList();
    }
});

admin.MapGet("GetUsers", (bool onlineOnly) =>
{
    lock (state.Sync)
    {
        var online = state.Sessions.Values.Where(ServerState.IsLive).Select(s => s.UserId).ToHashSet();
        return state.Users.Where(u => !onlineOnly || online.Contains(u.Id)).Select(u => new UserRecord(u.Id, u.Username, u.Email, u.Role)).ToList();
    }
});

admin.MapPut("CreateUser", (HttpContext http, CreateUserRequest request) =>
{
    lock (state.Sync)
    {
        var me = state.Users.Single(u => u.Id == CurrentSession(http).UserId);
        if (request.Role > me.Role)
            return Error(ApiResponse.Error, "Insufficient permissions");
        if (state.Users.Any(u => u.Username.Equals(request.Username, StringComparison.OrdinalIgnoreCase)))
            return Error(ApiResponse.Error, "User already exists");
        if (!string.IsNullOrEmpty(request.Email) && !IsEmail(request.Email))
            return Error(ApiResponse.Error, "Invalid e-mail");
        if (!string.IsNullOrEmpty(request.Email) && state.Users.Any(u => u.Email.Equals(request.Email, StringComparison.OrdinalIgnoreCase)))
            return Error(ApiResponse.Error, "E-mail already exists");
        state.Users.Add(new UserData { Id = state.Users.Max(u => u.Id) + 1, Username = request.Username, Password = request.Password, Email = request.Email ?? "", Role = request.Role });
        return Results.Ok();
    }
});

admin.MapPost("UpdateUser", (HttpContext http, UpdateUserRequest request) =>
{
    lock (state.Sync)
    {
        var me = state.Users.Single(u => u.Id == CurrentSession(http).UserId);
        var user = state.Users.SingleOrDefault(u => u.Id == request.ID);
        if (user == null)
            return Error(ApiResponse.Error, "User not found");
        if (user.Role > me.Role || request.Role > me.Role)
            return Error(ApiResponse.Error, "Insufficient permissions");
        if (request.Username != null && state.Users.Any(u => u.Id != user.Id && u.Username.Equals(request.Username, StringComparison.OrdinalIgnoreCase)))
            return Error(ApiResponse.Error, "User already exists");
        if (request.Email != null && !IsEmail(request.Email))
            return Error(ApiResponse.Error, "Invalid e-mail");
        if (request.Email != null && state.Users.Any(u => u.Id != user.Id && u.Email.Equals(request.Email, StringComparison.OrdinalIgnoreCase)))
            return Error(ApiResponse.Error, "E-mail already exists");
        user.Username = request.Username ?? user.Username;
        user.Password = request.Password ?? user.Password;
        user.Email = request.Email ?? user.Email;
        user.Role = request.Role ?? user.Role;
        return Results.Ok();
    }
});

admin.MapDelete("DeleteUser", (HttpContext http, int id) =>
{
    lock (state.Sync)
    {
        var me = state.Users.Single(u => u.Id == CurrentSession(http).UserId);
        var user = state.Users.SingleOrDefault(u => u.Id == id);
        if (user == null)
            return Error(ApiResponse.Error, "User not found");
        if (user.Role > me.Role)
            return Error(ApiResponse.Error, "Insufficient permissions");
        state.Users.Remove(user);
        foreach (var s in state.Sessions.Values.Where(s => s.UserId == id).ToList())
            state.Sessions.Remove(s.Token);
        return Results.Ok();
    }
});

// Live data of the running trains, with PascalCase names (for the client's velocity service).
app.MapGet("trains-open", () =>
{
    lock (state.Sync)
    {
        var data = state.Trains.Select(t => (Train: t, Live: state.Live(t))).Where(x => x.Live != null).Select(x => new
        {
            RunId = x.Train.RunId,
            TrainNoLocal = x.Train.Number,
            Vehicles = x.Train.Vehicles,
            TrainData = new
            {
                x.Live!.Velocity,
                SignalInFront = (string?)x.Live.SignalName,
                SignalInFrontSpeed = x.Live.SignalSpeed,
                DistanceToSignalInFront = x.Live.Distance,
            },
        }).ToList();
        return Results.Json(new { result = true, data }, JsonSerializerOptions.Default);
    }
});

// The map view page; it shows the view kept after '#' in its URL.
app.MapGet("route-view", () =>
{
    var html = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Route view</title></head><body>");
    html.Append("<h1>Route view</h1><p>View: <span id=\"view\"></span></p><h2>Stations</h2><ul>");
    lock (state.Sync)
    {
        foreach (var s in state.Stations)
            html.Append($"<li>{WebUtility.HtmlEncode(s.SimrailId)}: {WebUtility.HtmlEncode(s.Name)}</li>");
        html.Append("</ul><h2>Trains</h2><ul>");
        foreach (var t in state.Trains)
            if (state.Live(t) is LiveInfo live)
                html.Append($"<li>{WebUtility.HtmlEncode(t.Category)} {WebUtility.HtmlEncode(t.Number)}: {live.Velocity:0} km/h, signal {WebUtility.HtmlEncode(live.SignalName)} in {live.Distance:0} m</li>");
    }
    html.Append("</ul><script>function show() { document.getElementById('view').textContent = location.hash.substring(1); }");
    html.Append("show(); window.addEventListener('hashchange', show);</script></body></html>");
    return Results.Content(html.ToString(), "text/html; charset=utf-8");
});

// Error reports, as an error-report SDK sends them to a DSN like http://key@host:port/1.
async Task<IResult> ErrorReport(HttpRequest request)
{
    var body = request.Headers.ContentEncoding.ToString().Contains("gzip", StringComparison.OrdinalIgnoreCase)
        ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;
    using var reader = new StreamReader(body);
    string text = await reader.ReadToEndAsync();
    // Each report is only logged by its length and first line, then dropped, and the answer is an
    // empty JSON object; a real error-report service keeps the reports it receives.
    log.LogInformation("Error report ({Length} chars): {FirstLine}", text.Length, text.Split('\n')[0]);
    return Results.Json(new { });
}

app.MapPost("api/{projectId}/envelope", ErrorReport);
app.MapPost("api/{projectId}/store", ErrorReport);

app.Run();
