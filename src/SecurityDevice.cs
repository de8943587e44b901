/*
 * Models one security device built from SecurityDeviceJson. It tracks the current state and
 * connection status as strings and raises the single StateChanged event when either one changes.
 * It also offers case-insensitive checks on those strings and a test against the list of states
 * the device allows. Debug logging happens only when a logger is passed to the constructor.
 */
using Newtonsoft.Json;
using Serilog;
using CrestronHomeController.Models;

namespace CrestronHomeController
{
    public class SecurityDevice
    {
        /// <summary>
        /// Shared by both CurrentState and ConnectionStatus, so handlers must reread both
        /// properties to see what changed.
        /// </summary>
        public event EventHandler StateChanged = new((object d, EventArgs l) => { });

        public int Id { get; set; }
        public string Name { get; set; }
        public int RoomId { get; set; }

        public string CurrentState
        {
            get => _currentState;
            set
            {
                if (_currentState == value)
                    return;

                _logger?.Debug("Security device state change {0}->{1}", _currentState, value);
                _currentState = value;
                StateChanged?.Invoke(this, new EventArgs());
            }
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if (_connectionStatus == value)
                    return;

                _logger?.Debug("Security device connection status change {0}->{1}", _connectionStatus, value);
                _connectionStatus = value;
                StateChanged?.Invoke(this, new EventArgs());
            }
        }

        public List<string> AvailableStates { get; set; } = new List<string>();

        public bool IsDisarmed => _currentState?.ToLower() == "disarmed";
        /// <summary>
        /// True for any non-empty state beginning with "arm" in any case, e.g. "ArmAway" or
        /// "armed". "alarm" begins with "al" and gives false.
        /// </summary>
        public bool IsArmed => !string.IsNullOrEmpty(_currentState) && (_currentState.ToLower().StartsWith("arm") || _currentState.ToLower() == "armed");
        public bool IsArmAway => _currentState?.ToLower() == "armaway";
        public bool IsArmStay => _currentState?.ToLower() == "armstay";
        public bool IsArmInstant => _currentState?.ToLower() == "arminstant";
        public bool IsInAlarm => _currentState?.ToLower() == "alarm";
        public bool IsInEntryDelay => _currentState?.ToLower() == "entrydelay";
        public bool IsInExitDelay => _currentState?.ToLower() == "exitdelay";
        public bool IsFireAlarm => _currentState?.ToLower() == "fire";
        public bool IsOnline => _connectionStatus?.ToLower() == "online";

        private readonly ILogger _logger;
        private string _currentState;
        private string _connectionStatus;

        /// <summary>
        /// Backing fields are written directly, so construction raises no StateChanged and logs
        /// nothing. A null availableStates becomes an empty list.
        /// </summary>
        public SecurityDevice(SecurityDeviceJson securityDeviceJson, ILogger logger = null)
        {
            _logger = logger?.ForContext<SecurityDevice>();

            Id = securityDeviceJson.id;
            Name = securityDeviceJson.name;
            RoomId = securityDeviceJson.roomId;
            _currentState = securityDeviceJson.currentState;
            _connectionStatus = securityDeviceJson.connectionStatus;
            AvailableStates = securityDeviceJson.availableStates ?? new List<string>();
        }

        public bool CanChangeToState(string state)
        {
            // Case-insensitive exact match, so "ARMSTAY" matches "armStay". An empty list allows
            // no state.
            return AvailableStates.Any(s => s.Equals(state, StringComparison.OrdinalIgnoreCase));
        }
    }
}
