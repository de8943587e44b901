/*
 * Sends a single setpoint for one thermostat and reports whether the controller accepted it.
 * Unlike the mode and scheduler commands, the thermostat id sits on the request itself, and the
 * list holds setpoint entries, each a type and a temperature. This command adds exactly one entry.
 * ExecuteAsync serializes the request, posts it to the setpoint endpoint, and maps the reply's
 * status field to a bool. It logs and returns false on any exception.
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
    /// Command to set the setpoint temperature for a thermostat
    /// </summary>
    public class SetThermostatSetPointCommand : BaseCommand<bool>
    {
        private readonly int _thermostatId;
        private readonly string _type;
        private readonly int _temperature;

        public SetThermostatSetPointCommand(ICrestronHomeClient client, ILogger logger,
            int thermostatId, string type, int temperature)
            : base(client, logger)
        {
            _thermostatId = thermostatId;
            _type = type;
            _temperature = temperature;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetThermostatSetPointCommand for thermostat {ThermostatId} to {Type} setpoint {Temperature}",
                    _thermostatId, _type, _temperature);

                // The type is upper-cased and the temperature multiplied by 10 before sending, so
                // type 'heat' with 72 is sent as 'HEAT' and 720. A null type throws and is caught,
                // which returns false.
                var requestData = new ThermostatSetPointData
                {
                    type = _type.ToUpper(),
                    temperature = _temperature * 10
                };

                var request = new ThermostatSetPointRequest
                {
                    id = _thermostatId
                };
                // Each request carries one setpoint entry. Sending several types at once would
                // need more Add calls on the same request object.
                request.setpoints.Add(requestData);

                var jsonStringData = JsonConvert.SerializeObject(request);
                var requestBody = new StringContent(jsonStringData, Encoding.UTF8, "application/json");

                // The path is passed to the client exactly as written, including its capital
                // letters.
                var data = await _client.PostAsync("thermostats/SetPoint", requestBody);

                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetThermostatSetPointCommand returned empty data for thermostat {ThermostatId}", _thermostatId);
                    return false;
                }

                // A reply that is not a JSON object throws here and ends as false in the catch. A
                // missing status becomes null and falls to the default case.
                var jsonData = JObject.Parse(data);
                string status = jsonData.Value<string>("status");

                // The match is exact and case-sensitive. Only 'success', or a 'partial' reply that
                // does not list this id, can return true.
                switch (status)
                {
                    case "success":
                        _logger.Debug("SetThermostatSetPointCommand succeeded for thermostat {ThermostatId}", _thermostatId);
                        return true;

                    // For partial replies the errorDevices list is compared with this thermostat's
                    // id: errorDevices [5] with id 5 gives false, and with id 8 gives true.
                    case "partial":
                        string partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetThermostatSetPointCommand partial success for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, partialErrorMessage, partialErrorDevices);

                        // Check if this thermostat ID is not in the error devices list (i.e., succeeded)
                        if (partialErrorDevices != null)
                        {
                            // Conversion to int[] throws on entries that are not integers, which
                            // yields false through the catch.
                            var failedDevices = partialErrorDevices.ToObject<int[]>();
                            return !failedDevices.Contains(_thermostatId);
                        }
                        // A partial reply without errorDevices exits the switch here, so the
                        // method returns true below.
                        break;

                    case "failure":
                        string failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetThermostatSetPointCommand failed for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, failureErrorMessage, failureErrorDevices);
                        return false;

                    default:
                        _logger.Warning("SetThermostatSetPointCommand returned unknown status '{Status}' for thermostat {ThermostatId}", status, _thermostatId);
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetThermostatSetPointCommand for thermostat {ThermostatId}", _thermostatId);
                return false;
            }
        }
    }
}
