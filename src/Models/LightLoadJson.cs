/*
 * A list of lights with id, name, sub type, connection status, room id and a ushort level; later
 * refreshes copy only level into held lights.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the lights endpoint
/// </summary>
public class LightLoadJson
{
    public List<Light> lights { get; set; }

    public class Light
    {
        public int id { get; set; }
        public string name { get; set; }
        public string subType { get; set; }
        public string connectionStatus { get; set; }
        public int roomId { get; set; }
        public ushort level { get; set; }
    }
}
