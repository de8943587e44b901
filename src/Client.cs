/*
 * Talks to a Crestron Home processor's REST API over HTTPS. It first exchanges a fixed token for a
 * session key, then sends that key on typed GET and POST calls. All connection state is static, so
 * every Client instance shares one address, one key and one HttpClient, and each new instance
 * overwrites the address and token for all of them. The constructor starts one background loop
 * that logs in and refreshes the key every ten minutes. Every call blocks on a wait handle until
 * the first login attempt has finished, then goes through clientRequest, whose empty-string
 * failures callers map to null or false.
 */
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace CrestronHomeController;

public class Client : IDisposable
{
    private static ILogger _logger;

    /// <summary>
    /// Both events are static, start with an empty handler, and pass the processor address as their
    /// argument.
    /// </summary>
    public static event EventHandler<string> CommunicationError = (sender, address) => { };
    public static event EventHandler<string> CommunicationRestored = (sender, address) => { };

    private const string _headerAuthToken = "Crestron-RestAPI-AuthToken";
    private const string _headerAuthKey = "Crestron-RestAPI-AuthKey";
    private static string _ipAddress = "";
    private static string _authToken = "";
    private static string _port = "";
    private static string? _authKey;
    private static readonly object lockObject = new object();

    private static HttpClient client { get; set; }
    private static CancellationTokenSource AuthCancelToken { get; set; }
    /// <summary>
    /// Starts unset, so requests block until getAuthToken sets it. Nothing resets it, so after the
    /// first login attempt later refreshes never block calls.
    /// </summary>
    private static ManualResetEvent? AuthTokenAquired { get; set; }
    /// <summary>
    /// Set once inside MaintainAuthToken and never cleared, so only the first Client constructed in
    /// the process starts the refresh loop.
    /// </summary>
    private static bool AuthKeyTimerStarted { get; set; }

    public Client(string ipAddress, string port, string authToken)
    {
        _logger = Log.ForContext<Client>();
        _ipAddress = ipAddress;
        _authToken = authToken;
        _port = port;
        AuthCancelToken = new CancellationTokenSource();
        // ??= keeps the existing wait handle across instances, so calls already waiting on it are
        // released by the same login.
        AuthTokenAquired ??= new ManualResetEvent(false);

        MaintainAuthToken();
    }

    /// <summary>
    /// Sends one request and, on 200 OK, raises CommunicationRestored and returns the response
    /// body. Any other outcome returns an empty string, which every caller treats as failure.
    /// </summary>
    private static async Task<string> clientRequest(HttpMethod requestType, string ipAddress, string port, string path, string keyName, string key, HttpContent body)
    {
        var handler = new HttpClientHandler();

        //To use a self signed cert, provide both of these lines
        handler.ClientCertificateOptions = ClientCertificateOption.Manual;  //Needed for self-signed cert
        handler.ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) => true;  //This will approve any self-signed cert

        // The HttpClient is built on the first call with that call's handler and is reused for
        // every later request.
        client ??= new HttpClient(handler);
        var request = new HttpRequestMessage();
        // The path is appended after /cws/api/, so callers pass values such as rooms or
        // scenes/recall/5.
        request.RequestUri = new Uri($"https://{ipAddress}:{port}/cws/api/{path}");
        request.Headers.Add(keyName, key);
        request.Method = requestType;
        request.Content = body;
        try
        {
            var response = await client.SendAsync(request);

            // 400 and 401 log, raise CommunicationError and fall through to the empty return. 503
            // raises the event and returns at once. Any other non-200 status returns empty without
            // logging or raising an event.
            switch (response.StatusCode)
            {
                case HttpStatusCode.OK:
                    var data = await response.Content.ReadAsStringAsync();
                    CommunicationRestored?.Invoke(null, ipAddress);
                    return data;
                case HttpStatusCode.BadRequest:
                    _logger.Error("[CHome] Error clientRequest {Path} failed with message BadRequest: {Response}", path, response);
                    CommunicationError?.Invoke(null, ipAddress);
                    break;
                case HttpStatusCode.Unauthorized:
                    _logger.Error("[CHome] Error clientRequest {Path} failed with message Unauthorized: {Response}", path, response);
                    CommunicationError?.Invoke(null, ipAddress);
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    _logger.Error("[CHome] Error Service unavailable");
                    CommunicationError?.Invoke(null, ipAddress);
                    return string.Empty;
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "[CHome] Error clientRequest {Path} failed", path);
            return string.Empty;
        }

        return string.Empty;
    }

    /// <summary>
    /// Logs in with the fixed token in the AuthToken header and stores the authkey field of the
    /// JSON reply, which later requests send in the AuthKey header.
    /// </summary>
    private static async Task getAuthToken()
    {
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "login", _headerAuthToken, _authToken, body);

        if (data.Length < 1)
        {
            // Let the waiting calls go on: without a key the processor refuses them and they answer nothing
            AuthTokenAquired?.Set();
            return;
        }

        var jsonData = JObject.Parse(data);
        _authKey = jsonData.Value<string>("authkey");
        _logger.Debug("Setting AuthKey");
        AuthTokenAquired?.Set();
    }

    /// <summary>
    /// Like every typed getter here, this waits for the first login and sends a GET with an empty
    /// body and the current key. It returns null when the response was empty, otherwise the list
    /// from the deserialized wrapper, which is also null if the wrapper or its list is missing.
    /// </summary>
    public async Task<List<Models.QuickActionJson.QuickActions>?> getQuickActions()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "quickactions", _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.QuickActionJson>(data);

        return jsonData?.quickActions;
    }

    public async Task<List<Models.RoomJson.Room>?> getRooms()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "rooms", _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.RoomJson>(data);

        return jsonData?.rooms;
    }

    public async Task<List<Models.MediaRoomJson.MediaRoom>?> getMediarooms()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "mediarooms", _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.MediaRoomJson>(data);

        return jsonData?.mediaRooms;
    }

    public async Task<Models.MediaRoomJson.MediaRoom?> GetMediaRoom(int id)
    {
        return await GetMediaRoom(id.ToString());
    }

    public async Task<Models.MediaRoomJson.MediaRoom?> GetMediaRoom(string id)
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "mediarooms/" + id, _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.MediaRoomJson>(data);

        // The reply is read through the same wrapper as the list call, so the first entry is the
        // room; an empty or missing list yields null.
        return jsonData?.mediaRooms?.FirstOrDefault();
    }

    public async Task<List<Models.LightLoadJson.Light>?> getLights()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "lights", _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.LightLoadJson>(data);

        return jsonData?.lights;
    }

    public async Task<List<Models.ShadeLoadJson.Shade>?> getShades()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "shades", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.ShadeLoadJson>(data);

        return jsonData?.shades;
    }

    /// <summary>
    /// Unlike the other getters, this returns the whole deserialized DevicesInfo object rather than
    /// one list.
    /// </summary>
    public async Task<Models.DevicesInfo?> getDevices()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "devices", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return null;

        return JsonConvert.DeserializeObject<Models.DevicesInfo>(data);
    }

    public async Task<List<Models.SceneJson.Scene>?> getScenes()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "scenes", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return null;

        var jsonData = JsonConvert.DeserializeObject<Models.SceneJson>(data);

        return jsonData?.scenes;
    }

    public async Task<List<Models.ThermostatJson>?> getThermostats()
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("");
        var data = await clientRequest(HttpMethod.Get, _ipAddress, _port, "thermostats", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return null;

        var thermostatsJson = JsonConvert.DeserializeObject<Models.ThermostatsResponse>(data);

        return thermostatsJson?.thermostats;
    }

    /// <summary>
    /// Posts a one-item lights array. Example: id 12, level 32768 and time 0 produce { "lights" : [
    /// { "id" : 12, "level" : 32768, "time" : 0 }]}. Returns true only when the reply's status
    /// field is exactly success; an empty reply returns false without logging here.
    /// </summary>
    internal async Task<bool> SetState(int id, ushort level, ushort time)
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("{ \"lights\" : [ { \"id\" : " + id.ToString() + ", \"level\" : " + level.ToString() + ", \"time\" : " + time.ToString() + " }]}");
        var data = await clientRequest(HttpMethod.Post, _ipAddress, _port, "lights/SetState", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return false;

        var jsonData = JObject.Parse(data);

        if (jsonData.Value<string>("status") == "success")
        {
            return true;
        }
        else
        {
            _logger.Error("[CHome] SetState failed with error: " + jsonData.Value<string>("errorMessage"));
            return false;
        }
    }

    /// <summary>
    /// Posts an empty body to the given path and discards the reply, so callers cannot tell success
    /// from failure.
    /// </summary>
    internal async Task UrlPath(string path)
    {
        AuthTokenAquired?.WaitOne();
        await clientRequest(HttpMethod.Post, _ipAddress, _port, path, _headerAuthKey, _authKey!, new StringContent(string.Empty));
    }

    /// <summary>
    /// Uses the same status check as SetState but returns nothing; a reply whose status is not
    /// success is only logged.
    /// </summary>
    internal async Task PostData(HttpContent body, string path)
    {
        AuthTokenAquired?.WaitOne();
        var data = await clientRequest(HttpMethod.Post, _ipAddress, _port, path, _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return;

        var jsonData = JObject.Parse(data);

        if (jsonData.Value<string>("status") == "success")
        {
            return;
        }
        else
        {
            _logger.Error("[CHome] SetState failed with error: " + jsonData.Value<string>("errorMessage"));
            return;
        }
    }

    internal async Task<bool> SetPosition(int id, ushort position)
    {
        AuthTokenAquired?.WaitOne();
        HttpContent requestBody = new StringContent("{ \"shades\" : [ { \"id\" : " + id.ToString() + ", \"position\" : " + position.ToString() + " }]}");
        var data = await clientRequest(HttpMethod.Post, _ipAddress, _port, "shades/SetState", _headerAuthKey, _authKey!, requestBody);

        if (data.Length < 1) return false;

        var jsonData = JObject.Parse(data);

        if (jsonData.Value<string>("status") == "success")
        {
            return true;
        }
        else
        {
            _logger.Error("[CHome] SetPosition failed with error: " + jsonData.Value<string>("errorMessage"));
            return false;
        }
    }

    /// <summary>
    /// The scene id goes into the path, so id 5 posts an empty body to scenes/recall/5.
    /// </summary>
    internal async Task<bool> RecallScene(int id)
    {
        AuthTokenAquired?.WaitOne();
        HttpContent body = new StringContent("");
        var data = await clientRequest(HttpMethod.Post, _ipAddress, _port, $"scenes/recall/{id}", _headerAuthKey, _authKey!, body);

        if (data.Length < 1) return false;

        var jsonData = JObject.Parse(data);

        if (jsonData.Value<string>("status") == "success")
        {
            return true;
        }
        else
        {
            _logger.Error("[CHome] SetState failed with error: " + jsonData.Value<string>("errorMessage"));
            return false;
        }
    }

    /// <summary>
    /// The lock and flag mean repeated or concurrent constructions start at most one loop. The
    /// method returns a completed task at once, without waiting for the first login.
    /// </summary>
    private static Task MaintainAuthToken()
    {
        lock (lockObject)
        {
            if (AuthKeyTimerStarted) return Task.CompletedTask;
            AuthKeyTimerStarted = true;
            // Perform background operation
            Task.Factory.StartNew(async () =>
                   {
                       do
                       {
                           await getAuthToken();
                           // Waits ten minutes between logins. Cancellation is checked only after
                           // the wait, so Dispose takes effect when the current wait ends. The
                           // condition reads the static AuthCancelToken each time, so it watches
                           // the source set by the most recent constructor.
                           Thread.Sleep(TimeSpan.FromMinutes(10));
                       }
                       while (!AuthCancelToken.IsCancellationRequested);
                   }, AuthCancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Cancels and disposes the current shared cancellation source, which ends the refresh loop
    /// after its wait. Every Client instance shares that loop and that source.
    /// </summary>
    public void Dispose()
    {
        AuthCancelToken.Cancel();
        AuthCancelToken?.Dispose();
    }
}
