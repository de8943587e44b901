/*
 * Groups the lights, shades and other devices of one room, built from the room JSON's id and name.
 * It keeps two summary flags: whether any tracked light has a level above zero, and whether any
 * tracked shade has a position above zero. The Track methods subscribe to each load's change
 * event. Every later level or position change then recomputes the matching flag, and the area
 * raises its own changed event only when that flag flips.
 */
using System.Collections.Concurrent;
using Serilog;

namespace CrestronHomeController;

public class Area
{
    private readonly ILogger _logger;
    private readonly int _areaId;
    private readonly string _areaName;
    private bool _areaLightState;
    private bool _areaShadeState;

    public string name => _areaName;

    public int id => _areaId;

    public bool AreaLightState
    {
        get => _areaLightState;
        set
        {
            // Equal values return early, so AreaLightStateChanged fires only on a real off-to-on
            // or on-to-off flip, not on every light update.
            if (_areaLightState == value) return;
            _areaLightState = value;
            AreaLightStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool AreaShadeState
    {
        get => _areaShadeState;
        set
        {
            if (_areaShadeState == value) return;
            _areaShadeState = value;
            AreaShadeStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public EventHandler<EventArgs> AreaLightStateChanged;
    public EventHandler<EventArgs> AreaShadeStateChanged;

    public ConcurrentDictionary<int, Light> AreaLights = new();
    public ConcurrentDictionary<ushort, Shade> AreaShades = new();
    public ConcurrentDictionary<int, Scene> AreaScenes = new();
    public ConcurrentDictionary<int, DoorLock> AreaDoorLocks = new();
    public ConcurrentDictionary<int, Sensor> AreaSensors = new();
    public ConcurrentDictionary<int, SecurityDevice> AreaSecurityDevices = new();

    public Area(Models.RoomJson.Room roomData)
    {
        _logger = Log.ForContext<Area>();
        _areaId = roomData.id;
        _areaName = roomData.name;
    }

    /// <summary>
    /// A light whose id is already tracked is ignored, so the first object stays in the dictionary
    /// and no second LevelChanged handler is attached.
    /// </summary>
    public void TrackLightLoad(Light light)
    {
        // Don't re-track lights with same ID
        if (AreaLights.ContainsKey(light.id)) return;

        AreaLights.TryAdd(light.id, light);
        light.LevelChanged += (object? sender, EventArgs args) => UpdateLightState(light.level);
    }

    /// <summary>
    /// Same rule as for lights: a shade whose id is already tracked is skipped, so it never gets a
    /// second positionChanged handler.
    /// </summary>
    public void TrackShadeLoad(Shade shade)
    {
        //don't track sades with same id
        if (AreaShades.ContainsKey(shade.id)) return;

        AreaShades.TryAdd(shade.id, shade);
        shade.positionChanged += (object? sender, EventArgs args) => UpdateShadeState(shade.position);
    }

    internal void UpdateShadeState(ushort position)
    {
        // Short-circuit: if any shade is open, entire area state is open
        if (position > 0)
        {
            AreaShadeState = true;
        }
        else
        {
            var anyOpen = false;
            // Check all shades only if this one is closed
            foreach (var shadeEntry in AreaShades)
            {
                if (shadeEntry.Value.position > 0)
                {
                    anyOpen = true;
                    break;
                }
            }
            AreaShadeState = anyOpen;
        }
    }


    /// <summary>
    /// A nonzero level settles the flag at once, while a zero level scans every tracked light.
    /// Example: light A drops to 0 while light B sits at 30000, so the scan finds B, the flag stays
    /// true and no event is raised.
    /// </summary>
    internal void UpdateLightState(ushort level)
    {
        // Short-circuit: if any light is on, entire area state is on
        if (level > 0)
        {
            AreaLightState = true;
        }
        else
        {
            var anyOn = false;
            // Check all lights only if this one is off
            foreach (var lightEntry in AreaLights)
            {
                if (lightEntry.Value.level > 0)
                {
                    anyOn = true;
                    break;
                }
            }
            AreaLightState = anyOn;
        }
    }
}
