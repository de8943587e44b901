/*
 * Sets one light's level with a transition time through lights/SetState and reports whether that
 * light took the change. The ID, level and time fixed at construction are written into a
 * one-element lights array in the JSON body. The reply's status decides the result: "success" is
 * true, and "partial" is true unless this light's ID is among errorDevices. "Failure", an unknown
 * or missing status, empty data, invalid JSON and exceptions are logged and give false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the brightness of a light in Crestron Home
    /// </summary>
    public class SetLightLevelCommand : BaseCommand<bool>
    {
        private readonly int _lightId;
        /// <summary>
        /// As ushort values, level and time are always within 0 to 65535, and no other range check
        /// is applied.
        /// </summary>
        private readonly ushort _level;
        private readonly ushort _time;

        public SetLightLevelCommand(ICrestronHomeClient client, ILogger logger, int lightId, ushort level, ushort time)
            : base(client, logger)
        {
            _lightId = lightId;
            _level = level;
            _time = time;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetLightLevelCommand for light {LightId} to level {Level} over {Time}ms", _lightId, _level, _time);
                // Doubled braces are literal braces in the interpolated string, so light 12 at
                // level 32768 over time 500 gives { "lights" : [ { "id" : 12, "level" : 32768,
                // "time" : 500 }]}.
                var requestBody = new StringContent($"{{ \"lights\" : [ {{ \"id\" : {_lightId}, \"level\" : {_level}, \"time\" : {_time} }}]}}", Encoding.UTF8, "application/json");
                var data = await _client.PostAsync("lights/SetState", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetLightLevelCommand returned empty data for light {LightId}", _lightId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetLightLevelCommand succeeded for light {LightId}", _lightId);
                        return true;

                    case "partial":
                        var partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetLightLevelCommand partial success for light {LightId}: {Error}, Failed devices: {FailedDevices}", 
                            _lightId, partialErrorMessage, partialErrorDevices);
                        // With errorDevices [12, 15] and light 12, Contains is true and false is
                        // returned; for light 7 it returns true. An absent errorDevices array also
                        // counts as success, because null != true. Entries that are not integers
                        // make ToObject throw, which the catch turns into false.
                        return partialErrorDevices?.ToObject<int[]>()?.Contains(_lightId) != true;

                    case "failure":
                        var failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetLightLevelCommand failed for light {LightId}: {Error}, Failed devices: {FailedDevices}",
                            _lightId, failureErrorMessage, failureErrorDevices);
                        return false;

                    default:
                        _logger.Warning("SetLightLevelCommand returned unknown status '{Status}' for light {LightId}", status, _lightId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetLightLevelCommand for light {LightId}", _lightId);
                return false;
            }
        }
    }
}
