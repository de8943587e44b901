using System.Collections.Generic;
namespace CrestronHomeController.Models;

public class SetPointJson
{
    public string type { get; set; }
    public int temperature { get; set; }
    public int minValue { get; set; }
    public int maxValue { get; set; }
}

/// <summary>
/// Mode request for changing the hvac system mode
/// </summary>
public class ThermostatModeRequest
{
    public List<ThermostatModeData> thermostats { get; set; } = new();
}

public class ThermostatModeData
{
    public int id { get; set; }
    public string mode { get; set; }
}

/// <summary>
/// Request for changing the fan mode
/// </summary>
public class ThermostatFanModeRequest
{
    public List<ThermostatFanModeData> thermostats { get; set; } = new();
}

public class ThermostatFanModeData
{
    public int id { get; set; }
    public string mode { get; set; }
}

/// <summary>
/// Request for changing the scheduler state
/// </summary>
public class ThermostatSchedulerStateRequest
{
    public List<ThermostatSchedulerStateData> thermostats { get; set; } = new();
}

public class ThermostatSchedulerStateData
{
    public int id { get; set; }
    public string mode { get; set; }
}

/// <summary>
/// Set point request for setting temperatures
/// </summary>
public class ThermostatSetPointRequest
{
    public int id { get; set; }
    public List<ThermostatSetPointData> setpoints { get; set; } = new();
}

public class ThermostatSetPointData
{
    public string type { get; set; }
    public int temperature { get; set; }
}

/// <summary>
/// A thermostat as the thermostats endpoint gives it; temperatures in tenths of a degree
/// </summary>
public class ThermostatJson
{
    public int id { get; set; }
    public string name { get; set; }
    public int roomId { get; set; }
    public List<string> availableFanModes { get; set; }
    public List<string> availableSystemModes { get; set; }
    public List<SetPointJson> availableSetPoints { get; set; }
    public List<SetPointJson> currentSetPoint { get; set; }
    public string currentMode { get; set; }
    public string currentFanMode { get; set; }
    public string schedulerState { get; set; }
    public int currentTemperature { get; set; }
}

/// <summary>
/// Answer of the thermostats endpoint
/// </summary>
public class ThermostatsResponse
{
    public List<ThermostatJson> thermostats { get; set; }
}
