/*
 * One door lock's id, name, type, connection status, room id and status text, plus a list wrapper;
 * refreshes copy status and connection status.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

public class DoorLockJson
{
    public int id { get; set; }
    public string name { get; set; }
    public string type { get; set; }
    public string connectionStatus { get; set; }
    public int roomId { get; set; }
    public string status { get; set; }
}

/// <summary>
/// Answer of the doorlocks endpoint
/// </summary>
public class DoorLocksResponse
{
    public List<DoorLockJson> doorLocks { get; set; }
}
