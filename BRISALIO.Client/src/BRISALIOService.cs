/*
 * Wraps an HttpClient that talks to the BRISALIO REST server and keeps two flags, IsActive and
 * IsOnline, that gate nearly every call. Login marks the service active and online, adds the Token
 * header and so starts a 30-second timer that pings the server and re-syncs the clock. Data calls
 * check IsOnline first and return Inactive() when it is false. On success they write results into
 * App.ClientData and set IsOnline again. Connection failures and most error responses go through
 * two shared helpers that clear IsOnline and may raise LoggedOut.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using BRISALIO.Client.Models;
using BRISALIO.RestApi;
using Sentry;
using BRISALIO.Client.Serializers;
using System.Runtime.CompilerServices;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace BRISALIO.Client;

public class BRISALIOService : IDisposable
{
    /// <summary>
    /// Handshake compares this exact string with the version the server reports, so any difference
    /// gives InvalidVersion.
    /// </summary>
    public const string LOCAL_VERSION = "Ver1.2.0";

    public event LoggedOutEventHandler LoggedOut;

    public event OnlineChangedEventHandler OnlineChanged;

    /// <summary>
    /// The setter raises OnlineChanged only when the value differs from the one last announced.
    /// Going online also sets IsActive, which enables the timer. This does not loop, because
    /// IsActive only writes back to IsOnline when it is set to false.
    /// </summary>
    internal bool IsOnline
    {
        get { return _isOnline; }
        set
        {
            if (value != _lastOnline)
            {
                OnlineChanged?.Invoke(value);
                _lastOnline = value;
                if (value)
                {
                    IsActive = true; // Since we are online, we must be active
                }
            }
            _isOnline = value;
        }
    }

    /// <summary>
    /// Turning IsActive off also forces IsOnline to false and stops the timer. The null check is
    /// needed because the constructor calls ChangeAddress, which sets this property, before _timer
    /// is assigned.
    /// </summary>
    internal bool IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            if (!value)
                IsOnline = false;
            if (_timer != null)
                _timer.Enabled = value;
        }
    }

    /// <summary>
    /// _lastOnline holds the value last passed to OnlineChanged. It is compared against in the
    /// IsOnline setter so that repeated assignments of the same value raise no event.
    /// </summary>
    private bool _isActive, _isOnline, _lastOnline;
    /// <summary>
    /// MinValue makes the first timer tick after going online sync the time at once, since the
    /// five-minute gap is always exceeded.
    /// </summary>
    private DateTime _lastTimeSync = DateTime.MinValue;
    private HttpClient _client;
    private readonly System.Timers.Timer _timer;

    internal BRISALIOService(string address, TimeSpan? timeout = null)
    {
        ChangeAddress(address, timeout);
        // The timer is created disabled. It only starts ticking once IsActive becomes true, which
        // happens through Login or any successful call that sets IsOnline.
        _timer = new System.Timers.Timer(TimeSpan.FromSeconds(30));
        _timer.Elapsed += Timer_Elapsed;
    }

    /// <summary>
    /// Replaces the whole HttpClient, so any Token header added by Login is lost. Afterwards the
    /// service is inactive and offline until Login succeeds again. The connect timeout and the
    /// overall request timeout share the timeout argument, defaulting to 10 and 60 seconds.
    /// </summary>
    public void ChangeAddress(string address, TimeSpan? timeout = null)
    {
        var handler = new SocketsHttpHandler()
        {
            ConnectTimeout = timeout ?? TimeSpan.FromSeconds(10),
            AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
        };

        if (Settings.Default.TrustServerCertificate)
        {
            handler.SslOptions = new SslClientAuthenticationOptions
            {
                RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
                {
                    return true; // We do not care about the server certificate
                }
            };
        }

        // The old client is disposed only after the new handler is fully configured. The
        // constructor hits this line with _client still null.
        _client?.Dispose();
        _client = new HttpClient(new SentryHttpMessageHandler(handler))
        {
            BaseAddress = new Uri(address),
            Timeout = timeout ?? TimeSpan.FromSeconds(60)
        };

        _client.DefaultRequestHeaders.Accept.Clear();
        _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        // Resetting both flags stops the timer and, if the service was online, raises
        // OnlineChanged(false) once.
        IsActive = false;
        IsOnline = false;
    }

    /// <summary>
    /// Runs every 30 seconds while active. Ping runs first so that a recovered connection can set
    /// IsOnline before the time-sync check reads it. Time is re-synced only when online and more
    /// than five minutes have passed since the last successful GetTime. A failed sync leaves
    /// _lastTimeSync unchanged, so the next tick retries.
    /// </summary>
    private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        // Send ping

        await Ping();

        // Sync time

        if (IsOnline && DateTime.Now - _lastTimeSync > TimeSpan.FromMinutes(5))
        {
            var timeResponse = await GetTime();
            if (timeResponse.Result)
                _lastTimeSync = DateTime.Now;
        }
    }

    /// <summary>
    /// The extra token cancels after the client's own Timeout. Either limit then stops the request,
    /// and a cancellation surfaces as an exception to the caller.
    /// </summary>
    private async Task<HttpResponseMessage> Get(string url)
    {
        using CancellationTokenSource cancellation = new CancellationTokenSource(_client.Timeout);
        return await _client.GetAsync(url, cancellation.Token).ConfigureAwait(false);
    }

    public async Task<BRISALIO.RestApi.TestResult> Handshake()
    {
        try
        {
            var resp = await Get("BRISALIO/Handshake");
            if (resp.IsSuccessStatusCode)
            {
                var handshake = await resp.Content.ReadAsAsync<Handshake>();
                App.CanRegister = handshake.AllowRegister;
                App.RemoteClientVersion = handshake.ClientVersion ?? "0.0.0.0";
                return handshake.Version == LOCAL_VERSION ? TestResult.Ok : TestResult.InvalidVersion;
            }
        }
        catch (HttpRequestException exc) when (exc.HttpRequestError == HttpRequestError.SecureConnectionError)
        {
            return TestResult.CertificateError;
        }
        return TestResult.Error;
    }

    /// <summary>
    /// Unlike most calls here, this one has no error mapping: a non-success status throws from
    /// EnsureSuccessStatusCode.
    /// </summary>
    public async Task<List<string>> GetServers()
    {
        var resp = await Get("BRISALIO/GetServers");
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsAsync<List<string>>();
    }

    /// <summary>
    /// Any success status means Success. Otherwise the body is read as a ResetPasswordResult. A
    /// body that cannot be read, or a request that throws, gives Error.
    /// </summary>
    public async Task<ResetPasswordResult> ResetPassword(string email)
    {
        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PostAsJsonAsync("BRISALIO/ResetPassword", new PasswordResetRequest(App.Serial, email)).ConfigureAwait(false);
        }
        catch(Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ResetPasswordResult.Error;
        }
        
        if (resp.IsSuccessStatusCode)
            return ResetPasswordResult.Success;

        try
        {
            return await resp.Content.ReadAsAsync<ResetPasswordResult>();
        }
        catch
        {
            return ResetPasswordResult.Error;
        }
    }

    public async Task<ApiResponseHandler<Stream>> DownloadUpdater()
    {
        HttpResponseMessage resp;
        try
        {
            resp = await Get("BRISALIO/DownloadUpdater");
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<Stream>();
        }
        
        if (resp.IsSuccessStatusCode)
            return new ApiResponseHandler<Stream>(await resp.Content.ReadAsStreamAsync());
        return ProcessUnsuccessfulResponse<Stream>(resp);
    }

    /// <summary>
    /// The server name is lower-cased before sending. A null body gives Error. A non-Success result
    /// is returned as-is and changes no state.
    /// </summary>
    public async Task<LoginResult> Login(string username, string password, string server, string machineId)
    {
        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PostAsJsonAsync("BRISALIO/Login", new LoginRequest(username, password, server.ToLower(), machineId, null)).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return LoginResult.Error;
        }

        if (resp.IsSuccessStatusCode)
        {
            var response = await resp.Content.ReadFromJsonAsync<RestApi.LoginResponse>().ConfigureAwait(false);
            if (response == null) 
                return LoginResult.Error;

            if (response.Result != LoginResult.Success) 
                return response.Result;

            // Only a Success result reaches this point. It stores the user, marks the service
            // active and online (starting the timer), tags Sentry events with the user, and
            // refreshes the admin state of the window.
            App.ClientData.User = new ClientData.UserData(response.ID, response.Username, response.Email, response.Role);
            IsActive = true;
            IsOnline = true;

            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new global::Sentry.SentryUser
                {
                    Id = response.ID.ToString(),
                    Username = response.Username,
                    Email = response.Email
                };
            });
            App.Window.SetAdmin();

            // DefaultRequestHeaders.Add appends rather than replaces, so an earlier token is
            // removed first to avoid sending two values on later requests.
            if (_client.DefaultRequestHeaders.Contains("Token"))
                _client.DefaultRequestHeaders.Remove("Token");
            _client.DefaultRequestHeaders.Add("Token", response.Token.ToString());

            return LoginResult.Success;
        }

        // Only a 401 response carries a LoginResult body. Any other failure status maps to Error.
        if (resp.StatusCode == HttpStatusCode.Unauthorized)
            return await resp.Content.ReadAsAsync<LoginResult>();
        return LoginResult.Error;
    }

    /// <summary>
    /// The body is read as a nullable RegisterResult whatever the status code. A null body, or any
    /// exception while sending or reading, gives Error.
    /// </summary>
    public async Task<RegisterResult> RegisterUser(string username, string password, string email, string machineId)
    {
        try {
            var resp = await _client.PutAsJsonAsync(
                $"BRISALIO/RegisterUser?machineId={machineId}",
                new RegisterRequest(username, password, email)
            ).ConfigureAwait(false);

            return await resp.Content.ReadFromJsonAsync<RegisterResult?>().ConfigureAwait(false) ?? RegisterResult.Error;
        } catch(Exception exc) {
            SentrySdk.CaptureException(exc);
        }

        return RegisterResult.Error;
    }

    /// <summary>
    /// Success only clears IsOnline. IsActive and the Token header are left as they are. Failures
    /// go through the shared helpers like the other calls.
    /// </summary>
    public async Task<ApiResponseHandler<bool>> Logout()
    {
        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PostAsync("BRISALIO/Logout", null).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if(resp.IsSuccessStatusCode)
        {
            IsOnline = false;
            return new ApiResponseHandler<bool>(true);
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    public async Task<ApiResponseHandler<StationsReponse>> GetStations()
    {
        if (!IsOnline)
            return ApiResponseHandler<StationsReponse>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync("BRISALIO/GetStations?allStations=true").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<StationsReponse>();
        }
        if (resp.IsSuccessStatusCode)
        {
            var response = await resp.Content.ReadAsAsync<StationsReponse>().ConfigureAwait(false);
            // The server's station list and station connections replace the copies held in
            // App.ClientData.
            App.ClientData.ServerStations = response.Stations;
            App.ClientData.StationConnections = response.StationConnections;

            IsOnline = true;
            return new ApiResponseHandler<StationsReponse>(response);
        }
        return ProcessUnsuccessfulResponse<StationsReponse>(resp);
    }

    public async Task<ApiResponseHandler<bool>> ChangePassword(string password)
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PostAsJsonAsync("BRISALIO/ChangePassword", new PasswordChangeRequest(password)).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            IsOnline = true;
            return new ApiResponseHandler<bool>(true);
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    public async Task<ApiResponseHandler<bool>> SetStations()
    {
        if (!IsOnline) 
            return ApiResponseHandler<bool>.Inactive();
        // Request data
        HttpResponseMessage resp;
        try
        {
            // Sends the current App.Panels.Stations list as the body.
            resp = await _client.PutAsJsonAsync("BRISALIO/SetStations", App.Panels.Stations).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            IsOnline = true;
            // Zeroes LastDataDownload, the Stopwatch timestamp that GetGVD and GetEvents set after
            // a download.
            App.ClientData.LastDataDownload = 0;
            return new ApiResponseHandler<bool>(true);
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    /// <summary>
    /// Full reload of trains and dispatchers from a binary body. The body is an int32 train count,
    /// that many trains, a uint64 last-event id, then an int32 dispatcher count, that many
    /// dispatchers and a uint64 last-dispatcher id. Each half is rebuilt under its own write lock.
    /// </summary>
    public async Task<ApiResponseHandler<bool>> GetGVD()
    {
        if (!IsOnline) 
            return ApiResponseHandler<bool>.Inactive();
        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync("BRISALIO/GetGVD").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            using (BinaryReader r = new BinaryReader(await resp.Content.ReadAsStreamAsync().ConfigureAwait(false)))
            {
                int trainLength = r.ReadInt32();
                try
                {
                    App.ClientData.TrainsLock.EnterWriteLock();
                    // The list is cleared before reading. If a train fails to deserialize, Trains
                    // keeps only the trains read so far, and the result is false.
                    App.ClientData.Trains.Clear();
                    for (int i = 0; i < trainLength; i++)
                    {
                        Train item = BinaryDeserializer.ReadTrain(r);
                        // Stops are computed per train as it is read, before the lock is released,
                        // so readers under TrainsLock never see a train without them.
                        item.ComputeStops();
                        App.ClientData.Trains.Add(item);
                    }
                    // LastEvent and LastDispatcher are the cursors that GetEvents later sends, so
                    // the server only returns what is newer.
                    App.ClientData.LastEvent = r.ReadUInt64();
                }
                catch
                {
                    // Release lock
                    return new ApiResponseHandler<bool>(false);
                }
                finally
                {
                    App.ClientData.TrainsLock.ExitWriteLock();
                }

                int dispatcherLength = r.ReadInt32();
                try
                {
                    App.ClientData.DispatchersLock.EnterWriteLock();
                    App.ClientData.Dispatchers.Clear();
                    for (int i = 0; i < dispatcherLength; i++)
                    {
                        Dispatcher item = BinaryDeserializer.ReadDispatcher(r);
                        App.ClientData.Dispatchers.Add(item);
                    }
                    App.ClientData.LastDispatcher = r.ReadUInt64();
                    // The timestamp is recorded only after both halves have been read completely.
                    App.ClientData.LastDataDownload = Stopwatch.GetTimestamp();

                    IsOnline = true;
                    return new ApiResponseHandler<bool>(true);
                }
                catch
                {
                    // Release lock
                    return new ApiResponseHandler<bool>(false);
                }
                finally
                {
                    App.ClientData.DispatchersLock.ExitWriteLock();
                }
            }
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    /// <summary>
    /// Incremental update that sends the current event and dispatcher cursors. The body is an int32
    /// event count, the events, a uint64 new LastEvent, an int32 dispatcher count, the dispatchers,
    /// a uint64 new LastDispatcher, an int32 online count and that many uint64 dispatcher ids.
    /// </summary>
    public async Task<ApiResponseHandler<bool>> GetEvents()
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync($"BRISALIO/GetEvents?lastEvent={App.ClientData.LastEvent}&lastDispatcher={App.ClientData.LastDispatcher}").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            using (var r = new BinaryReader(await resp.Content.ReadAsStreamAsync().ConfigureAwait(false)))
            {
                int eventLength;
                bool routineChanged = false;
                try
                {
                    App.ClientData.TrainsLock.EnterWriteLock();

                    eventLength = r.ReadInt32();
                    for (int i = 0; i < eventLength; i++)
                    {
                        var trainEvent = BinaryDeserializer.ReadEvent(r);
                        // SingleOrDefault throws if two trains share an ID. The catch below then
                        // turns that into a false result.
                        var train = App.ClientData.Trains.SingleOrDefault(x => x.ID == trainEvent.TrainID);
                        // An event for a train that is not loaded means the timetable changed on
                        // the server. Reading stops, and LastEvent is left unchanged, so the full
                        // reload below starts from fresh cursors.
                        if (train == null)
                        {
                            // Routine changed, we need to download the new gvd!
                            routineChanged = true;
                            break;
                        }
                        train.Events.Add(trainEvent);
                    }
                    if (!routineChanged)
                    {
                        // Stops are recomputed for every train, not only those that got events,
                        // and this happens while the write lock is still held.
                        for (int i = 0; i < App.ClientData.Trains.Count; i++)
                            App.ClientData.Trains[i].ComputeStops();
                        App.ClientData.LastEvent = r.ReadUInt64();
                    }
                }
                catch
                {
                    // Release lock
                    return new ApiResponseHandler<bool>(false);
                }
                finally
                {
                    App.ClientData.TrainsLock.ExitWriteLock();
                }

                // GetGVD is called only after the finally above has released TrainsLock, because
                // GetGVD enters that lock again. The rest of the body is left unread.
                if (routineChanged)
                    return await GetGVD();

                int dispatchersLength;
                try
                {
                    App.ClientData.DispatchersLock.EnterWriteLock();

                    dispatchersLength = r.ReadInt32();
                    for (int i = 0; i < dispatchersLength; i++)
                    {
                        Dispatcher item = BinaryDeserializer.ReadDispatcher(r);
                        // New dispatchers are appended rather than replacing the list. The
                        // online-id list read next then prunes it.
                        App.ClientData.Dispatchers.Add(item);
                    }
                    App.ClientData.LastDispatcher = r.ReadUInt64();
                    App.ClientData.LastDataDownload = Stopwatch.GetTimestamp();

                    int onlineCount = r.ReadInt32();
                    ulong[] onlineDispatchers = new ulong[onlineCount];
                    for (int i = 0; i < onlineCount; i++)
                        onlineDispatchers[i] = r.ReadUInt64();

                    // Keeps only dispatchers whose ID is in the online list. For example, with
                    // dispatchers 3, 5 and 7 and online ids {3, 7}, dispatcher 5 is removed. An
                    // online count of zero empties the list.
                    App.ClientData.Dispatchers.RemoveAll(x => !onlineDispatchers.Contains(x.ID));

                    IsOnline = true;
                    return new ApiResponseHandler<bool>(true);
                }
                catch
                {
                    // Release lock
                    return new ApiResponseHandler<bool>(false);
                }
                finally
                {
                    App.ClientData.DispatchersLock.ExitWriteLock();
                }
            }
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    /// <summary>
    /// Estimates server time by adding half the measured round trip to the returned time. For
    /// example, if the server reports 12:00:00.000 and the request plus deserialization took 200
    /// ms, the clock is set to 12:00:00.100.
    /// </summary>
    public async Task<ApiResponseHandler<bool>> GetTime()
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        var sw = new Stopwatch();
        sw.Start();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync("BRISALIO/GetTime").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            var time = await resp.Content.ReadAsAsync<DateTime>();
            sw.Stop();

            App.ClientData.SetTime(time.AddTicks(sw.Elapsed.Ticks / 2));
            IsOnline = true;
            return new ApiResponseHandler<bool>(true);
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    /// <summary>
    /// Gated on IsActive rather than IsOnline, so the timer can keep pinging after a failure has
    /// cleared IsOnline. A successful ping sets IsOnline again, which is how the service recovers.
    /// </summary>
    public async Task<ApiResponseHandler<bool>> Ping()
    {
        if (!IsActive)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync("BRISALIO/Ping").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }
        if (resp.IsSuccessStatusCode)
        {
            IsOnline = true;
            return new ApiResponseHandler<bool>(true);
        }
        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    [Obsolete("GetTrainVelocity is deprecated, use VelocityService.")]
    public async Task<ApiResponseHandler<short?>> GetTrainVelocity(ulong trainId)
    {
        if (!IsOnline) 
            return ApiResponseHandler<short?>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync($"BRISALIO/GetTrainVelocity?trainId={trainId}").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<short?>();
        }
        if (resp.IsSuccessStatusCode)
        {
            // The body may be null, which is passed through as a null velocity.
            var response = await resp.Content.ReadAsAsync<short?>().ConfigureAwait(false);
            IsOnline = true;
            return new ApiResponseHandler<short?>(response);
        }
        return ProcessUnsuccessfulResponse<short?>(resp);
    }

    /// <summary>
    /// Asks for one calendar day of dispatcher history. The date part is treated as local midnight
    /// (unless its Kind is Utc), converted to UTC, and a 24-hour window is sent in round-trip "O"
    /// format. At UTC+2, for example, the window runs from 22:00 UTC the previous day to 22:00 UTC
    /// on the given day.
    /// </summary>
    public async Task<ApiResponseHandler<List<DispatcherProfile>>> GetDispatchers(int stationId, DateTime date)
    {
        if (!IsOnline)
            return ApiResponseHandler<List<DispatcherProfile>>.Inactive();

        var fromUtc = date.Date.ToUniversalTime();
        var toUtc = fromUtc.AddDays(1);
        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync($"BRISALIO/GetDispatchersHistory?station={stationId}&from={fromUtc:O}&to={toUtc:O}").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<List<DispatcherProfile>>();
        }
        if (resp.IsSuccessStatusCode)
        {
            var response = await resp.Content.ReadAsAsync<List<DispatcherProfile>>();
            IsOnline = true;
            return new ApiResponseHandler<List<DispatcherProfile>>(response);
        }
        return ProcessUnsuccessfulResponse<List<DispatcherProfile>>(resp);
    }

    /// <summary>
    /// This call and the other Admin endpoints below do not set IsOnline on success, unlike the
    /// BRISALIO data calls.
    /// </summary>
    public async Task<ApiResponseHandler<List<UserRecord>>> GetUsers(bool onlineOnly)
    {
        if (!IsOnline)
            return ApiResponseHandler<List<UserRecord>>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.GetAsync($"Admin/GetUsers?onlineOnly={onlineOnly}").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<List<UserRecord>>();
        }

        if (resp.IsSuccessStatusCode)
            return new ApiResponseHandler<List<UserRecord>>(await resp.Content.ReadAsAsync<List<UserRecord>>().ConfigureAwait(false));
        return ProcessUnsuccessfulResponse<List<UserRecord>>(resp);
    }

    public async Task<ApiResponseHandler<bool>> CreateUser(CreateUserRequest user)
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PutAsJsonAsync("Admin/CreateUser", user).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }

        if (resp.IsSuccessStatusCode)
            return new ApiResponseHandler<bool>(true);

        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    public async Task<ApiResponseHandler<bool>> UpdateUser(UpdateUserRequest user)
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.PostAsJsonAsync("Admin/UpdateUser", user).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }

        if (resp.IsSuccessStatusCode)
            return new ApiResponseHandler<bool>(true);

        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    public async Task<ApiResponseHandler<bool>> DeleteUser(int userId)
    {
        if (!IsOnline)
            return ApiResponseHandler<bool>.Inactive();

        // Request data
        HttpResponseMessage resp;
        try
        {
            resp = await _client.DeleteAsync($"Admin/DeleteUser?id={userId}").ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            SentrySdk.CaptureException(exc);
            return ProcessDisconnectedResponse<bool>();
        }

        if (resp.IsSuccessStatusCode)
            return new ApiResponseHandler<bool>(true);

        return ProcessUnsuccessfulResponse<bool>(resp);
    }

    /// <summary>
    /// Every non-success response is logged to Sentry as a warning, and the Sentry id, local time
    /// and response kind are stored in App.LastServerError. Error and ServerError responses leave
    /// the online state alone. Any other kind marks the service offline and may raise LoggedOut.
    /// </summary>
    private ApiResponseHandler<TResult> ProcessUnsuccessfulResponse<TResult>(HttpResponseMessage response)
    {
        var handler = new ApiResponseHandler<TResult>(response);
        App.LastServerError = new ServerErrorLog(SentrySdk.CaptureMessage($"Server error response {handler.Response.GetString()} (Status code: {(int)handler.StatusCode} Message: {handler.Message})", SentryLevel.Warning), DateTime.Now, handler.Response);

        // Return on server errors
        if (handler.Response == RestApi.ApiResponse.Error || handler.Response == RestApi.ApiResponse.ServerError)
            return handler;

        IsOnline = false;
        NotifyLoggedOut(handler);

        return handler;
    }

    private ApiResponseHandler<TResult> ProcessDisconnectedResponse<TResult>()
    {
        IsOnline = false;
        // Every thrown request is reported the same way, as ConnectionError with status 408,
        // whatever actually failed. The payload is the type's default.
        return new ApiResponseHandler<TResult>(ApiResponse.ConnectionError, HttpStatusCode.RequestTimeout, default);
    }

    /// <summary>
    /// LoggedOut is raised only when the handler decides the user must log in again. Other
    /// rejections only clear IsOnline.
    /// </summary>
    private void NotifyLoggedOut(IApiResponseHandler responseHandler)
    {
        if (responseHandler.ShouldLoginAgain())
            LoggedOut?.Invoke(responseHandler);
    }

    public void Dispose()
    {
        // The timer is disposed first, so no further ticks start on a client that is already
        // disposed.
        _timer.Dispose();
        _client.Dispose();
    }
}
