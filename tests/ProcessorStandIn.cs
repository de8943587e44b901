/*
 * Starts the Processor web app through Processor.Build, passing its settings as command-line
 * arguments, exposes the app's address to the factory, and stops it on dispose. ConnectAsync gives
 * tests the controller's view of the processor, and PostAsync the view of a second caller.
 */
using CrestronHomeController;
using CrestronHomeController.Interfaces;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace CrestronHomeController.Tests;

/// <summary>
/// The processor stand-in, started in this process on 127.0.0.1 and a free port with the state of its data file
/// </summary>
public sealed class ProcessorStandIn : IAsyncDisposable
{
    public const string AuthToken = "test-auth-token";
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    private readonly WebApplication _app;

    public string Host => "127.0.0.1";
    /// <summary>
    /// Port 0 in the URL lets the system choose a port, so the port is read from the first bound
    /// URL, which is known only once the app has started.
    /// </summary>
    public string Port => new Uri(_app.Urls.First()).Port.ToString();

    private ProcessorStandIn(WebApplication app) => _app = app;

    public static async Task<ProcessorStandIn> StartAsync(int keyLifetimeSeconds = 600)
    {
        var app = Processor.Build(new[]
        {
            "--urls", "https://127.0.0.1:0", "--AuthToken", AuthToken,
            "--KeyLifetimeSeconds", keyLifetimeSeconds.ToString(), "--Logging:LogLevel:Default", "Warning"
        });
        await app.StartAsync();
        return new ProcessorStandIn(app);
    }

    /// <summary>
    /// Creates the controller as a caller does, and waits until it has configured the system
    /// </summary>
    public async Task<ICrestronHomeController> ConnectAsync(int pollIntervalSeconds = 5)
    {
        var controller = CrestronHomeControllerFactory.Create(Host, Port, AuthToken, pollIntervalSeconds: pollIntervalSeconds);
        var configured = new TaskCompletionSource();
        controller.SystemConfigured += (_, _) => configured.TrySetResult();
        // Throws TimeoutException when SystemConfigured does not come within Timeout.
        await configured.Task.WaitAsync(Timeout);
        return controller;
    }

    /// <summary>
    /// Another caller changing the processor's state
    /// </summary>
    public async Task PostAsync(string path, string body = "")
    {
        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true };
        using var http = new HttpClient(handler) { BaseAddress = new Uri($"https://{Host}:{Port}/cws/api/") };
        http.DefaultRequestHeaders.Add("Crestron-RestAPI-AuthToken", AuthToken);
        // Each post logs in anew: a GET on login with the token header gives the authkey that the
        // post then carries.
        var authKey = JObject.Parse(await http.GetStringAsync("login")).Value<string>("authkey");

        // The body defaults to empty for paths that carry their data in the URL.
        using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(body) };
        request.Headers.Add("Crestron-RestAPI-AuthKey", authKey);
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }

    public async ValueTask DisposeAsync()
    {
        // The app is stopped before it is disposed, so its server shuts down first.
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
