/*
 * Switches one media room's power by POSTing an empty JSON-typed body to a path that ends in the
 * power state string given at construction. The reply passes two checks in order.
 * ErrorResponseParser.TryParseError runs first, and a non-null error is logged with its
 * FormattedErrorMessage and gives false before status is read. Otherwise "success" gives true,
 * while "failure", an unknown or missing status, empty data, invalid JSON and exceptions give
 * false.
 */
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using CrestronHomeController.Utilities;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the power state of a media room
    /// </summary>
    public class SetMediaRoomPowerCommand : BaseCommand<bool>
    {
        private readonly int _mediaRoomId;
        /// <summary>
        /// Placed into the request path as given; nothing here checks its value or case.
        /// </summary>
        private readonly string _powerState;

        public SetMediaRoomPowerCommand(ICrestronHomeClient client, ILogger logger, int mediaRoomId, string powerState)
            : base(client, logger)
        {
            _mediaRoomId = mediaRoomId;
            _powerState = powerState;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetMediaRoomPowerCommand for media room {MediaRoomId} to state {PowerState}", _mediaRoomId, _powerState);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                var data = await _client.PostAsync($"mediarooms/{_mediaRoomId}/power/{_powerState}", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetMediaRoomPowerCommand returned empty data for media room {MediaRoomId}", _mediaRoomId);
                    return false;
                }

                var jsonData = JObject.Parse(data);

                // Comes before the status switch, so a reply the parser recognises as an error is
                // reported through its formatted message and never reaches the switch.
                var error = ErrorResponseParser.TryParseError(jsonData);
                if (error != null)
                {
                    _logger.Error("SetMediaRoomPowerCommand failed for media room {MediaRoomId}: {Error}",
                        _mediaRoomId, error.FormattedErrorMessage);
                    return false;
                }

                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetMediaRoomPowerCommand succeeded for media room {MediaRoomId}", _mediaRoomId);
                        return true;

                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("SetMediaRoomPowerCommand failed for media room {MediaRoomId}: {Error}", _mediaRoomId, errorMessage);
                        return false;

                    // Also reached for null when the status field is missing.
                    default:
                        _logger.Warning("SetMediaRoomPowerCommand returned unknown status for media room {MediaRoomId}: {Status}", _mediaRoomId, status);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetMediaRoomPowerCommand for media room {MediaRoomId}", _mediaRoomId);
                return false;
            }
        }
    }
}
