/*
 * Fetches lights from the controller client and maps the JSON into LightLoadJson.Light objects,
 * either one light through lights/{id} or every light through lights. Failures become values
 * rather than exceptions: the single lookup gives null and the list lookup a new empty list. An
 * empty body or no match logs a Warning, and anything thrown logs an Error with the exception.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve a specific light by ID
/// </summary>
public class GetLightCommand : BaseCommand<LightLoadJson.Light>
{
    /// <summary>
    /// Fixed for each instance, so looking up another light needs its own command object.
    /// </summary>
    private readonly int _lightId;

    public GetLightCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int lightId)
        : base(client, logger)
    {
        _lightId = lightId;
    }

    public override async Task<LightLoadJson.Light> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetLightCommand for light ID {LightId}", _lightId);

            var data = await _client.GetAsync($"lights/{_lightId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetLightCommand returned empty data for light ID {LightId}", _lightId);
                return null;
            }

            var lightResponse = JsonConvert.DeserializeObject<LightLoadJson>(data);

            // Only the first light of the reply is used, and its id is not compared with _lightId.
            // A null or empty lights array falls through to the not-found warning.
            if (lightResponse?.lights?.Count > 0)
            {
                return lightResponse.lights[0];
            }

            _logger.Warning("No light found with ID {LightId}", _lightId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetLightCommand for light ID {LightId}", _lightId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all lights
/// </summary>
public class GetLightsCommand : BaseCommand<List<LightLoadJson.Light>>
{
    public GetLightsCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<LightLoadJson.Light>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetLightsCommand");

            var data = await _client.GetAsync("lights");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetLightsCommand returned empty data");
                return new List<LightLoadJson.Light>();
            }

            var jsonData = JsonConvert.DeserializeObject<LightLoadJson>(data);
            return jsonData?.lights ?? new List<LightLoadJson.Light>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetLightsCommand");
            return new List<LightLoadJson.Light>();
        }
    }
}
