/*
 * Sends one thermostat mode change to the controller and reduces the reply to true or false. The
 * constructor stores the target id and mode. ExecuteAsync builds a request with a single
 * thermostat entry, serializes it to JSON, posts it to the mode endpoint through the shared
 * client, and then reads the reply's status field. Every exception from the post, the parsing or
 * the array conversion is logged and turned into false, so callers only ever see a bool.
 */
using CrestronHomeController.Models;
using CrestronHomeController.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command to set the mode for a thermostat
    /// </summary>
    public class SetThermostatModeCommand : BaseCommand<bool>
    {
        private readonly int _thermostatId;
        private readonly string _mode;

        public SetThermostatModeCommand(ICrestronHomeClient client, ILogger logger, int thermostatId, string mode)
            : base(client, logger)
        {
            _thermostatId = thermostatId;
            _mode = mode;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetThermostatModeCommand for thermostat {ThermostatId} to mode {Mode}", _thermostatId, _mode);

                // The mode is upper-cased before it is sent, so 'cool' goes out as 'COOL'. A null
                // mode throws here and ends in the catch, which returns false.
                var requestData = new ThermostatModeData
                {
                    id = _thermostatId,
                    mode = _mode.ToUpper()
                };

                var request = new ThermostatModeRequest();
                // The request holds a list, but this command adds exactly one entry to it.
                request.thermostats.Add(requestData);

                var jsonStringData = JsonConvert.SerializeObject(request);
                var requestBody = new StringContent(jsonStringData, Encoding.UTF8, "application/json");

                var data = await _client.PostAsync("thermostats/mode", requestBody);

                // A null or empty reply counts as failure before any parsing is tried.
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetThermostatModeCommand returned empty data for thermostat {ThermostatId}", _thermostatId);
                    return false;
                }

                // JObject.Parse throws if the text is not a JSON object, and that ends in the
                // catch. A missing status property gives null, which falls to the default case.
                var jsonData = JObject.Parse(data);
                string status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetThermostatModeCommand succeeded for thermostat {ThermostatId}", _thermostatId);
                        return true;

                    // For a partial reply, the result depends on whether this thermostat's id is
                    // listed in errorDevices. With errorDevices [3, 7], id 7 returns false and id
                    // 5 returns true.
                    case "partial":
                        string partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetThermostatModeCommand partial success for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, partialErrorMessage, partialErrorDevices);

                        // Check if this thermostat ID is not in the error devices list (i.e., succeeded)
                        if (partialErrorDevices != null)
                        {
                            // ToObject throws if any entry cannot convert to int, and the catch
                            // turns that into false.
                            var failedDevices = partialErrorDevices.ToObject<int[]>();
                            return !failedDevices.Contains(_thermostatId);
                        }
                        // This is reached only when a partial reply has no errorDevices array.
                        // Control then leaves the switch and the method returns true below.
                        break;

                    case "failure":
                        string failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetThermostatModeCommand failed for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, failureErrorMessage, failureErrorDevices);
                        return false;

                    default:
                        _logger.Warning("SetThermostatModeCommand returned unknown status '{Status}' for thermostat {ThermostatId}", status, _thermostatId);
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetThermostatModeCommand for thermostat {ThermostatId}", _thermostatId);
                return false;
            }
        }
    }
}
