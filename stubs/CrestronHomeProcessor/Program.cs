// A plain stand-in for a Crestron Home processor, the device that the library drives (none is here):
// its REST API on https://127.0.0.1:PORT/cws/api/ with a self-signed certificate made at start,
// its state loaded from a JSON data file (system.json beside it), held in memory and changed by the calls.
// Settings (appsettings.json or the command line): Urls, AuthToken, DataFile, KeyLifetimeSeconds.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

// Builds and runs a web app that answers a login carrying the configured auth token with a new
// key, valid for KeyLifetimeSeconds from when it is issued. Every other request needs an unexpired
// key and then runs alone behind a one-slot semaphore. Each request's list name is matched
// case-insensitively against the data file's top-level names. GET requests return a copy of a
// whole list or of one item found by id. POST requests change matching items in the in-memory
// state through Apply, which answers success, partial or failure depending on how many of the ids
// it does not know.
Processor.Build(args).Run();

public static class Processor
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        var settings = builder.Configuration;
        var authToken = settings["AuthToken"];
        var keyLifetime = TimeSpan.FromSeconds(settings.GetValue("KeyLifetimeSeconds", 600));
        var dataFile = Path.Combine(builder.Environment.ContentRootPath, settings["DataFile"] ?? "system.json");
        var state = JsonNode.Parse(File.ReadAllText(dataFile))!.AsObject();

        var certificate = SelfSignedCertificate();
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));

        var app = builder.Build();
        var authKeys = new ConcurrentDictionary<string, DateTime>();
        var oneAtATime = new SemaphoreSlim(1, 1);

        app.Use(async (context, next) =>
        {
            var headers = context.Request.Headers;
            if (context.Request.Path.StartsWithSegments("/cws/api/login"))
            {
                if (string.IsNullOrEmpty(authToken) || headers["Crestron-RestAPI-AuthToken"] != authToken)
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }

                var authKey = Guid.NewGuid().ToString("N");
                authKeys[authKey] = DateTime.UtcNow + keyLifetime;
                await context.Response.WriteAsJsonAsync(new { authkey = authKey });
                return;
            }

            if (!authKeys.TryGetValue(headers["Crestron-RestAPI-AuthKey"].ToString(), out var expires) || expires < DateTime.UtcNow)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }

            await oneAtATime.WaitAsync();
            try
            {
                await next(context);
            }
            finally
            {
                oneAtATime.Release();
            }
        });

        // The list names in the data file are the answers' names; the routes are them in lower case
        string? ListName(string kind) => state.Select(p => p.Key).FirstOrDefault(k => k.Equals(kind, StringComparison.OrdinalIgnoreCase));
        JsonArray? List(string kind) => ListName(kind) is { } name ? state[name]!.AsArray() : null;
        JsonObject? Find(string kind, string? id) => List(kind)?.FirstOrDefault(item => item!["id"]!.ToString() == id)?.AsObject();

        // Applies a change to each item that a request names: success, partial or failure by the ids it doesn't know
        IResult Apply(string kind, JsonArray requests, Action<JsonObject, JsonNode> change)
        {
            var unknown = new JsonArray();
            foreach (var request in requests)
            {
                if (Find(kind, request!["id"]?.ToString()) is { } item) change(item, request);
                else unknown.Add(request["id"]?.DeepClone());
            }

            if (unknown.Count == 0) return Results.Json(new JsonObject { ["status"] = "success" });
            return Results.Json(new JsonObject
            {
                ["status"] = unknown.Count == requests.Count ? "failure" : "partial",
                ["errorMessage"] = $"Unknown {kind} id",
                ["errorDevices"] = unknown
            });
        }

        JsonArray One(string id) => new(new JsonObject { ["id"] = int.TryParse(id, out var number) ? number : id });
        async Task<JsonNode> Body(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())!;

        var api = app.MapGroup("/cws/api");

        api.MapGet("{kind}", (string kind) =>
            ListName(kind) is { } name ? Results.Json(new JsonObject { [name] = state[name]!.DeepClone() }) : Results.NotFound());
        api.MapGet("{kind}/{id}", (string kind, string id) =>
            Find(kind, id) is { } item ? Results.Json(new JsonObject { [ListName(kind)!] = new JsonArray(item.DeepClone()) }) : Results.NotFound());

        api.MapPost("lights/SetState", async (HttpRequest request) =>
            Apply("lights", (await Body(request))["lights"]!.AsArray(), (light, change) => light["level"] = change["level"]!.DeepClone()));
        api.MapPost("shades/SetState", async (HttpRequest request) =>
            Apply("shades", (await Body(request))["shades"]!.AsArray(), (shade, change) => shade["position"] = change["position"]!.DeepClone()));
        api.MapPost("scenes/recall/{id}", (string id) => Apply("scenes", One(id), (scene, _) => scene["status"] = true));
        api.MapPost("doorlocks/lock/{id}", (string id) => Apply("doorLocks", One(id), (doorLock, _) => doorLock["status"] = "locked"));
        api.MapPost("doorlocks/unlock/{id}", (string id) => Apply("doorLocks", One(id), (doorLock, _) => doorLock["status"] = "unlocked"));

        api.MapPost("mediarooms/{id}/power/{powerState}", (string id, string powerState) =>
            Apply("mediaRooms", One(id), (room, _) => room["currentPowerState"] = powerState));
        api.MapPost("mediarooms/{id}/volume/{level:int}", (string id, int level) =>
            Apply("mediaRooms", One(id), (room, _) => room["currentVolumeLevel"] = level));
        api.MapPost("mediarooms/{id}/selectsource/{sourceId:int}", (string id, int sourceId) =>
            Apply("mediaRooms", One(id), (room, _) => room["currentSourceId"] = sourceId));
        api.MapPost("mediarooms/{id}/mute", (string id) => Apply("mediaRooms", One(id), (room, _) => room["currentMuteState"] = "Muted"));
        api.MapPost("mediarooms/{id}/unmute", (string id) => Apply("mediaRooms", One(id), (room, _) => room["currentMuteState"] = "Unmuted"));

        api.MapPost("thermostats/mode", async (HttpRequest request) =>
            Apply("thermostats", (await Body(request))["thermostats"]!.AsArray(), (thermostat, change) => thermostat["currentMode"] = change["mode"]!.DeepClone()));
        api.MapPost("thermostats/fanmode", async (HttpRequest request) =>
            Apply("thermostats", (await Body(request))["thermostats"]!.AsArray(), (thermostat, change) => thermostat["currentFanMode"] = change["mode"]!.DeepClone()));
        api.MapPost("thermostats/schedule", async (HttpRequest request) =>
            Apply("thermostats", (await Body(request))["thermostats"]!.AsArray(), (thermostat, change) => thermostat["schedulerState"] = change["mode"]!.DeepClone()));
        api.MapPost("thermostats/SetPoint", async (HttpRequest request) =>
            Apply("thermostats", new JsonArray(await Body(request)), (thermostat, change) =>
            {
                var current = thermostat["currentSetPoint"] ??= new JsonArray();
                foreach (var setPoint in change["setpoints"]!.AsArray())
                {
                    var type = setPoint!["type"]!.ToString();
                    var held = current.AsArray().FirstOrDefault(s => s!["type"]!.ToString().Equals(type, StringComparison.OrdinalIgnoreCase));
                    if (held is null) current.AsArray().Add(new JsonObject { ["type"] = type, ["temperature"] = setPoint["temperature"]!.DeepClone() });
                    else held["temperature"] = setPoint["temperature"]!.DeepClone();
                }
            }));

        // A quick action sets the light levels it holds
        api.MapPost("quickactions/{id}/run", (string id) => Apply("quickActions", One(id), (action, _) =>
        {
            foreach (var light in action["lights"]?.AsArray() ?? new JsonArray())
            {
                Find("lights", light!["id"]!.ToString())?["level"] = light["level"]!.DeepClone();
            }
        }));

        return app;
    }

    private static X509Certificate2 SelfSignedCertificate()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
