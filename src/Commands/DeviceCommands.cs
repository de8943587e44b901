/*
 * Fetches one device by ID, or the whole device collection, from the controller client and parses
 * the JSON into the DevicesInfo model. Both commands catch and log every exception, so their tasks
 * never fault. On failure the single lookup yields null, and the collection lookup yields a
 * DevicesInfo holding an empty devices list.
 */
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve a specific device by ID
/// </summary>
public class GetDeviceCommand : BaseCommand<Models.DevicesInfo.Device>
{
    private readonly int _deviceId;

    public GetDeviceCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int deviceId)
        : base(client, logger)
    {
        _deviceId = deviceId;
    }

    public override async Task<Models.DevicesInfo.Device> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetDeviceCommand for device ID {DeviceId}", _deviceId);

            var data = await _client.GetAsync($"devices/{_deviceId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetDeviceCommand returned empty data for device ID {DeviceId}", _deviceId);
                return null;
            }

            // The single-device reply uses the same DevicesInfo wrapper as the list endpoint. The
            // first entry is taken, and its id is not checked against _deviceId.
            var deviceResponse = JsonConvert.DeserializeObject<Models.DevicesInfo>(data);

            if (deviceResponse?.devices?.Count > 0)
            {
                return deviceResponse.devices[0];
            }

            _logger.Warning("No device found with ID {DeviceId}", _deviceId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetDeviceCommand for device ID {DeviceId}", _deviceId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all devices
/// </summary>
public class GetDevicesCommand : BaseCommand<Models.DevicesInfo>
{
    public GetDevicesCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<Models.DevicesInfo> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetDevicesCommand");

            var data = await _client.GetAsync("devices");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetDevicesCommand returned empty data");
                // This command returns the wrapper itself rather than its list. Its fallbacks
                // therefore build a DevicesInfo with a new empty devices list instead of returning
                // null.
                return new Models.DevicesInfo { devices = new() };
            }

            var deviceInfo = JsonConvert.DeserializeObject<Models.DevicesInfo>(data);
            return deviceInfo ?? new Models.DevicesInfo { devices = new() };
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetDevicesCommand");
            return new Models.DevicesInfo { devices = new() };
        }
    }
}
