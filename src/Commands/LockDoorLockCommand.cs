/*
 * Sends a lock request for one door lock and reports the outcome as a bool. The ID given at
 * construction goes into the POST path, the body is empty but typed as JSON, and the reply is read
 * for its status field. Only a status of "success" yields true. A "failure" status, any other or
 * missing status, an empty reply, unparseable JSON or any exception each log and return false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for locking a door lock in Crestron Home
    /// </summary>
    public class LockDoorLockCommand : BaseCommand<bool>
    {
        private readonly int _doorLockId;

        public LockDoorLockCommand(ICrestronHomeClient client, ILogger logger, int doorLockId)
            : base(client, logger)
        {
            _doorLockId = doorLockId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing LockDoorLockCommand for door lock {DoorLockId}", _doorLockId);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                var data = await _client.PostAsync($"doorlocks/lock/{_doorLockId}", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("LockDoorLockCommand returned empty data for door lock {DoorLockId}", _doorLockId);
                    return false;
                }

                // JObject.Parse throws on text that is not a JSON object, and the catch below
                // turns that into false.
                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("LockDoorLockCommand succeeded for door lock {DoorLockId}", _doorLockId);
                        return true;

                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("LockDoorLockCommand failed for door lock {DoorLockId}: {Error}", _doorLockId, errorMessage);
                        return false;

                    // A missing status field gives null from Value<string>, which matches no case
                    // and lands here.
                    default:
                        _logger.Warning("LockDoorLockCommand returned unknown status '{Status}' for door lock {DoorLockId}", status, _doorLockId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing LockDoorLockCommand for door lock {DoorLockId}", _doorLockId);
                return false;
            }
        }
    }
}
