/*
 * Wraps one door lock read from its JSON model, raising StatusChanged whenever the status string
 * changes and deriving a locked flag from that string.
 */
using CrestronHomeController.Models;
using Serilog;


namespace CrestronHomeController;

public class DoorLock
{
    private string? _status;
    private readonly ILogger _logger;

    public DoorLock(DoorLockJson doorLockJson)
    {
        _logger = Log.ForContext<DoorLock>();
        Status = doorLockJson.status;
        Id = doorLockJson.id;
        Name = doorLockJson.name;
        Type = doorLockJson.type;
        ConnectionStatus = doorLockJson.connectionStatus;
        RoomId = doorLockJson.roomId;
    }

    public event EventHandler<EventArgs> StatusChanged = (object? d, EventArgs l) => { };

    public string? Status
    {
        get => _status;
        set
        {
            // Unchanged values, including null to null, return early, so no log entry or event is
            // produced.
            if (_status == value) return;

            _logger.Debug("Door lock status change {0}->{1}", _status, value);
            _status = value;
            StatusChanged.Invoke(this, new EventArgs());
        }
    }

    public bool IsLocked
    {
        // Lowercases before comparing, so Locked or LOCKED both count; a null status gives false.
        get => _status?.ToLower() == "locked";
    }

    public int Id { get; set; }
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? ConnectionStatus { get; set; }
    public int RoomId { get; set; }
}
