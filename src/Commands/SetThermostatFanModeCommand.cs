/*
 * Sets one thermostat's fan mode by serializing a request model, POSTing it to
 * thermostats/fanmode, and then judging the reply's status for that thermostat. A
 * ThermostatFanModeData holding the ID and upper-cased mode is added to a
 * ThermostatFanModeRequest, which JsonConvert turns into the body. "Success" is true, and
 * "partial" is true unless the ID is in errorDevices. "Failure", an unknown or missing status,
 * empty data, invalid JSON and exceptions are logged and false.
 */
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the fan mode of a thermostat in Crestron Home
    /// </summary>
    public class SetThermostatFanModeCommand : BaseCommand<bool>
    {
        private readonly int _thermostatId;
        private readonly string _fanMode;

        public SetThermostatFanModeCommand(ICrestronHomeClient client, ILogger logger, int thermostatId, string fanMode)
            : base(client, logger)
        {
            _thermostatId = thermostatId;
            _fanMode = fanMode;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetThermostatFanModeCommand for thermostat {ThermostatId} to fan mode {FanMode}",
                    _thermostatId, _fanMode);

                // The mode is upper-cased with the current culture, so "auto" is sent as "AUTO". A
                // null fan mode throws here, and the catch returns false.
                var requestData = new ThermostatFanModeData
                {
                    id = _thermostatId,
                    mode = _fanMode.ToUpper()
                };

                // The data entry goes into the request's thermostats list, so the body carries
                // this single thermostat in that list.
                var request = new ThermostatFanModeRequest();
                request.thermostats.Add(requestData);
                var jsonStringData = JsonConvert.SerializeObject(request);

                var requestBody = new StringContent(jsonStringData, Encoding.UTF8, "application/json");

                var data = await _client.PostAsync("thermostats/fanmode", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetThermostatFanModeCommand returned empty data for thermostat {ThermostatId}", _thermostatId);
                    return false;
                }

                // JObject.Parse throws on text that is not a JSON object, and the catch turns that
                // into false.
                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetThermostatFanModeCommand succeeded for thermostat {ThermostatId}", _thermostatId);
                        return true;

                    case "partial":
                        var partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetThermostatFanModeCommand partial success for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, partialErrorMessage, partialErrorDevices);
                        // With errorDevices [21, 30], thermostat 21 gives false and thermostat 5
                        // gives true. A missing errorDevices array also gives true, because null
                        // != true. Non-integer entries make ToObject throw, which ends in false.
                        return partialErrorDevices?.ToObject<int[]>()?.Contains(_thermostatId) != true;

                    case "failure":
                        var failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetThermostatFanModeCommand failed for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, failureErrorMessage, failureErrorDevices);
                        return false;

                    // Also reached when the status field is missing and Value returns null.
                    default:
                        _logger.Warning("SetThermostatFanModeCommand returned unknown status '{Status}' for thermostat {ThermostatId}",
                            status, _thermostatId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetThermostatFanModeCommand for thermostat {ThermostatId}", _thermostatId);
                return false;
            }
        }
    }
}
