/*
 * Drives the controller from CrestronHomeControllerFactory against a ProcessorStandIn that each
 * test starts and disposes itself, so no processor state carries over between tests. Most tests
 * connect through ConnectAsync, compare the cached wrappers from GetX with the processor's JSON
 * from GetXAsync, then send a command and read the result back. Polling tests change the processor
 * through PostAsync, as a second caller would, and wait on the wrappers' events through Raised.
 * Every wait is bounded by ProcessorStandIn.Timeout, so a missing event fails the test instead of
 * hanging it.
 */
using CrestronHomeController;
using Serilog;
using Xunit;

namespace CrestronHomeController.Tests;

/// <summary>
/// The jobs as a caller reaches them through CrestronHomeControllerFactory, against the processor stand-in
/// </summary>
public class ControllerTests
{
    [Fact]
    public async Task Create_LogsInConfiguresTheSystemAndDisposeStopsIt()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // Create is called directly so that the handlers below can be attached before
        // configuration ends; the test expects both events to be raised after they are attached.
        var controller = CrestronHomeControllerFactory.Create(processor.Host, processor.Port, ProcessorStandIn.AuthToken);
        var raised = new List<string>();
        var configured = new TaskCompletionSource();
        controller.GroupsAdded += (_, _) => raised.Add("GroupsAdded");
        controller.SystemConfigured += (_, _) =>
        {
            raised.Add("SystemConfigured");
            configured.TrySetResult();
        };

        // Throws TimeoutException if SystemConfigured is not raised within Timeout.
        await configured.Task.WaitAsync(ProcessorStandIn.Timeout);

        Assert.True(controller.IsConnected);
        // The list must hold exactly these two entries in this order, so GroupsAdded comes before
        // SystemConfigured and each is raised once.
        Assert.Equal(new[] { "GroupsAdded", "SystemConfigured" }, raised);
        Assert.Equal("Kitchen", controller.GetArea(1).name);

        // After Dispose the controller is expected to answer with an empty list rather than throw.
        controller.Dispose();
        Assert.Empty(await controller.GetAllLightsAsync());
    }

    [Fact]
    public async Task CreateComponents_HandsOutPartsThatCreateTakesIn()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // CreateComponents gives the client and token manager that the other Create overload
        // takes, so a caller can keep the token manager for its own checks.
        var (client, tokenManager) = CrestronHomeControllerFactory.CreateComponents(processor.Host, processor.Port, ProcessorStandIn.AuthToken, Log.Logger);
        using var controller = CrestronHomeControllerFactory.Create(client, tokenManager, Log.Logger);

        Assert.Equal(3, (await controller.GetAllLightsAsync()).Count);
        // This is true here because the light query made the token manager log in; before any call
        // it is false, as the token test shows.
        Assert.True(await tokenManager.IsTokenValidAsync());
    }

    [Fact]
    public async Task Lights_AreListedAndSet()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        var lights = await controller.GetAllLightsAsync();

        // Order makes the check independent of the order in which the processor lists the lights.
        Assert.Equal(new[] { 11, 12, 21 }, lights.Select(l => l.id).Order());
        // Same, not Equal: GetLight hands out the very wrapper object that the list holds, so
        // handlers subscribed through one are on the other.
        Assert.Same(controller.GetLight(11), lights.Single(l => l.id == 11));
        Assert.Equal(65535, controller.GetLight(11).level);
        Assert.Equal("Kitchen Pendants", (await controller.GetLightAsync(11)).name);

        // With the last argument 0, the read straight after is expected to find 30000 already set.
        await controller.SetLightLevelAsync(21, 30000, 0);
        Assert.Equal(30000, (await controller.GetLightAsync(21)).level);
    }

    [Fact]
    public async Task Shades_AreListedAndSet()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        var shades = await controller.GetAllShadesAsync();

        Assert.Equal(new[] { 31, 32 }, shades.Select(s => (int)s.id).Order());
        Assert.Equal("Living Room Drape", controller.GetShade(32).name);
        // GetShadeAsync gives the processor's JSON position, not the wrapper's reading, which
        // WrapperTests shows as 65535 for a raw 0.
        Assert.Equal(32768, (await controller.GetShadeAsync(32)).position);

        await controller.SetShadePositionAsync(31, 20000);
        Assert.Equal(20000, (await controller.GetShadeAsync(31)).position);
    }

    [Fact]
    public async Task Scenes_AreListedAndRun()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllScenesAsync()).Count);
        // Scene 42 starts active and 41 inactive; running 41 is expected to turn its status true
        // on the processor.
        Assert.True(controller.GetScene(42).status);
        Assert.False((await controller.GetSceneAsync(41)).status);

        await controller.RunSceneAsync(41);
        Assert.True((await controller.GetSceneAsync(41)).status);
    }

    [Fact]
    public async Task Devices_AreListed()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(3, (await controller.GetAllDevicesAsync()).Count);
        // Devices share ids with the loads: 71 is the thermostat and 11 the Kitchen Pendants
        // light.
        Assert.Equal("Thermostat", (await controller.GetDeviceAsync(71)).type);
        Assert.Equal("Kitchen Pendants", controller.GetDevice(11).name);
    }

    [Fact]
    public async Task MediaRooms_AreListedAndControlled()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllMediaRoomsAsync()).Count);
        var room = controller.GetMediaRoom(51);
        // The wrapper gives the source's name and the volume, while the JSON read below gives raw
        // fields such as currentSourceId.
        Assert.True(room.PowerIsOff);
        Assert.Equal("Apple TV", room.ActiveSource);
        Assert.Equal(20, room.ActiveVolume);

        await controller.SetMediaRoomPowerAsync(51, "On");
        await controller.SetMediaRoomVolumeAsync(51, 45);
        await controller.SetMediaRoomSourceAsync(51, 2);
        await controller.SetMediaRoomMuteAsync(51, true);
        // There is only one read after the four commands, so each command must already be applied
        // by the time its call returns.
        var json = await controller.GetMediaRoomAsync(51);
        Assert.Equal(("On", 45, 2, "Muted"), (json.currentPowerState, json.currentVolumeLevel, json.currentSourceId, json.currentMuteState));

        // Mute and unmute answer whether the processor accepted them, and each one flips the state
        // that is read back right after it.
        Assert.True(await controller.UnmuteMediaRoomAsync(51));
        Assert.Equal("Unmuted", (await controller.GetMediaRoomAsync(51)).currentMuteState);
        Assert.True(await controller.MuteMediaRoomAsync(51));
        Assert.Equal("Muted", (await controller.GetMediaRoomAsync(51)).currentMuteState);
    }

    [Fact]
    public async Task Thermostats_AreListedAndControlled()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllThermostatsAsync()).Count);
        var thermostat = controller.GetThermostat(71);
        // The wrapper gives degrees as floats while the JSON below holds tenths: the cool set
        // point sent as 76 is read back as 760.
        Assert.Equal((68f, 74f, 71f), (thermostat.CurrentHeatSetPoint, thermostat.CurrentCoolSetPoint, thermostat.CurrentTemperature));
        Assert.Equal(("HEAT", "AUTO", "RUN"), (thermostat.CurrentMode, thermostat.CurrentFanMode, thermostat.CurrentSchedulerState));

        // Modes are sent in lower case and expected back in upper case, like the initial HEAT,
        // AUTO and RUN.
        await controller.SetThermostatModeAsync(71, "cool");
        await controller.SetThermostatFanModeAsync(71, "on");
        await controller.SetThermostatSetPointAsync(71, "Cool", 76);
        await controller.SetThermostatSchedulerStateAsync(71, "hold");

        var json = await controller.GetThermostatAsync(71);
        Assert.Equal(("COOL", "ON", "HOLD"), (json.currentMode, json.currentFanMode, json.schedulerState));
        Assert.Equal(760, json.currentSetPoint.Single(s => s.type == "Cool").temperature);
    }

    [Fact]
    public async Task QuickActions_AreListedAndTriggered()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(new[] { "All Off", "Welcome Home" }, (await controller.GetAllQuickActionsAsync()).Select(a => a.Name).Order());

        // Only the processor side of qa-2 is checked: after it runs, light 12 is expected at the
        // full level of 65535.
        await controller.TriggerQuickActionAsync("qa-2");
        Assert.Equal(65535, (await controller.GetLightAsync(12)).level);
    }

    [Fact]
    public async Task DoorLocks_AreListedLockedAndUnlocked()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllDoorLocksAsync()).Count);
        // Lock 81 starts locked and 82 unlocked, so each call below moves a lock to the other
        // state.
        Assert.True(controller.GetDoorLock(81).IsLocked);
        Assert.False(controller.GetDoorLock(82).IsLocked);

        await controller.UnlockDoorLockAsync(81);
        await controller.LockDoorLockAsync(82);
        // The JSON status strings are lower-case words, while the wrapper reports the same state
        // through IsLocked.
        Assert.Equal("unlocked", (await controller.GetDoorLockAsync(81)).status);
        Assert.Equal("locked", (await controller.GetDoorLockAsync(82)).status);
    }

    [Fact]
    public async Task Sensors_AreListed()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(3, (await controller.GetAllSensorsAsync()).Count);
        // Sensor 91 is occupied, 92's door is closed, and 93 carries a level of 350 while
        // reporting offline.
        Assert.True(controller.GetSensor(91).IsOccupied);
        Assert.False(controller.GetSensor(92).IsDoorOpen);
        Assert.Equal((350, false), (controller.GetSensor(93).Level, controller.GetSensor(93).IsOnline));
        Assert.Equal("Low", (await controller.GetSensorAsync(92)).batteryLevel);
    }

    [Fact]
    public async Task SecurityDevices_AreListedWithTheStatesTheyTake()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllSecurityDevicesAsync()).Count);
        var panel = controller.GetSecurityDevice(101);
        Assert.Equal((true, false), (panel.IsDisarmed, panel.IsArmed));
        Assert.True(controller.GetSecurityDevice(102).IsArmed);
        // The test expects the lowercase state name to be allowed and Alarm to be refused for the
        // disarmed panel.
        Assert.True(panel.CanChangeToState("armaway"));
        Assert.False(panel.CanChangeToState("Alarm"));
        Assert.Equal("ArmAway", (await controller.GetSecurityDeviceAsync(102)).currentState);
    }

    [Fact]
    public async Task Rooms_HoldTheirLoads()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync();

        Assert.Equal(2, (await controller.GetAllRoomsAsync()).Count);
        Assert.Equal("Living Room", (await controller.GetRoomAsync(2)).name);

        var kitchen = controller.GetArea(1);
        // Each Area dictionary is keyed by load id, so its keys list the loads the room holds; the
        // light keys are ordered so the check does not depend on dictionary order.
        Assert.Equal(new[] { 11, 12 }, kitchen.AreaLights.Keys.Order());
        Assert.Equal(new ushort[] { 31 }, kitchen.AreaShades.Keys);
        Assert.Equal(new[] { 41 }, kitchen.AreaScenes.Keys);
        Assert.Equal(new[] { 82 }, kitchen.AreaDoorLocks.Keys);
        Assert.Equal(new[] { 91 }, kitchen.AreaSensors.Keys);
        Assert.Equal(new[] { 102 }, kitchen.AreaSecurityDevices.Keys);
        // The Kitchen counts as lit because light 11 starts at 65535, and the Living Room is
        // expected to be dark.
        Assert.True(kitchen.AreaLightState);
        Assert.False(controller.GetArea(2).AreaLightState);
    }

    [Fact]
    public async Task Polling_BringsAChangeOnTheProcessorToTheObjectsAndRaisesTheirEvents()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // A one-second interval keeps the waits short, and the handlers are attached before the
        // changes are posted so that no event can be missed.
        using var controller = await processor.ConnectAsync(pollIntervalSeconds: 1);
        var raised = new List<Task>
        {
            Raised(h => controller.GetLight(21).LevelChanged += (_, _) => h()),
            Raised(h => controller.GetShade(32).positionChanged += (_, _) => h()),
            Raised(h => controller.GetScene(41).statusChanged += (_, _) => h()),
            Raised(h => controller.GetMediaRoom(51).VolumeChanged += (_, _) => h()),
            Raised(h => controller.GetThermostat(71).ModeChanged += (_, _) => h()),
            Raised(h => controller.GetDoorLock(81).StatusChanged += (_, _) => h()),
        };

        // The changes go through PostAsync, not through the controller, so only a poll can bring
        // them to the wrappers.
        await processor.PostAsync("lights/SetState", """{"lights":[{"id":21,"level":1234,"time":0}]}""");
        await processor.PostAsync("shades/SetState", """{"shades":[{"id":32,"position":100}]}""");
        await processor.PostAsync("scenes/recall/41");
        await processor.PostAsync("mediarooms/51/volume/60");
        await processor.PostAsync("thermostats/mode", """{"thermostats":[{"id":71,"mode":"OFF"}]}""");
        await processor.PostAsync("doorlocks/unlock/81");

        // All six events must arrive within Timeout, and the values are checked only after that.
        await Task.WhenAll(raised).WaitAsync(ProcessorStandIn.Timeout);
        Assert.Equal(1234, controller.GetLight(21).level);
        Assert.True(controller.GetScene(41).status);
        Assert.Equal(60, controller.GetMediaRoom(51).ActiveVolume);
        Assert.Equal("OFF", controller.GetThermostat(71).CurrentMode);
        Assert.False(controller.GetDoorLock(81).IsLocked);
    }

    [Fact]
    public async Task Polling_StopsAndStartsAgain()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync(pollIntervalSeconds: 1);
        var light = controller.GetLight(21);

        controller.StopPolling();
        // The change is posted only after this, so a poll that began before StopPolling cannot
        // pick it up.
        await Task.Delay(500); // a poll already under way ends
        await processor.PostAsync("lights/SetState", """{"lights":[{"id":21,"level":500,"time":0}]}""");
        // 2.5 s is more than two polling intervals of 1 s, so a level that is still 0 shows that
        // no poll ran while polling was stopped.
        await Task.Delay(2500);
        Assert.Equal(0, light.level);

        // The handler is attached before StartPolling so the first poll's change cannot slip past
        // it.
        var changed = Raised(h => light.LevelChanged += (_, _) => h());
        controller.StartPolling(1);
        await changed.WaitAsync(ProcessorStandIn.Timeout);
        Assert.Equal(500, light.level);
    }

    [Fact]
    public async Task AreaState_FollowsItsLoadsGoingOnAndOff()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var controller = await processor.ConnectAsync(pollIntervalSeconds: 1);
        var kitchen = controller.GetArea(1);
        Assert.True(kitchen.AreaLightState);
        Assert.True(kitchen.AreaShadeState);

        var lightsOff = Raised(h => kitchen.AreaLightStateChanged += (_, _) => h());
        var shadesOff = Raised(h => kitchen.AreaShadeStateChanged += (_, _) => h());
        // Turning light 11 off is expected to turn AreaLightState false, so this test expects the
        // Kitchen's other light, 12, to be off already.
        await controller.SetLightLevelAsync(11, 0, 0);
        // Sending 65535 for shade 31, the Kitchen's only shade, is expected to make AreaShadeState
        // false.
        await controller.SetShadePositionAsync(31, 65535);
        await Task.WhenAll(lightsOff, shadesOff).WaitAsync(ProcessorStandIn.Timeout);
        Assert.False(kitchen.AreaLightState);
        Assert.False(kitchen.AreaShadeState);

        // A new Raised is needed because the first task is already complete, and its handler stays
        // attached.
        var lightOn = Raised(h => kitchen.AreaLightStateChanged += (_, _) => h());
        // A level of 10 out of 65535 is enough, because any nonzero level is expected to count as
        // on.
        await controller.SetLightLevelAsync(12, 10, 0);
        await lightOn.WaitAsync(ProcessorStandIn.Timeout);
        Assert.True(kitchen.AreaLightState);
    }

    [Fact]
    public async Task AnAuthKeyTheProcessorStopsAcceptingIsRefreshedAndTheCallSentAgain()
    {
        await using var processor = await ProcessorStandIn.StartAsync(keyLifetimeSeconds: 1);
        // Polling every 600 s keeps polls from using and refreshing the key during the waits.
        using var controller = await processor.ConnectAsync(pollIntervalSeconds: 600);

        // After 1.5 s the key from configuration has expired, so this read is refused at first and
        // can succeed only through a refresh and a resend.
        await Task.Delay(1500);
        Assert.Equal("Kitchen Pendants", (await controller.GetLightAsync(11))?.name);

        // Another 1.5 s expires the refreshed key too, and this time a command call must recover
        // in the same way.
        await Task.Delay(1500);
        Assert.True(await controller.MuteMediaRoomAsync(51));
    }

    [Fact]
    public async Task AWrongAuthTokenLeavesTheControllerUnconnectedWithEmptyLists()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // Create is used rather than ConnectAsync, since this test does not wait for
        // SystemConfigured after a refused login.
        using var controller = CrestronHomeControllerFactory.Create(processor.Host, processor.Port, "wrong-token");

        // A refused login gives empty lists and nulls instead of exceptions, and no areas are
        // built.
        Assert.Empty(await controller.GetAllLightsAsync());
        Assert.Empty(await controller.GetAllRoomsAsync());
        Assert.Null(await controller.GetLightAsync(11));
        Assert.False(controller.IsConnected);
        Assert.Null(controller.GetArea(1));
    }

    [Fact]
    public async Task TokenManager_SharesOneLoginBetweenOverlappingCallsAndRefreshesOnRequest()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // Only the token manager is used, and its first call below makes it log in.
        var (_, tokenManager) = CrestronHomeControllerFactory.CreateComponents(processor.Host, processor.Port, ProcessorStandIn.AuthToken, Log.Logger);
        Assert.False(await tokenManager.IsTokenValidAsync());

        // Five overlapping calls made with no key yet yield one distinct key, so they shared a
        // single login.
        var keys = await Task.WhenAll(Enumerable.Range(0, 5).Select(_ => tokenManager.GetValidTokenAsync()));
        Assert.Single(keys.Distinct());
        Assert.Equal(keys[0], await tokenManager.GetValidTokenAsync());

        // RefreshTokenAsync is expected to replace the cached key with a new, non-empty one.
        await tokenManager.RefreshTokenAsync();
        var refreshed = await tokenManager.GetValidTokenAsync();
        Assert.False(string.IsNullOrEmpty(refreshed));
        Assert.NotEqual(keys[0], refreshed);
    }

    /// <summary>
    /// Turns an event subscription into a task that completes on the first raise; TrySetResult
    /// ignores later raises, and the handler is never removed.
    /// </summary>
    private static Task Raised(Action<Action> subscribe)
    {
        var raised = new TaskCompletionSource();
        subscribe(() => raised.TrySetResult());
        return raised.Task;
    }
}
