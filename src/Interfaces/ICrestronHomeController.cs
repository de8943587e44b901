using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace CrestronHomeController.Interfaces
{
    /// <summary>
    /// Interface for the Crestron Home Controller
    /// </summary>
    public interface ICrestronHomeController : IDisposable
    {
        bool IsConnected { get; }
        event EventHandler SystemConfigured;
        event EventHandler GroupsAdded;


        // Data Loading Methods with Results

        // retrives all lights in system
        System.Threading.Tasks.Task<List<Light>> GetAllLightsAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.LightLoadJson.Light> GetLightAsync(int lightId);

        // retrives all shades in system
        System.Threading.Tasks.Task<List<Shade>> GetAllShadesAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.ShadeLoadJson.Shade> GetShadeAsync(int shadeId);

        // retrieves all scenes in system
        System.Threading.Tasks.Task<List<Scene>> GetAllScenesAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.SceneJson.Scene> GetSceneAsync(int sceneId);

        // retrieves all devices in system
        System.Threading.Tasks.Task<List<CrestronHomeController.Models.DevicesInfo.Device>> GetAllDevicesAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.DevicesInfo.Device> GetDeviceAsync(int deviceId);

        // retrieves all media room's in system
        System.Threading.Tasks.Task<List<MediaRoom>> GetAllMediaRoomsAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.MediaRoomJson.MediaRoom> GetMediaRoomAsync(int mediaRoomId);

        // retrieves all thermostat's in system
        System.Threading.Tasks.Task<List<Thermostat>> GetAllThermostatsAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.ThermostatJson> GetThermostatAsync(int thermostatId);

        // retrives all quick actions in system
        System.Threading.Tasks.Task<List<QuickActions>> GetAllQuickActionsAsync();

        // retrieves all door locks in system
        System.Threading.Tasks.Task<List<DoorLock>> GetAllDoorLocksAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.DoorLockJson> GetDoorLockAsync(int doorLockId);

        // retrieves all sensors in system
        System.Threading.Tasks.Task<List<Sensor>> GetAllSensorsAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.SensorJson> GetSensorAsync(int sensorId);

        // retrieves all security devices in system
        System.Threading.Tasks.Task<List<SecurityDevice>> GetAllSecurityDevicesAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.SecurityDeviceJson> GetSecurityDeviceAsync(int securityDeviceId);

        // retrieves all rooms (areas) in system
        System.Threading.Tasks.Task<List<Area>> GetAllRoomsAsync();
        System.Threading.Tasks.Task<CrestronHomeController.Models.RoomJson.Room> GetRoomAsync(int roomId);


        // Data Retrieval Methods (Synchronous versions of Get[x]Async() methods above)

        Light GetLight(int id);
        Shade GetShade(int id);
        Scene GetScene(int id);
        CrestronHomeController.Models.DevicesInfo.Device GetDevice(int id);
        MediaRoom GetMediaRoom(int id);
        Thermostat GetThermostat(int id);
        DoorLock GetDoorLock(int id);
        Sensor GetSensor(int id);
        SecurityDevice GetSecurityDevice(int id);
        Area GetArea(int id);


        // controls

        System.Threading.Tasks.Task SetLightLevelAsync(int lightId, ushort level, ushort time);
        System.Threading.Tasks.Task SetShadePositionAsync(int shadeId, ushort position);
        System.Threading.Tasks.Task RunSceneAsync(int sceneId);

        // Door Lock controls
        System.Threading.Tasks.Task LockDoorLockAsync(int doorLockId);
        System.Threading.Tasks.Task UnlockDoorLockAsync(int doorLockId);

        // Media room controls
        System.Threading.Tasks.Task SetMediaRoomPowerAsync(int mediaRoomId, string powerState);
        System.Threading.Tasks.Task SetMediaRoomVolumeAsync(int mediaRoomId, uint volumeLevel);
        System.Threading.Tasks.Task SetMediaRoomSourceAsync(int mediaRoomId, int sourceId);
        System.Threading.Tasks.Task SetMediaRoomMuteAsync(int mediaRoomId, bool muteState);
        System.Threading.Tasks.Task<bool> MuteMediaRoomAsync(int mediaRoomId);
        System.Threading.Tasks.Task<bool> UnmuteMediaRoomAsync(int mediaRoomId);

        // Thermostat controls
        System.Threading.Tasks.Task SetThermostatModeAsync(int thermostatId, string mode);
        System.Threading.Tasks.Task SetThermostatFanModeAsync(int thermostatId, string fanMode);
        System.Threading.Tasks.Task SetThermostatSetPointAsync(int thermostatId, string type, int temperature);
        System.Threading.Tasks.Task SetThermostatSchedulerStateAsync(int thermostatId, string schedulerState);
        System.Threading.Tasks.Task TriggerQuickActionAsync(string quickActionId);


        // Polling methods
        void StartPolling(int intervalSeconds = 5);
        void StopPolling();
    }
}
