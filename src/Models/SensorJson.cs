/*
 * One sensor's readings, with presence, door status and battery level as text and a level that may
 * be absent, plus a list wrapper. Refreshes copy the five readings, but not name, sub type or
 * room.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

public class SensorJson
{
    public int id { get; set; }
    public string name { get; set; }
    public string subType { get; set; }
    public int roomId { get; set; }
    public string presence { get; set; }
    public int? level { get; set; }
    public string connectionStatus { get; set; }
    public string doorStatus { get; set; }
    public string batteryLevel { get; set; }
}

/// <summary>
/// Answer of the sensors endpoint
/// </summary>
public class SensorsResponse
{
    public List<SensorJson> sensors { get; set; }
}
