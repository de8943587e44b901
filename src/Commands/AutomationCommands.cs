/*
 * Read-only commands that fetch quick actions, rooms and scenes from the controller client and
 * turn the JSON replies into model objects. Each command is built with a client and a logger, and
 * the caller awaits ExecuteAsync for each fetch. Every path ends in a value rather than an
 * exception: list commands fall back to a new empty list and single-item commands to null, whether
 * the reply is empty, parses to nothing or the call throws.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve all quick actions
/// </summary>
public class GetQuickActionsCommand : BaseCommand<List<QuickActionJson.QuickActions>>
{
    public GetQuickActionsCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<QuickActionJson.QuickActions>> ExecuteAsync()
    {
        // The try covers both the request and the parse. A failing GetAsync or malformed JSON
        // therefore lands in the catch below, and the returned task completes normally instead of
        // faulting.
        try
        {
            _logger.Debug("Executing GetQuickActionsCommand");

            var data = await _client.GetAsync("quickactions");

            // IsNullOrEmpty treats a null body and a zero-length body the same way.
            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetQuickActionsCommand returned empty data");
                return new List<QuickActionJson.QuickActions>();
            }

            var jsonData = JsonConvert.DeserializeObject<QuickActionJson>(data);
            // The two null-conditional steps cover a body that parses to null, such as the JSON
            // literal null, and an object with no quickActions array. Both give an empty list, so
            // callers can enumerate the result without checking for null.
            return jsonData?.quickActions ?? new List<QuickActionJson.QuickActions>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetQuickActionsCommand");
            return new List<QuickActionJson.QuickActions>();
        }
    }
}

/// <summary>
/// Command to retrieve all rooms
/// </summary>
public class GetRoomsCommand : BaseCommand<List<RoomJson.Room>>
{
    public GetRoomsCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<RoomJson.Room>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetRoomsCommand");

            var data = await _client.GetAsync("rooms");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetRoomsCommand returned empty data");
                return new List<RoomJson.Room>();
            }

            var jsonData = JsonConvert.DeserializeObject<RoomJson>(data);
            return jsonData?.rooms ?? new List<RoomJson.Room>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetRoomsCommand");
            return new List<RoomJson.Room>();
        }
    }
}

/// <summary>
/// Command to retrieve a specific room
/// </summary>
public class GetRoomCommand : BaseCommand<RoomJson.Room>
{
    /// <summary>
    /// Set once at construction, so each instance always queries the same room; another room needs
    /// a new command.
    /// </summary>
    private readonly int _roomId;

    public GetRoomCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int roomId)
        : base(client, logger)
    {
        _roomId = roomId;
    }

    public override async Task<RoomJson.Room> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetRoomCommand for room ID {RoomId}", _roomId);

            // The ID goes into the path as decimal text, so 12 gives rooms/12. Zero or negative
            // IDs are sent as they are, with no check here.
            var data = await _client.GetAsync($"rooms/{_roomId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetRoomCommand returned empty data for room ID {RoomId}", _roomId);
                return null;
            }

            var roomResponse = JsonConvert.DeserializeObject<RoomJson>(data);

            // The single-room reply is read with the same RoomJson wrapper as the full list. If
            // rooms is null, the lifted comparison null > 0 is false, so a missing array and an
            // empty one both fall through to the not-found warning.
            if (roomResponse?.rooms?.Count > 0)
            {
                // Only the first element is returned, and its id is not compared with _roomId.
                return roomResponse.rooms[0];
            }

            _logger.Warning("No room found with ID {RoomId}", _roomId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetRoomCommand for room ID {RoomId}", _roomId);
            // Null here is the same value as for an empty body or no match. Callers cannot tell
            // the three cases apart; only the log level differs.
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all scenes
/// </summary>
public class GetScenesCommand : BaseCommand<List<SceneJson.Scene>>
{
    public GetScenesCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<SceneJson.Scene>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetScenesCommand");

            var data = await _client.GetAsync("scenes");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetScenesCommand returned empty data");
                return new List<SceneJson.Scene>();
            }

            var jsonData = JsonConvert.DeserializeObject<SceneJson>(data);
            return jsonData?.scenes ?? new List<SceneJson.Scene>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetScenesCommand");
            return new List<SceneJson.Scene>();
        }
    }
}

/// <summary>
/// Command to retrieve a specific scene
/// </summary>
public class GetSceneCommand : BaseCommand<SceneJson.Scene>
{
    private readonly int _sceneId;

    public GetSceneCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int sceneId)
        : base(client, logger)
    {
        _sceneId = sceneId;
    }

    public override async Task<SceneJson.Scene> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetSceneCommand for scene {SceneId}", _sceneId);

            var data = await _client.GetAsync($"scenes/{_sceneId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetSceneCommand returned empty data for scene {SceneId}", _sceneId);
                return null;
            }

            var sceneResponse = JsonConvert.DeserializeObject<SceneJson>(data);

            // Applies the same first-element rule as GetRoomCommand, but also logs the success at
            // Debug level.
            if (sceneResponse?.scenes?.Count > 0)
            {
                _logger.Debug("Successfully retrieved scene {SceneId}", _sceneId);
                return sceneResponse.scenes[0];
            }

            _logger.Warning("No scene found with ID {SceneId}", _sceneId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetSceneCommand for scene {SceneId}", _sceneId);
            return null;
        }
    }
}
