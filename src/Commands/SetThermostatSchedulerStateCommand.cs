/*
 * Sends one thermostat scheduler-state change and reports the outcome as a bool. It follows the
 * same request, post and status-reading path as the mode command. The constructor keeps the id and
 * state. ExecuteAsync wraps them in a one-entry request, posts it as JSON to the schedule
 * endpoint, and maps the reply's status to true or false. Any exception along the way is logged
 * and yields false.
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
    /// Command to set the scheduler state for a thermostat
    /// </summary>
    public class SetThermostatSchedulerStateCommand : BaseCommand<bool>
    {
        private readonly int _thermostatId;
        private readonly string _schedulerState;

        public SetThermostatSchedulerStateCommand(ICrestronHomeClient client, ILogger logger, int thermostatId, string schedulerState)
            : base(client, logger)
        {
            _thermostatId = thermostatId;
            _schedulerState = schedulerState;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetThermostatSchedulerStateCommand for thermostat {ThermostatId} to state {SchedulerState}", _thermostatId, _schedulerState);

                // The scheduler state travels in the entry's mode property and is upper-cased
                // first, so 'abc' is sent as 'ABC'. A null state throws and is caught, which
                // returns false.
                var requestData = new ThermostatSchedulerStateData
                {
                    id = _thermostatId,
                    mode = _schedulerState.ToUpper()
                };

                var request = new ThermostatSchedulerStateRequest();
                request.thermostats.Add(requestData);

                // Serialize the request object into a JSON-formatted string
                var jsonStringData = JsonConvert.SerializeObject(request);

                // Wrap the JSON string in an HTTP POST content object with UTF-8 encoding and associated with the content type "application/json"
                var requestBody = new StringContent(jsonStringData, Encoding.UTF8, "application/json");

                // The reply comes back as raw response text rather than a typed object, so it is
                // checked and parsed below.
                var data = await _client.PostAsync("thermostats/schedule", requestBody);

                // A null or empty reply is treated as failure without attempting to parse it.
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetThermostatSchedulerStateCommand returned empty data for thermostat {ThermostatId}", _thermostatId);
                    return false;
                }

                // Text that is not a JSON object makes Parse throw, which leads to false through
                // the catch. An absent status reads as null.
                var jsonData = JObject.Parse(data);
                string status = jsonData.Value<string>("status");

                // The string switch is case-sensitive, so 'Success' or a null status reaches the
                // default case and returns false. Only 'success' and 'partial' can yield true.
                switch (status)
                {
                    case "success":
                        _logger.Debug("SetThermostatSchedulerStateCommand succeeded for thermostat {ThermostatId}", _thermostatId);
                        return true;

                    // Partial success is judged per device: if the reply lists errorDevices [2, 9]
                    // and this id is 9, the result is false; if this id is 4, the result is true.
                    case "partial":
                        string partialErrorMessage = jsonData.Value<string>("errorMessage");
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("SetThermostatSchedulerStateCommand partial success for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, partialErrorMessage, partialErrorDevices);

                        // Check if this thermostat ID is not in the error devices list (i.e., succeeded)
                        if (partialErrorDevices != null)
                        {
                            // Entries that cannot convert to int make ToObject throw, which the
                            // catch turns into false.
                            var failedDevices = partialErrorDevices.ToObject<int[]>();
                            return !failedDevices.Contains(_thermostatId);
                        }
                        // A partial reply without an errorDevices array leaves the switch here and
                        // reaches the final return true.
                        break;

                    case "failure":
                        string failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("SetThermostatSchedulerStateCommand failed for thermostat {ThermostatId}: {Error}, Failed devices: {FailedDevices}",
                            _thermostatId, failureErrorMessage, failureErrorDevices);
                        return false;

                    default:
                        _logger.Warning("SetThermostatSchedulerStateCommand returned unknown status '{Status}' for thermostat {ThermostatId}", status, _thermostatId);
                        return false;
                }

                // This line is only reachable through the break in the partial case.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetThermostatSchedulerStateCommand for thermostat {ThermostatId}", _thermostatId);
                return false;
            }
        }
    }
}
