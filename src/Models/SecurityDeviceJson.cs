/*
 * One security device's id, name, room, current state, connection status and available state
 * names, plus a list wrapper; on refresh a null list becomes empty.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

public class SecurityDeviceJson
{
    public int id { get; set; }
    public string name { get; set; }
    public int roomId { get; set; }
    public string currentState { get; set; }
    public string connectionStatus { get; set; }
    public List<string> availableStates { get; set; }
}

/// <summary>
/// Answer of the securitydevices endpoint
/// </summary>
public class SecurityDevicesResponse
{
    public List<SecurityDeviceJson> securityDevices { get; set; }
}
