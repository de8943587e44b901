using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the quickactions endpoint
/// </summary>
public class QuickActionJson
{
    public List<QuickActions> quickActions { get; set; }

    public class QuickActions
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
