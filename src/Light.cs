/*
 * Holds one light load's level and raises LevelChanged whenever it changes; Area subscribes to
 * that event to keep its lights-on flag. StartRaise and StartLower ramp the level locally with a
 * Timer that steps it every 700 ms until the matching End call or until the range limit. Starting
 * one direction stops the other. Each timer has a disposed flag, so Start and End only dispose a
 * live timer.
 */
using Serilog;

namespace CrestronHomeController;
public class Light
{
    public event EventHandler<EventArgs> LevelChanged = (object? d, EventArgs l) => { };
    private ushort _level;
    private readonly ILogger _logger;
    private bool _levelRaiseTimerIsDisposed;
    private bool _levelLowerTimerIsDisposed;

    public Light(Models.LightLoadJson.Light lightJson)
    {
        _logger = Log.ForContext<Light>();
        try
        {
            // The field initializers create placeholder timers before this body runs. Disposing
            // them and setting the flags marks both as idle, so the first Start or End call finds
            // no live timer.
            _levelLowerTimer.Dispose();
            _levelLowerTimerIsDisposed = true;
            _levelRaiseTimer.Dispose();
            _levelRaiseTimerIsDisposed = true;

            id = lightJson.id;
            name = lightJson.name;
            subType = lightJson.subType;
            connectionStatus = lightJson.connectionStatus;
            roomId = lightJson.roomId;
            level = lightJson.level;
        }

        catch (Exception ex)
        {
            _logger.Error(ex, "Error Creating Light {Id}, {Name} For Room {Room}", id, name, roomId);
        }
    }

    public ushort level
    {
        get => _level;
        internal set
        {
            try
            {
                if (_level == value) return;
                _logger.Debug("Light [{Name}:{Id}] level Change {0}->{1}", name, id, _level, value);
                _level = value;
                LevelChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to set light level {Id}", id);
            }
        }
    }

    public int id { get; set; }
    public string? name { get; set; }
    public string? subType { get; set; }
    public string? connectionStatus { get; set; }
    public int roomId { get; set; }

    CancellationTokenSource? PollToken { get; set; }
    private Timer _levelRaiseTimer = new Timer((obj) => { });

    private void raiseLevel(object? subject)
    {
        try
        {
            // The sum is computed in int so it cannot wrap the ushort. Example: level 62000 gives
            // 68554, which is clamped to 65535 and then the timer is disposed. From 0 it takes ten
            // steps, the last one clamped from 65540.
            int newValue = level + 6554;

            // Clamp to maximum
            if (newValue > ushort.MaxValue) newValue = ushort.MaxValue;
            _logger.Debug("Light [{Name}:{Id}]Sending Raise to {0}->{1}", name, id, level, newValue);

            level = (ushort)newValue;

            // Dispose timer when reaching the maximum
            if (newValue == ushort.MaxValue)
            {
                _levelRaiseTimer.Dispose();
                _levelRaiseTimerIsDisposed = true;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unabel to raise level {Id}", id);
        }
    }

    public void StartRaise()
    {
        if (!_levelRaiseTimerIsDisposed)
        {
            _levelRaiseTimer.Dispose();
            _levelRaiseTimerIsDisposed = true;
        }

        // The first tick comes after 700 ms and then every 700 ms; the immediate raiseLevel call
        // below gives the first step without waiting.
        _levelRaiseTimer = new Timer(raiseLevel, null, 700, 700);
        _levelRaiseTimerIsDisposed = false;

        // Stopping the lower timer keeps the two ramps from both changing the level at once.
        if (!_levelLowerTimerIsDisposed)
        {
            _levelLowerTimer.Dispose();
            _levelLowerTimerIsDisposed = true;
        }

        raiseLevel(null);
    }

    public void EndRaise()
    {
        if (!_levelRaiseTimerIsDisposed)
        {
            _levelRaiseTimer.Dispose();
            _levelRaiseTimerIsDisposed = true;
        }
    }

    private Timer _levelLowerTimer = new Timer((obj) => { });
    private void lowerLevel(object? subject)
    {
        try
        {
            // The int keeps a negative result from wrapping. Example: level 3000 gives -3554,
            // which is clamped to 0, and then the timer is disposed.
            int newValue = level - 6554;

            // Clamp to minimum
            if (newValue < 0) newValue = 0;

            _logger.Debug("Light [{Name}:{Id}] Sending Lower to {0}->{1}", name, id, level, newValue);
            level = (ushort)newValue;

            // Dispose timer when reaching the minimum
            if (newValue == 0)
            {
                _levelLowerTimer.Dispose();
                _levelLowerTimerIsDisposed = true;
            }
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Unable to lower level {Id}", id);
        }
    }

    public void StartLower()
    {
        if (!_levelLowerTimerIsDisposed)
        {
            _levelLowerTimer.Dispose();
            _levelLowerTimerIsDisposed = true;
        }

        _levelLowerTimer = new Timer(lowerLevel, null, 700, 700);
        _levelLowerTimerIsDisposed = false;

        if (!_levelRaiseTimerIsDisposed)
        {
            _levelRaiseTimer.Dispose();
            _levelRaiseTimerIsDisposed = true;
        }

        lowerLevel(null);
    }

    /// <summary>
    /// Stops only a live ramp; calling it when no lower is running does nothing.
    /// </summary>
    public void EndLower()
    {
        if (!_levelLowerTimerIsDisposed)
        {
            _levelLowerTimer.Dispose();
            _levelLowerTimerIsDisposed = true;
        }
    }

}
