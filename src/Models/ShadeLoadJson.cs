/*
 * A list of shades with id, name, sub type, connection status, room id and a ushort position;
 * refreshes copy only position, and rooms attach shades by room id.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the shades endpoint
/// </summary>
public class ShadeLoadJson
{
    public List<Shade> shades { get; set; }

    public class Shade
    {
        public int id { get; set; }
        public string name { get; set; }
        public string subType { get; set; }
        public string connectionStatus { get; set; }
        public int roomId { get; set; }
        public ushort position { get; set; }
    }
}
