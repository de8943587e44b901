/*
 * Stores a quick action's id and display name, and builds a logger tagged with that Id at
 * construction time.
 */
using CrestronHomeController.Models;
using HttpHelpers;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController
{

    public class QuickActions
    {
        private ILogger _logger;

        public string Id { get; set; }

        public string Name { get; set; }

        public QuickActions(string id, string name)
        {
            Id = id;

            Name = name;

            _logger = Log.ForContext<QuickActions>()
                .ForContext("Id", Id);
        }
    }
}
