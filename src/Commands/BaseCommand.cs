using CrestronHomeController.Interfaces;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Base class for all commands 
/// </summary>
/// <typeparam name="TResult">The return type of the command</typeparam>
public abstract class BaseCommand<TResult> : ICommand<TResult>
{
    protected readonly ICrestronHomeClient _client;
    protected readonly ILogger _logger;

    protected BaseCommand(ICrestronHomeClient client, ILogger logger)
    {
        _client = client;
        _logger = logger.ForContext(GetType());
    }

    /// <summary>
    /// Execute the command
    /// </summary>
    public abstract Task<TResult> ExecuteAsync();
}

/// <summary>
/// Base class for void commands
/// </summary>
public abstract class BaseCommand : ICommand
{
    protected readonly ICrestronHomeClient _client;
    protected readonly ILogger _logger;

    protected BaseCommand(ICrestronHomeClient client, ILogger logger)
    {
        _client = client;
        _logger = logger.ForContext(GetType());
    }

    /// <summary>
    /// Execute the command
    /// </summary>
    public abstract Task ExecuteAsync();
}
