/*
 * Fetches security devices and sensors from the controller client, each either as a full list or
 * as one item by ID. The list commands parse the reply through the SecurityDevicesResponse or
 * SensorsResponse wrapper and return its list, falling back to a new empty list. The single-item
 * commands send the ID in the path, parse the same wrapper and return its first entry or null. No
 * exception leaves ExecuteAsync: the catch logs at Error level and returns the fallback.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve all security devices
/// </summary>
public class GetSecurityDevicesCommand : BaseCommand<List<SecurityDeviceJson>>
{
    public GetSecurityDevicesCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<SecurityDeviceJson>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetSecurityDevicesCommand");

            // The relative path is passed to the client as is; building the full request is left
            // to the ICrestronHomeClient implementation.
            var data = await _client.GetAsync("securitydevices");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetSecurityDevicesCommand returned empty data");
                return new List<SecurityDeviceJson>();
            }

            var jsonData = JsonConvert.DeserializeObject<SecurityDevicesResponse>(data);
            // The count falls back to 0 when the wrapper or its list is null, so this log line
            // cannot throw, even for a body of JSON null.
            _logger.Debug("Retrieved {SecurityDeviceCount} security devices", jsonData?.securityDevices?.Count ?? 0);
            return jsonData?.securityDevices ?? new List<SecurityDeviceJson>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetSecurityDevicesCommand");
            return new List<SecurityDeviceJson>();
        }
    }
}

/// <summary>
/// Command to retrieve a specific security device
/// </summary>
public class GetSecurityDeviceCommand : BaseCommand<SecurityDeviceJson>
{
    /// <summary>
    /// Set once in the constructor and used in the path (7 gives securitydevices/7) and in every
    /// log message.
    /// </summary>
    private readonly int _securityDeviceId;

    public GetSecurityDeviceCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int securityDeviceId)
        : base(client, logger)
    {
        _securityDeviceId = securityDeviceId;
    }

    public override async Task<SecurityDeviceJson> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetSecurityDeviceCommand for security device ID {SecurityDeviceId}", _securityDeviceId);

            var data = await _client.GetAsync($"securitydevices/{_securityDeviceId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetSecurityDeviceCommand returned empty data for security device ID {SecurityDeviceId}", _securityDeviceId);
                return null;
            }

            var securityDeviceResponse = JsonConvert.DeserializeObject<SecurityDevicesResponse>(data);

            // This test is false for a null wrapper, a null list or an empty list, which leads to
            // the not-found warning. Otherwise the first entry is taken without checking its id.
            if (securityDeviceResponse?.securityDevices?.Count > 0)
            {
                _logger.Debug("Retrieved security device {SecurityDeviceId}: {SecurityDeviceName}",
                    _securityDeviceId, securityDeviceResponse.securityDevices[0].name);
                return securityDeviceResponse.securityDevices[0];
            }

            _logger.Warning("Security device with ID {SecurityDeviceId} not found", _securityDeviceId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetSecurityDeviceCommand for security device ID {SecurityDeviceId}", _securityDeviceId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all sensors
/// </summary>
public class GetSensorsCommand : BaseCommand<List<SensorJson>>
{
    public GetSensorsCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<SensorJson>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetSensorsCommand");

            var data = await _client.GetAsync("sensors");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetSensorsCommand returned empty data");
                return new List<SensorJson>();
            }

            var jsonData = JsonConvert.DeserializeObject<SensorsResponse>(data);
            // Uses the same count fallback as the security-device list: 0 when the wrapper or the
            // sensors list is null.
            _logger.Debug("Retrieved {SensorCount} sensors", jsonData?.sensors?.Count ?? 0);
            return jsonData?.sensors ?? new List<SensorJson>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetSensorsCommand");
            return new List<SensorJson>();
        }
    }
}

/// <summary>
/// Command to retrieve a specific sensor
/// </summary>
public class GetSensorCommand : BaseCommand<SensorJson>
{
    private readonly int _sensorId;

    public GetSensorCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int sensorId)
        : base(client, logger)
    {
        _sensorId = sensorId;
    }

    public override async Task<SensorJson> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetSensorCommand for sensor ID {SensorId}", _sensorId);

            var data = await _client.GetAsync($"sensors/{_sensorId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetSensorCommand returned empty data for sensor ID {SensorId}", _sensorId);
                return null;
            }

            var sensorResponse = JsonConvert.DeserializeObject<SensorsResponse>(data);

            // The first sensor's name is logged before it is returned. Later entries, and the id
            // of this entry, are not checked.
            if (sensorResponse?.sensors?.Count > 0)
            {
                _logger.Debug("Retrieved sensor {SensorId}: {SensorName}",
                    _sensorId, sensorResponse.sensors[0].name);
                return sensorResponse.sensors[0];
            }

            _logger.Warning("Sensor with ID {SensorId} not found", _sensorId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetSensorCommand for sensor ID {SensorId}", _sensorId);
            // Null here covers thrown exceptions, such as a failed request or malformed JSON, just
            // as it covers a missing sensor.
            return null;
        }
    }
}
