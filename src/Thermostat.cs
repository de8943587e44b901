/*
 * Models one thermostat built from ThermostatJson. It copies the id, name, room and the lists of
 * allowed fan modes, system modes and set points, and upper-cases the mode strings. Set points and
 * temperature are converted from tenths to degrees. Each current value's setter raises its own
 * event only when the value changes, always with a null sender and empty args. The constructor
 * takes set points from the current readings first, then falls back to AvailableSetPoints for any
 * still at zero.
 */
using System.Net.Http.Headers;
using System.Net.Http;
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController
{
    public class Thermostat
    {
        /// <summary>
        /// Set-point and temperature fields hold the JSON tenths divided by 10, e.g. 725 becomes
        /// 72.5.
        /// </summary>
        private float _currentCoolSetPoint;
        private float _currentHeatSetPoint;
        private float _currentAutoSetPoint;
        private string _currentMode;
        private string _currentFanMode;
        private string _currentSchedulerState;
        private float _currentTemperature;

        #region Events

        /// <summary>
        /// Each event starts with an empty handler, so it is not null before anyone subscribes.
        /// </summary>
        public event EventHandler ModeChanged = new((object d, EventArgs l) => { });
        public event EventHandler FanModeChanged = new((object d, EventArgs l) => { });
        public event EventHandler SchedulerChanged = new((object d, EventArgs l) => { });
        public event EventHandler CoolSetPointChanged = new((object d, EventArgs l) => { });
        public event EventHandler HeatSetPointChanged = new((object d, EventArgs l) => { });
        public event EventHandler AutoSetPointChanged = new((object d, EventArgs l) => { });
        public event EventHandler TemperatureChanged = new((object d, EventArgs l) => { });

        #endregion //Events

        #region Constants

        // Mode constants
        public const string ModeHeat = "HEAT";
        public const string ModeCool = "COOL";
        /// <summary>
        /// ModeAuto and FanAuto are both "AUTO". The mode constants also serve as set-point type
        /// keys in the constructor.
        /// </summary>
        public const string ModeAuto = "AUTO";
        public const string ModeOff = "OFF";

        // Fan mode constants
        public const string FanAuto = "AUTO";
        public const string FanOn = "ON";
        public const string FanHigh = "HIGH";
        public const string FanMedium = "MEDIUM";
        public const string FanLow = "LOW";

        // Scheduler state constants
        public const string SchedulerStateRun = "RUN";
        public const string SchedulerStateHold = "HOLD";

        #endregion //Constants

        #region Properties

        public int Id { get; set; }
        public string Name { get; set; }
        public int RoomId { get; set; }
        public List<string> AvailableFanModes { get; set; }
        public List<string> AvailableSystemModes { get; set; }
        /// <summary>
        /// Read in the constructor as the fallback source for the cool, heat and auto set points.
        /// </summary>
        public List<SetPointJson> AvailableSetPoints { get; set; }

        /// <summary>
        /// Gets or sets the current system mode of the thermostat.
        /// </summary>
        public string CurrentMode
        {
            get => _currentMode;
            set
            {
                if (_currentMode == value)
                    return;

                _currentMode = value;
                // The sender is null, so a handler shared across thermostats cannot tell from the
                // arguments which one changed.
                ModeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current fan mode of the thermostat.
        /// </summary>
        public string CurrentFanMode
        {
            get => _currentFanMode;
            set
            {
                if (_currentFanMode == value)
                    return;

                _currentFanMode = value;
                FanModeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current scheduler state of the thermostat.
        /// </summary>
        public string CurrentSchedulerState
        {
            get => _currentSchedulerState;
            set
            {
                if (_currentSchedulerState == value)
                    return;

                _currentSchedulerState = value;
                SchedulerChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current cool set point of the thermostat.
        /// </summary>
        public float CurrentCoolSetPoint
        {
            get => _currentCoolSetPoint;
            set
            {
                // Uses exact float equality, so any difference raises CoolSetPointChanged. The
                // same holds for the other set points and the temperature.
                if (_currentCoolSetPoint == value)
                    return;

                _currentCoolSetPoint = value;
                CoolSetPointChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current heat set point of the thermostat.
        /// </summary>
        public float CurrentHeatSetPoint
        {
            get => _currentHeatSetPoint;
            set
            {
                if (_currentHeatSetPoint == value)
                    return;

                _currentHeatSetPoint = value;
                HeatSetPointChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current auto set point of the thermostat.
        /// </summary>
        public float CurrentAutoSetPoint
        {
            get => _currentAutoSetPoint;
            set
            {
                if (_currentAutoSetPoint == value)
                    return;

                _currentAutoSetPoint = value;
                AutoSetPointChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the current temperature of the thermostat.
        /// </summary>
        public float CurrentTemperature
        {
            get => _currentTemperature;
            set
            {
                if (_currentTemperature == value)
                    return;

                _currentTemperature = value;
                TemperatureChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        #endregion //Properties

        /// <summary>
        /// Gets the logger instance for the current class.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<Thermostat>();

        public Thermostat(ThermostatJson thermostatJson)
        {
            // With null data the thermostat keeps its defaults: Id 0, null lists, name and modes,
            // and all set points 0.
            if (thermostatJson == null)
            {
                _logger.Error("Unable to create Thermostat, thermostat data is null");
                return;
            }

            Id = thermostatJson.id;
            Name = thermostatJson.name;
            RoomId = thermostatJson.roomId;
            AvailableFanModes = thermostatJson.availableFanModes;
            AvailableSystemModes = thermostatJson.availableSystemModes;
            AvailableSetPoints = thermostatJson.availableSetPoints;
            // Modes are upper-cased to match the constants, e.g. "heat" becomes "HEAT", and a null
            // mode becomes OFF. Fan mode and scheduler state are upper-cased with no fallback.
            CurrentMode = thermostatJson.currentMode?.ToUpper() ?? ModeOff;
            CurrentFanMode = thermostatJson.currentFanMode.ToUpper();
            CurrentSchedulerState = thermostatJson.schedulerState.ToUpper();

            #region Set Point Management

            if (thermostatJson.currentSetPoint != null)
            {
                // Each entry's type is upper-cased and matched against the mode constants. Values
                // are in tenths, so 780 becomes 78.0. Unknown types are skipped, and a later entry
                // of the same type overwrites an earlier one.
                foreach (var sp in thermostatJson.currentSetPoint)
                {
                    switch (sp.type.ToUpper())
                    {
                        case ModeCool:
                            CurrentCoolSetPoint = sp.temperature / 10f;
                            break;
                        case ModeHeat:
                            CurrentHeatSetPoint = sp.temperature / 10f;
                            break;
                        case ModeAuto:
                            CurrentAutoSetPoint = sp.temperature / 10f;
                            break;
                    }
                }
            }

            // If Current Cool or Heat set points are not set, use the minimum values from AvailableSetPoints
            if (CurrentCoolSetPoint == 0)
            {
                // Zero counts as unset, so a reported set point of exactly 0 is also replaced. The
                // first entry whose type matches case-insensitively is used, e.g. minValue 600
                // gives 60.0.
                var coolSetPoint = AvailableSetPoints.FirstOrDefault(sp => sp.type.ToUpper() == ModeCool);
                if (coolSetPoint != null)
                {
                    CurrentCoolSetPoint = coolSetPoint.minValue / 10f;
                }
            }

            if (CurrentHeatSetPoint == 0)
            {
                // The same fallback applies for heat. With no matching entry, the heat set point
                // stays 0.
                var heatSetPoint = AvailableSetPoints.FirstOrDefault(sp => sp.type.ToUpper() == ModeHeat);
                if (heatSetPoint != null)
                {
                    CurrentHeatSetPoint = heatSetPoint.minValue / 10f;
                }
            }

            if (CurrentAutoSetPoint == 0)
            {
                var autoSetPoint = AvailableSetPoints.FirstOrDefault(sp => sp.type.ToUpper() == ModeAuto);
                if (autoSetPoint != null)
                {
                    // The auto fallback takes the entry's temperature, not its minValue, divided
                    // by 10.
                    CurrentAutoSetPoint = autoSetPoint.temperature / 10f;
                }
            }

            #endregion //Set Point Management

            // Temperature is also in tenths, e.g. 685 becomes 68.5. No outside subscriber exists
            // yet, so events raised during construction reach only the empty handlers.
            CurrentTemperature = thermostatJson.currentTemperature / 10f;
        }
    }
}
