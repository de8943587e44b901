/*
 * Fetches every thermostat as a list. Empty data, a reply without a thermostats list, and any
 * exception all yield a new empty list instead of null. Callers therefore cannot tell a failure
 * from having no thermostats, except through the log.
 */
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;


namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for retrieving all thermostats from Crestron Home
    /// </summary>
    public class GetThermostatsCommand : BaseCommand<List<ThermostatJson>>
    {
        public GetThermostatsCommand(ICrestronHomeClient client, Serilog.ILogger logger) : base(client, logger)
        {
        }

        public override async Task<List<ThermostatJson>> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing GetThermostatsCommand");

                var data = await _client.GetAsync("thermostats");
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("GetThermostatsCommand returned empty data");
                    return new List<ThermostatJson>();
                }

                var jsonData = JsonConvert.DeserializeObject<ThermostatsResponse>(data);
                // Deserialization returning null, or a response whose list is null, both fall back
                // to an empty list.
                return jsonData?.thermostats ?? new List<ThermostatJson>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing GetThermostatsCommand");
                return new List<ThermostatJson>();
            }
        }
    }
}
