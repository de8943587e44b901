/*
 * Fetches door locks from the controller client, either one by ID through doorlocks/{id} or all of
 * them through doorlocks. Both replies are parsed as a DoorLocksResponse wrapper. The single
 * lookup returns the first doorLocks entry or null, and the list lookup returns the list or a new
 * empty one. Exceptions from the request or the parse are logged and swallowed, so neither task
 * faults.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve a specific door lock by ID
/// </summary>
public class GetDoorLockCommand : BaseCommand<DoorLockJson>
{
    /// <summary>
    /// Read-only after construction; used both in the request path and as the DoorLockId log
    /// property.
    /// </summary>
    private readonly int _doorLockId;

    public GetDoorLockCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int doorLockId)
        : base(client, logger)
    {
        _doorLockId = doorLockId;
    }

    public override async Task<DoorLockJson> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetDoorLockCommand for door lock {DoorLockId}", _doorLockId);

            var data = await _client.GetAsync($"doorlocks/{_doorLockId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetDoorLockCommand returned empty data for door lock {DoorLockId}", _doorLockId);
                return null;
            }

            var doorLockResponse = JsonConvert.DeserializeObject<DoorLocksResponse>(data);

            // A null doorLocks list makes the lifted comparison false. A missing array, an empty
            // array and a body of JSON null all reach the not-found warning.
            if (doorLockResponse?.doorLocks?.Count > 0)
            {
                _logger.Debug("Successfully retrieved door lock {DoorLockId}", _doorLockId);
                return doorLockResponse.doorLocks[0];
            }

            _logger.Warning("No door lock found with ID {DoorLockId}", _doorLockId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetDoorLockCommand for door lock {DoorLockId}", _doorLockId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all door locks
/// </summary>
public class GetDoorLocksCommand : BaseCommand<List<DoorLockJson>>
{
    public GetDoorLocksCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<DoorLockJson>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetDoorLocksCommand");

            var data = await _client.GetAsync("doorlocks");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetDoorLocksCommand returned empty data");
                return new List<DoorLockJson>();
            }

            var jsonData = JsonConvert.DeserializeObject<DoorLocksResponse>(data);
            // Returns the deserialized list itself when present, otherwise a fresh empty list.
            return jsonData?.doorLocks ?? new List<DoorLockJson>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetDoorLocksCommand");
            return new List<DoorLockJson>();
        }
    }
}
