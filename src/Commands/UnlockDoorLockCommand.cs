/*
 * Unlocks one door lock by posting an empty JSON body to a path that carries the lock id, then
 * turns the reply's status into a bool. Only an exact 'success' returns true. A 'failure' status,
 * any other or missing status, an empty reply and every exception return false, each logged at its
 * own level.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command to unlock a door lock
    /// </summary>
    public class UnlockDoorLockCommand : BaseCommand<bool>
    {
        private readonly int _doorLockId;

        public UnlockDoorLockCommand(ICrestronHomeClient client, ILogger logger, int doorLockId)
            : base(client, logger)
        {
            _doorLockId = doorLockId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing UnlockDoorLockCommand for door lock {DoorLockId}", _doorLockId);

                // Create empty content for POST request
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                // The id is appended after the action, so lock 4 requests 'doorlocks/unlock/4'.
                var data = await _client.PostAsync($"doorlocks/unlock/{_doorLockId}", requestBody);

                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("UnlockDoorLockCommand returned empty data for door lock {DoorLockId}", _doorLockId);
                    return false;
                }

                // Non-object JSON or malformed text throws here and is turned into false by the
                // catch. A missing status becomes null.
                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("UnlockDoorLockCommand succeeded for door lock {DoorLockId}", _doorLockId);
                        return true;

                    // Door locks have no partial case, so a 'partial' reply falls to default and
                    // returns false.
                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("UnlockDoorLockCommand failed for door lock {DoorLockId}: {Error}", _doorLockId, errorMessage);
                        return false;

                    default:
                        _logger.Warning("UnlockDoorLockCommand returned unknown status '{Status}' for door lock {DoorLockId}", status, _doorLockId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing UnlockDoorLockCommand for door lock {DoorLockId}", _doorLockId);
                return false;
            }
        }
    }
}
