/*
 * Models one sensor built from SensorJson. It holds presence, level, connection, door and battery
 * values and raises one shared StatusChanged event, with an optional debug log, whenever any of
 * them changes. Boolean helpers compare the stored strings case-insensitively. The constructor
 * fills the backing fields without firing events.
 */
using Newtonsoft.Json;
using Serilog;
using CrestronHomeController.Models;

namespace CrestronHomeController
{
    public class Sensor
    {
        /// <summary>
        /// One event serves all five tracked values. The args carry nothing, so handlers must
        /// reread the properties.
        /// </summary>
        public event EventHandler StatusChanged = new((object d, EventArgs l) => { });

        public int Id { get; set; }
        public string Name { get; set; }
        public string SubType { get; set; }
        public int RoomId { get; set; }

        public string Presence
        {
            get => _presence;
            set
            {
                if (_presence == value)
                    return;

                _logger?.Debug("Sensor presence change {0}->{1}", _presence, value);
                _presence = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// The nullable comparison treats two nulls as equal and null versus a number as different,
        /// so going from null to 0 raises StatusChanged.
        /// </summary>
        public int? Level
        {
            get => _level;
            set
            {
                if (_level == value)
                    return;

                _logger?.Debug("Sensor level change {0}->{1}", _level, value);
                _level = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set
            {
                if (_connectionStatus == value)
                    return;

                _logger?.Debug("Sensor connection status change {0}->{1}", _connectionStatus, value);
                _connectionStatus = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }

        public string DoorStatus
        {
            get => _doorStatus;
            set
            {
                if (_doorStatus == value)
                    return;

                _logger?.Debug("Sensor door status change {0}->{1}", _doorStatus, value);
                _doorStatus = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Battery level is kept as text and compared as a string, so "50" and "50%" count as a
        /// change.
        /// </summary>
        public string BatteryLevel
        {
            get => _batteryLevel;
            set
            {
                if (_batteryLevel == value)
                    return;

                _logger?.Debug("Sensor battery level change {0}->{1}", _batteryLevel, value);
                _batteryLevel = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Each helper is false when its string is null. For example, "Occupied" or "OCCUPIED"
        /// makes IsOccupied true.
        /// </summary>
        public bool IsOccupied => _presence?.ToLower() == "occupied";
        public bool IsOnline => _connectionStatus?.ToLower() == "online";
        public bool IsDoorOpen => _doorStatus?.ToLower() == "open";

        private readonly ILogger _logger;
        private string _presence;
        private int? _level;
        private string _connectionStatus;
        private string _doorStatus;
        private string _batteryLevel;

        public Sensor(SensorJson sensorJson, ILogger logger = null)
        {
            // The logger is optional. With none, each _logger?.Debug call is skipped.
            _logger = logger?.ForContext<Sensor>();

            Id = sensorJson.id;
            Name = sensorJson.name;
            SubType = sensorJson.subType;
            RoomId = sensorJson.roomId;
            // Fields are set directly rather than through the properties, so building a sensor
            // raises no StatusChanged.
            _presence = sensorJson.presence;
            _level = sensorJson.level;
            _connectionStatus = sensorJson.connectionStatus;
            _doorStatus = sensorJson.doorStatus;
            _batteryLevel = sensorJson.batteryLevel;
        }
    }
}
