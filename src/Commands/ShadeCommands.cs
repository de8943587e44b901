/*
 * Fetches window shades from the controller client through the shades path, one by ID or all of
 * them, and parses the reply with the ShadeLoadJson wrapper. Each command catches and logs every
 * exception, so callers always get a value back. The single lookup gives null, and the full lookup
 * a new empty list, whenever the body is empty, parses to nothing or the call fails.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve a specific shade by ID
/// </summary>
public class GetShadeCommand : BaseCommand<ShadeLoadJson.Shade>
{
    private readonly int _shadeId;

    public GetShadeCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int shadeId)
        : base(client, logger)
    {
        _shadeId = shadeId;
    }

    public override async Task<ShadeLoadJson.Shade> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetShadeCommand for shade ID {ShadeId}", _shadeId);

            var data = await _client.GetAsync($"shades/{_shadeId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetShadeCommand returned empty data for shade ID {ShadeId}", _shadeId);
                return null;
            }

            // The single-shade reply is read with the same wrapper as the list, and only its first
            // shade is returned. A null or empty shades list ends at the warning below.
            var shadeResponse = JsonConvert.DeserializeObject<ShadeLoadJson>(data);

            if (shadeResponse?.shades?.Count > 0)
            {
                return shadeResponse.shades[0];
            }

            _logger.Warning("No shade found with ID {ShadeId}", _shadeId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetShadeCommand for shade ID {ShadeId}", _shadeId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all shades
/// </summary>
public class GetShadesCommand : BaseCommand<List<ShadeLoadJson.Shade>>
{
    public GetShadesCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<ShadeLoadJson.Shade>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetShadesCommand");

            var data = await _client.GetAsync("shades");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetShadesCommand returned empty data");
                return new List<ShadeLoadJson.Shade>();
            }

            var jsonData = JsonConvert.DeserializeObject<ShadeLoadJson>(data);
            // Either a null wrapper or a missing shades array yields a fresh empty list.
            return jsonData?.shades ?? new List<ShadeLoadJson.Shade>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetShadesCommand");
            return new List<ShadeLoadJson.Shade>();
        }
    }
}
