/*
 * Holds a suite door's current state string, three state-name constants and four integer scene
 * Ids, along with a logger and a StateChanged event that starts with an empty handler.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json;
using CrestronHomeController.Models;
using Serilog;

namespace CrestronHomeController
{
    /// <summary>
    /// Suite door states with scene management
    /// </summary>
    public class SuiteDoor
    {
        public const string DND = "DND";
        public const string MAID = "MAID";
        public const string OFF = "OFF";

        public event EventHandler StateChanged = new((object d, EventArgs l) => { });

        public int DndOnId { get; set; }
        public int DndOffId { get; set; }
        public int MaidOnId { get; set; }
        public int MaidOffId { get; set; }

        /// <summary>
        /// The setter assigns directly with no change check, so assigning CurrentState raises no
        /// event.
        /// </summary>
        public string CurrentState
        {
            get => _currentState;
            set => _currentState = value;
        }

        private readonly ILogger _logger = Log.ForContext<SuiteDoor>();
        /// <summary>
        /// Starts as an empty string, not null.
        /// </summary>
        private string _currentState = string.Empty;
        private Dictionary<string, string> _sceneNames = new();

        public SuiteDoor(List<string> options)
        {
        }
    }
}
