/*
 * A list of scenes with id, name, type, room id and a bool status; refreshes copy only status into
 * held scenes.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the scenes endpoint
/// </summary>
public class SceneJson
{
    public List<Scene> scenes { get; set; }

    public class Scene
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public int roomId { get; set; }
        public bool status { get; set; }
    }
}
