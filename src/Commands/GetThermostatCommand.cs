/*
 * Fetches one thermostat by ID and returns it deserialized, or null when nothing usable comes
 * back. The ID fixed at construction forms the request path, such as thermostats/5. The JSON reply
 * is read as a ThermostatsResponse, and the first entry of its thermostats list is the result.
 * Every failure path, including thrown exceptions, is logged and turned into null, so callers must
 * check for null rather than catch.
 */
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for retrieving a specific thermostat from Crestron Home
    /// </summary>
    public class GetThermostatCommand : BaseCommand<ThermostatJson>
    {
        private readonly int _thermostatId;

        public GetThermostatCommand(ICrestronHomeClient client, ILogger logger, int thermostatId)
            : base(client, logger)
        {
            _thermostatId = thermostatId;
        }

        public override async Task<ThermostatJson> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing GetThermostatCommand for thermostat {ThermostatId}", _thermostatId);

                var data = await _client.GetAsync($"thermostats/{_thermostatId}");
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("GetThermostatCommand returned empty data for thermostat {ThermostatId}", _thermostatId);
                    return null;
                }

                var thermostatResponse = JsonConvert.DeserializeObject<ThermostatsResponse>(data);
                // The null-conditional chain makes a missing response or missing list compare as
                // false, so those cases and an empty list reach the not-found warning. With
                // several entries, only the first is returned.
                if (thermostatResponse?.thermostats?.Count > 0)
                {
                    _logger.Debug("Successfully retrieved thermostat {ThermostatId}", _thermostatId);
                    return thermostatResponse.thermostats[0];
                }

                _logger.Warning("No thermostat found with ID {ThermostatId}", _thermostatId);
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing GetThermostatCommand for thermostat {ThermostatId}", _thermostatId);
                return null;
            }
        }
    }
}
