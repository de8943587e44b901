using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the rooms endpoint
/// </summary>
public class RoomJson
{
    public List<Room> rooms { get; set; }

    public class Room
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
