/*
 * Moves one shade to a position through shades/SetState and reports whether that shade accepted
 * it. The ID and position fixed at construction form a one-element shades array in the JSON body.
 * "Success" gives true, and "partial" gives true unless the shade's ID appears in errorDevices.
 * "Failure", an unknown or missing status, empty data, invalid JSON and exceptions give false,
 * each with a log entry.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the position of a shade in Crestron Home
    /// </summary>
    public class SetShadePositionCommand : BaseCommand<bool>
    {
        private readonly int _shadeId;
        /// <summary>
        /// As a ushort, the position is always within 0 to 65535 and is written into the body
        /// without further checks.
        /// </summary>
        private readonly ushort _position;

        public SetShadePositionCommand(ICrestronHomeClient client, ILogger logger, int shadeId, ushort position)
            : base(client, logger)
        {
            _shadeId = shadeId;
            _position = position;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetShadePositionCommand for shade {ShadeId} to position {Position}",
                    _shadeId, _position);

                // Doubled braces are literal braces, so shade 9 at position 50 gives { "shades" :
                // [ { "id" : 9, "position" : 50 }]}.
                var requestBody = new StringContent(
                    $"{{ \"shades\" : [ {{ \"id\" : {_shadeId}, \"position\" : {_position} }}]}}",
                    Encoding.UTF8,
                    "application/json");

                var data = await _client.PostAsync("shades/SetState", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetShadePositionCommand returned empty data for shade {ShadeId}", _shadeId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetShadePositionCommand succeeded for shade {ShadeId}", _shadeId);
                        return true;

                    case "partial":
                        var partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetShadePositionCommand partial success for shade {ShadeId}: {Error}, Failed devices: {FailedDevices}",
                            _shadeId, partialErrorMessage, partialErrorDevices);
                        // With errorDevices [9, 11], shade 9 returns false while shade 4 returns
                        // true. A missing errorDevices array also returns true, because null !=
                        // true. Non-integer entries make ToObject throw, which ends in the catch
                        // and false.
                        return partialErrorDevices?.ToObject<int[]>()?.Contains(_shadeId) != true;

                    case "failure":
                        var failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetShadePositionCommand failed for shade {ShadeId}: {Error}, Failed devices: {FailedDevices}",
                            _shadeId, failureErrorMessage, failureErrorDevices);
                        return false;

                    // Also reached for null when the status field is absent.
                    default:
                        _logger.Warning("SetShadePositionCommand returned unknown status '{Status}' for shade {ShadeId}",
                            status, _shadeId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetShadePositionCommand for shade {ShadeId}", _shadeId);
                return false;
            }
        }
    }
}
