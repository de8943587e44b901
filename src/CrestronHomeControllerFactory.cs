using CrestronHomeController.Interfaces;
using CrestronHomeController.Services;
using Serilog;

namespace CrestronHomeController;

public static class CrestronHomeControllerFactory
{
    /// <summary>
    /// Creates a configured Crestron Home Controller with the new HTTP client architecture
    /// </summary>
    /// <param name="ipAddress">Controller IP address</param>
    /// <param name="port">Controller port</param>
    /// <param name="authToken">Authentication token</param>
    /// <param name="logger">Logger instance</param>
    /// <param name="pollIntervalSeconds">Poll interval in seconds (default: 5)</param>
    /// <returns>Configured controller instance</returns>
    public static ICrestronHomeController Create(
        string ipAddress,
        string port,
        string authToken,
        ILogger? logger = null,
        int pollIntervalSeconds = 5)
    {
        logger ??= Log.ForContext<CrestronHomeControllerService>();
        return new CrestronHomeControllerService(ipAddress, port, authToken, logger, pollIntervalSeconds);
    }

    /// <summary>
    /// Creates a configured controller with dependency injection (advanced users)
    /// </summary>
    /// <param name="client">Pre-configured HTTP client</param>
    /// <param name="tokenManager">Pre-configured token manager</param>
    /// <param name="logger">Logger instance</param>
    /// <returns>Configured controller instance</returns>
    public static ICrestronHomeController Create(
        ICrestronHomeClient client,
        ITokenManager tokenManager,
        ILogger logger)
    {
        return new CrestronHomeControllerService(client, tokenManager, logger);
    }

    /// <summary>
    /// Creates just the HTTP client and token manager for advanced customization
    /// </summary>
    /// <param name="ipAddress">Controller IP address</param>
    /// <param name="port">Controller port</param>
    /// <param name="authToken">Authentication token</param>
    /// <param name="logger">Logger instance</param>
    /// <returns>Tuple of HTTP client and token manager</returns>
    public static (ICrestronHomeClient client, ITokenManager tokenManager) CreateComponents(
        string ipAddress,
        string port,
        string authToken,
        ILogger logger)
    {
        // Create with placeholder token manager first
        var tempClient = new CrestronHomeHttpClient(ipAddress, port, authToken, null, logger);
        var tokenManager = new TokenManager(tempClient, logger, authToken);
        
        // Create final client with real token manager
        var client = new CrestronHomeHttpClient(ipAddress, port, authToken, tokenManager, logger);
        
        return (client, tokenManager);
    }
}
