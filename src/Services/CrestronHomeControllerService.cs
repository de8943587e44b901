/*
 * Keeps one live object per light, shade, scene, media room, thermostat, quick action, door lock,
 * sensor, security device and room, filled from the processor, and sends it control commands.
 * Construction starts token maintenance and one background poll; until a poll reaches the
 * processor and completes a full refresh, each poll retries configuration instead of refreshing. A
 * refresh reads every kind of load and merges each answer into its dictionary by id, updating
 * known objects in place; it then reads the rooms and attaches the held loads to them by room id.
 * The Get methods without Async only read these dictionaries, while the Async reads and the
 * controls each build one command and run it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CrestronHomeController.Commands;
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using Serilog;

namespace CrestronHomeController.Services
{
    /// <summary>
    /// The controller: reads and drives the processor through the commands, and keeps one object per load
    /// </summary>
    public class CrestronHomeControllerService : ICrestronHomeController
    {
        private readonly ICrestronHomeClient _client;
        private readonly ITokenManager _tokenManager;
        private readonly ILogger _logger;

        /// <summary>
        /// Entries are added or updated by the refresh methods and never removed here, so an id
        /// that the processor stops reporting keeps its last state.
        /// </summary>
        private readonly ConcurrentDictionary<int, Light> _lights = new();
        private readonly ConcurrentDictionary<int, Shade> _shades = new();
        private readonly ConcurrentDictionary<int, Scene> _scenes = new();
        /// <summary>
        /// Devices are stored as received, and each refresh replaces the entry for its id, unlike
        /// the other dictionaries, whose objects are updated in place.
        /// </summary>
        private readonly ConcurrentDictionary<int, DevicesInfo.Device> _devices = new();
        private readonly ConcurrentDictionary<int, MediaRoom> _mediaRooms = new();
        private readonly ConcurrentDictionary<int, Thermostat> _thermostats = new();
        private readonly ConcurrentDictionary<string, QuickActions> _quickActions = new();
        private readonly ConcurrentDictionary<int, DoorLock> _doorLocks = new();
        private readonly ConcurrentDictionary<int, Sensor> _sensors = new();
        private readonly ConcurrentDictionary<int, SecurityDevice> _securityDevices = new();
        private readonly ConcurrentDictionary<int, Area> _areas = new();

        /// <summary>
        /// The timer of the current polling loop; null when polling was never started or has been
        /// stopped.
        /// </summary>
        private PeriodicTimer _pollTimer;
        /// <summary>
        /// 1 while a poll runs and 0 otherwise; PollAsync swaps it atomically, so polls never
        /// overlap.
        /// </summary>
        private int _polling;
        /// <summary>
        /// Set only after a connected refresh and the GroupsAdded handlers have completed; until
        /// then every poll runs configuration instead.
        /// </summary>
        private bool _systemConfigured;

        /// <summary>
        /// The result of the latest connection test made by a poll; it is false until the first
        /// test returns.
        /// </summary>
        public bool IsConnected { get; private set; }
        /// <summary>
        /// Both events are raised at most once per instance, from the background poll and not from
        /// the caller's thread.
        /// </summary>
        public event EventHandler SystemConfigured;
        public event EventHandler GroupsAdded;

        /// <summary>
        /// Builds the client and token manager from the connection details. The chained constructor
        /// runs first and starts token maintenance and the first poll; this body then starts the
        /// repeating poll every pollIntervalSeconds.
        /// </summary>
        public CrestronHomeControllerService(string ipAddress, string port, string authToken, ILogger logger, int pollIntervalSeconds)
            : this(CrestronHomeControllerFactory.CreateComponents(ipAddress, port, authToken, logger), logger)
        {
            StartPolling(pollIntervalSeconds);
        }

        /// <summary>
        /// Splits the factory's pair, so that the public constructor can hand the result of one
        /// call to the injecting constructor.
        /// </summary>
        private CrestronHomeControllerService((ICrestronHomeClient client, ITokenManager tokenManager) components, ILogger logger)
            : this(components.client, components.tokenManager, logger)
        {
        }

        /// <summary>
        /// Takes ready-made parts. It does not start the repeating poll, so after the single
        /// background poll, configuration and refreshes run again only once StartPolling is called.
        /// </summary>
        public CrestronHomeControllerService(ICrestronHomeClient client, ITokenManager tokenManager, ILogger logger)
        {
            _client = client;
            _tokenManager = tokenManager;
            _logger = logger.ForContext<CrestronHomeControllerService>();

            _tokenManager.StartTokenMaintenance();

            // The first poll configures the system in the background
            Task.Run(PollAsync);
        }

        /// <summary>
        /// Returns without setting the configured flag when the test fails, so the next poll calls
        /// this again. An exception from the refresh reaches PollAsync and also leaves the flag
        /// unset.
        /// </summary>
        private async Task ConfigureSystemAsync()
        {
            IsConnected = await _client.TestConnectionAsync();
            if (!IsConnected)
            {
                _logger.Warning("Processor not reachable; the configuration is tried again at the next poll");
                return;
            }

            // GroupsAdded comes after the refresh, so its handlers find the rooms with their loads
            // attached.
            await RefreshAllAsync();
            GroupsAdded?.Invoke(this, EventArgs.Empty);

            _systemConfigured = true;
            SystemConfigured?.Invoke(this, EventArgs.Empty);
        }

        // Every kind of load first, then the rooms that track them
        private async Task RefreshAllAsync()
        {
            // The calls run one after another. If one throws, the rest are skipped for this round
            // and the exception goes up to PollAsync.
            await GetAllLightsAsync();
            await GetAllShadesAsync();
            await GetAllScenesAsync();
            await GetAllDevicesAsync();
            await GetAllMediaRoomsAsync();
            await GetAllThermostatsAsync();
            await GetAllQuickActionsAsync();
            await GetAllDoorLocksAsync();
            await GetAllSensorsAsync();
            await GetAllSecurityDevicesAsync();
            await GetAllRoomsAsync();
        }

        // One object per id: a new id makes the object, a known one is updated through its setters
        private static List<TObject> Track<TKey, TJson, TObject>(IEnumerable<TJson> items, ConcurrentDictionary<TKey, TObject> held,
            Func<TJson, TKey> key, Func<TJson, TObject> create, Action<TObject, TJson> update)
        {
            // AddOrUpdate returns the stored object, so the list holds the same instances as the
            // dictionary, in the answer's order, and references kept by areas or callers stay
            // current. Example: a first answer {id 3, level 10} creates light 3, and a later {id
            // 3, level 40} sets that same object's level to 40. A duplicate id in one answer
            // updates one object and appears twice in the list. A null items throws from Select.
            return items.Select(json => held.AddOrUpdate(key(json), _ => create(json), (_, existing) =>
            {
                update(existing, json);
                return existing;
            })).ToList();
        }

        #region Data Loading

        public async Task<List<Light>> GetAllLightsAsync()
        {
            // Later refreshes change only level; name, room and connection status are never
            // updated here.
            return Track(await new GetLightsCommand(_client, _logger).ExecuteAsync(), _lights,
                json => json.id, json => new Light(json), (light, json) => light.level = json.level);
        }

        /// <summary>
        /// Reads one light straight from the processor; like the other single-item Async reads, the
        /// raw answer is returned and is not merged into the held objects.
        /// </summary>
        public Task<LightLoadJson.Light> GetLightAsync(int lightId) => new GetLightCommand(_client, _logger, lightId).ExecuteAsync();

        public async Task<List<Shade>> GetAllShadesAsync()
        {
            // On known shades only position is refreshed.
            return Track(await new GetShadesCommand(_client, _logger).ExecuteAsync(), _shades,
                json => json.id, json => new Shade(json), (shade, json) => shade.position = json.position);
        }

        public Task<ShadeLoadJson.Shade> GetShadeAsync(int shadeId) => new GetShadeCommand(_client, _logger, shadeId).ExecuteAsync();

        public async Task<List<Scene>> GetAllScenesAsync()
        {
            // On known scenes only status is refreshed.
            return Track(await new GetScenesCommand(_client, _logger).ExecuteAsync(), _scenes,
                json => json.id, json => new Scene(json), (scene, json) => scene.status = json.status);
        }

        public Task<SceneJson.Scene> GetSceneAsync(int sceneId) => new GetSceneCommand(_client, _logger, sceneId).ExecuteAsync();

        public async Task<List<DevicesInfo.Device>> GetAllDevicesAsync()
        {
            // A missing devices list gives an empty result instead of throwing.
            var devices = (await new GetDevicesCommand(_client, _logger).ExecuteAsync()).devices ?? new List<DevicesInfo.Device>();
            foreach (var device in devices) _devices[device.id] = device;
            return devices;
        }

        public Task<DevicesInfo.Device> GetDeviceAsync(int deviceId) => new GetDeviceCommand(_client, _logger, deviceId).ExecuteAsync();

        public async Task<List<MediaRoom>> GetAllMediaRoomsAsync()
        {
            // For a known room a new MediaRoom is built from the answer and its values are copied
            // across, so the held object gets the same conversions that the constructor applies;
            // id is not copied, because it is the key.
            return Track(await new GetMediaRoomsCommand(_client, _logger).ExecuteAsync(), _mediaRooms,
                json => json.id, json => new MediaRoom(json), (room, json) =>
                {
                    var current = new MediaRoom(json);
                    room.Name = current.Name;
                    room.AvailableSources = current.AvailableSources;
                    room.MuteState = current.MuteState;
                    room.PowerIsOff = current.PowerIsOff;
                    room.ActiveVolume = current.ActiveVolume;
                    room.ActiveSourceId = current.ActiveSourceId;
                    room.ActiveSource = current.ActiveSource;
                });
        }

        public Task<MediaRoomJson.MediaRoom> GetMediaRoomAsync(int mediaRoomId) => new GetMediaRoomCommand(_client, _logger, mediaRoomId).ExecuteAsync();

        public async Task<List<Thermostat>> GetAllThermostatsAsync()
        {
            // Same approach as media rooms: the values come from a Thermostat built from the
            // answer, so the modes, scheduler state, the three set points and the temperature are
            // read the same way as at creation.
            return Track(await new GetThermostatsCommand(_client, _logger).ExecuteAsync(), _thermostats,
                json => json.id, json => new Thermostat(json), (thermostat, json) =>
                {
                    var current = new Thermostat(json);
                    thermostat.CurrentMode = current.CurrentMode;
                    thermostat.CurrentFanMode = current.CurrentFanMode;
                    thermostat.CurrentSchedulerState = current.CurrentSchedulerState;
                    thermostat.CurrentCoolSetPoint = current.CurrentCoolSetPoint;
                    thermostat.CurrentHeatSetPoint = current.CurrentHeatSetPoint;
                    thermostat.CurrentAutoSetPoint = current.CurrentAutoSetPoint;
                    thermostat.CurrentTemperature = current.CurrentTemperature;
                });
        }

        public Task<ThermostatJson> GetThermostatAsync(int thermostatId) => new GetThermostatCommand(_client, _logger, thermostatId).ExecuteAsync();

        public async Task<List<QuickActions>> GetAllQuickActionsAsync()
        {
            // Quick actions are keyed by their string id, and only the name is refreshed.
            return Track(await new GetQuickActionsCommand(_client, _logger).ExecuteAsync(), _quickActions,
                json => json.id, json => new QuickActions(json.id, json.name), (action, json) => action.Name = json.name);
        }

        public async Task<List<DoorLock>> GetAllDoorLocksAsync()
        {
            return Track(await new GetDoorLocksCommand(_client, _logger).ExecuteAsync(), _doorLocks,
                json => json.id, json => new DoorLock(json), (doorLock, json) =>
                {
                    doorLock.Status = json.status;
                    doorLock.ConnectionStatus = json.connectionStatus;
                });
        }

        public Task<DoorLockJson> GetDoorLockAsync(int doorLockId) => new GetDoorLockCommand(_client, _logger, doorLockId).ExecuteAsync();

        public async Task<List<Sensor>> GetAllSensorsAsync()
        {
            // Name, sub type and room keep their first values; the five readings are replaced, and
            // level becomes null when the answer has none.
            return Track(await new GetSensorsCommand(_client, _logger).ExecuteAsync(), _sensors,
                json => json.id, json => new Sensor(json, _logger), (sensor, json) =>
                {
                    sensor.Presence = json.presence;
                    sensor.Level = json.level;
                    sensor.ConnectionStatus = json.connectionStatus;
                    sensor.DoorStatus = json.doorStatus;
                    sensor.BatteryLevel = json.batteryLevel;
                });
        }

        public Task<SensorJson> GetSensorAsync(int sensorId) => new GetSensorCommand(_client, _logger, sensorId).ExecuteAsync();

        public async Task<List<SecurityDevice>> GetAllSecurityDevicesAsync()
        {
            return Track(await new GetSecurityDevicesCommand(_client, _logger).ExecuteAsync(), _securityDevices,
                json => json.id, json => new SecurityDevice(json, _logger), (device, json) =>
                {
                    device.CurrentState = json.currentState;
                    device.ConnectionStatus = json.connectionStatus;
                    // A missing list becomes empty, so an update never stores null in
                    // AvailableStates.
                    device.AvailableStates = json.availableStates ?? new List<string>();
                });
        }

        public Task<SecurityDeviceJson> GetSecurityDeviceAsync(int securityDeviceId) => new GetSecurityDeviceCommand(_client, _logger, securityDeviceId).ExecuteAsync();

        public async Task<List<Area>> GetAllRoomsAsync()
        {
            // The update does nothing, so a known room keeps the name it had when first seen.
            var areas = Track(await new GetRoomsCommand(_client, _logger).ExecuteAsync(), _areas,
                json => json.id, json => new Area(json), (area, json) => { });

            // Attaches every held load whose room id matches. TryAdd ignores ids that are already
            // attached, so repeated refreshes add only new loads, and loads already attached need
            // no re-adding because they are updated in place. Scenes, door locks, sensors and
            // security devices are only ever added here, so one that changes room also stays in
            // its old room.
            foreach (var area in areas)
            {
                // Reads only the held dictionaries, so loads appear in rooms only after their own
                // GetAll methods have run.
                foreach (var light in _lights.Values.Where(l => l.roomId == area.id)) area.TrackLightLoad(light);
                foreach (var shade in _shades.Values.Where(s => s.roomId == area.id)) area.TrackShadeLoad(shade);
                foreach (var scene in _scenes.Values.Where(s => s.roomId == area.id)) area.AreaScenes.TryAdd(scene.id, scene);
                foreach (var doorLock in _doorLocks.Values.Where(d => d.RoomId == area.id)) area.AreaDoorLocks.TryAdd(doorLock.Id, doorLock);
                foreach (var sensor in _sensors.Values.Where(s => s.RoomId == area.id)) area.AreaSensors.TryAdd(sensor.Id, sensor);
                foreach (var device in _securityDevices.Values.Where(s => s.RoomId == area.id)) area.AreaSecurityDevices.TryAdd(device.Id, device);

                // With 0 each looks through all its loads
                area.UpdateLightState(0);
                area.UpdateShadeState(0);
            }

            return areas;
        }

        public Task<RoomJson.Room> GetRoomAsync(int roomId) => new GetRoomCommand(_client, _logger, roomId).ExecuteAsync();

        #endregion

        #region Data Retrieval

        /// <summary>
        /// These make no request. Each returns null for an unknown id, or before the first refresh.
        /// </summary>
        public Light GetLight(int id) => _lights.GetValueOrDefault(id);
        public Shade GetShade(int id) => _shades.GetValueOrDefault(id);
        public Scene GetScene(int id) => _scenes.GetValueOrDefault(id);
        public DevicesInfo.Device GetDevice(int id) => _devices.GetValueOrDefault(id);
        public MediaRoom GetMediaRoom(int id) => _mediaRooms.GetValueOrDefault(id);
        public Thermostat GetThermostat(int id) => _thermostats.GetValueOrDefault(id);
        public DoorLock GetDoorLock(int id) => _doorLocks.GetValueOrDefault(id);
        public Sensor GetSensor(int id) => _sensors.GetValueOrDefault(id);
        public SecurityDevice GetSecurityDevice(int id) => _securityDevices.GetValueOrDefault(id);
        public Area GetArea(int id) => _areas.GetValueOrDefault(id);

        #endregion

        #region Controls

        /// <summary>
        /// CallerMemberName fills control with the name of the calling public method, so a failed
        /// light command logs "SetLightLevelAsync failed". Most controls expose only Task, so their
        /// callers learn of a failure only from the log, while the mute and unmute methods return
        /// the bool.
        /// </summary>
        private async Task<bool> RunAsync(ICommand<bool> command, [CallerMemberName] string control = "")
        {
            var result = await command.ExecuteAsync();
            if (!result) _logger.Warning("{Control} failed", control);
            return result;
        }

        public Task SetLightLevelAsync(int lightId, ushort level, ushort time) => RunAsync(new SetLightLevelCommand(_client, _logger, lightId, level, time));
        public Task SetShadePositionAsync(int shadeId, ushort position) => RunAsync(new SetShadePositionCommand(_client, _logger, shadeId, position));
        public Task RunSceneAsync(int sceneId) => RunAsync(new RunSceneCommand(_client, _logger, sceneId));
        public Task LockDoorLockAsync(int doorLockId) => RunAsync(new LockDoorLockCommand(_client, _logger, doorLockId));
        public Task UnlockDoorLockAsync(int doorLockId) => RunAsync(new UnlockDoorLockCommand(_client, _logger, doorLockId));
        public Task SetMediaRoomPowerAsync(int mediaRoomId, string powerState) => RunAsync(new SetMediaRoomPowerCommand(_client, _logger, mediaRoomId, powerState));
        public Task SetMediaRoomVolumeAsync(int mediaRoomId, uint volumeLevel) => RunAsync(new SetMediaRoomVolumeCommand(_client, _logger, mediaRoomId, volumeLevel));
        public Task SetMediaRoomSourceAsync(int mediaRoomId, int sourceId) => RunAsync(new SetMediaRoomSourceCommand(_client, _logger, mediaRoomId, sourceId));
        public Task SetMediaRoomMuteAsync(int mediaRoomId, bool muteState) => RunAsync(new SetMediaRoomMuteCommand(_client, _logger, mediaRoomId, muteState));
        public Task<bool> MuteMediaRoomAsync(int mediaRoomId) => RunAsync(new MuteMediaRoomCommand(_client, _logger, mediaRoomId));
        public Task<bool> UnmuteMediaRoomAsync(int mediaRoomId) => RunAsync(new UnmuteMediaRoomCommand(_client, _logger, mediaRoomId));
        public Task SetThermostatModeAsync(int thermostatId, string mode) => RunAsync(new SetThermostatModeCommand(_client, _logger, thermostatId, mode));
        public Task SetThermostatFanModeAsync(int thermostatId, string fanMode) => RunAsync(new SetThermostatFanModeCommand(_client, _logger, thermostatId, fanMode));
        public Task SetThermostatSetPointAsync(int thermostatId, string type, int temperature) => RunAsync(new SetThermostatSetPointCommand(_client, _logger, thermostatId, type, temperature));
        public Task SetThermostatSchedulerStateAsync(int thermostatId, string schedulerState) => RunAsync(new SetThermostatSchedulerStateCommand(_client, _logger, thermostatId, schedulerState));
        public Task TriggerQuickActionAsync(string quickActionId) => RunAsync(new TriggerQuickActionCommand(_client, _logger, quickActionId));

        #endregion

        #region Polling

        /// <summary>
        /// Any earlier loop is stopped first, so only one polling loop runs. The loop keeps its own
        /// timer in a local variable: disposing it makes WaitForNextTickAsync return false and ends
        /// that loop even after the field is replaced. The first poll comes one interval after the
        /// call, and an interval of zero or less makes PeriodicTimer throw.
        /// </summary>
        public void StartPolling(int intervalSeconds = 5)
        {
            StopPolling();
            var timer = _pollTimer = new PeriodicTimer(TimeSpan.FromSeconds(intervalSeconds));

            Task.Run(async () =>
            {
                while (await timer.WaitForNextTickAsync())
                {
                    // PollAsync catches its own exceptions, so a failed poll does not end this
                    // loop.
                    await PollAsync();
                }
            });
        }

        public void StopPolling()
        {
            // A poll that is already running finishes; this timer starts no new one.
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        /// <summary>
        /// Configures on every poll until that succeeds. After that, each poll tests the connection
        /// and refreshes only while it holds, so a failed test leaves the held objects as they
        /// were.
        /// </summary>
        private async Task PollAsync()
        {
            // A poll still running when the next one is due lets that one pass
            if (Interlocked.Exchange(ref _polling, 1) == 1) return;
            try
            {
                if (!_systemConfigured)
                {
                    await ConfigureSystemAsync();
                    return;
                }

                IsConnected = await _client.TestConnectionAsync();
                if (IsConnected) await RefreshAllAsync();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so neither the polling loop nor the
                // first background poll sees it.
                _logger.Error(ex, "Error polling the processor");
            }
            finally
            {
                // Cleared in finally, so that an exception cannot leave polling blocked for good.
                _polling = 0;
            }
        }

        #endregion

        /// <summary>
        /// Stops the poll timer and token renewal, then disposes the client when it is disposable;
        /// a poll already under way is not awaited.
        /// </summary>
        public void Dispose()
        {
            StopPolling();
            _tokenManager.StopTokenMaintenance();
            (_client as IDisposable)?.Dispose();
        }
    }
}
