/*
 * Holds a list of devices, each with id, name, type text and room id; the controller stores them
 * as received.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the devices endpoint
/// </summary>
public class DevicesInfo
{
    public List<Device> devices { get; set; }

    public class Device
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int roomId { get; set; }
    }
}
