/*
 * Fetches media rooms from the controller client and parses them through the MediaRoomJson
 * wrapper, one by ID or all at once. Every exception is caught and logged, so the tasks always
 * complete. The single lookup returns null, and the list lookup a new empty list, when the body is
 * empty, parses to nothing or the call throws.
 */
using CrestronHomeController.Models;
using Newtonsoft.Json;
using Serilog;

namespace CrestronHomeController.Commands;

/// <summary>
/// Command to retrieve a specific media room
/// </summary>
public class GetMediaRoomCommand : BaseCommand<MediaRoomJson.MediaRoom>
{
    private readonly int _mediaRoomId;

    public GetMediaRoomCommand(Interfaces.ICrestronHomeClient client, ILogger logger, int mediaRoomId)
        : base(client, logger)
    {
        _mediaRoomId = mediaRoomId;
    }

    public override async Task<MediaRoomJson.MediaRoom> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetMediaRoomCommand for media room ID {MediaRoomId}", _mediaRoomId);

            var data = await _client.GetAsync($"mediarooms/{_mediaRoomId}");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetMediaRoomCommand returned empty data for media room ID {MediaRoomId}", _mediaRoomId);
                return null;
            }

            var mediaRoomResponse = JsonConvert.DeserializeObject<MediaRoomJson>(data);

            if (mediaRoomResponse?.mediaRooms?.Count > 0)
            {
                // Logs the matched room's name as a structured MediaRoomName property. Only the
                // first entry is returned, and its id is not compared with _mediaRoomId.
                _logger.Debug("Retrieved media room {MediaRoomId}: {MediaRoomName}", 
                    _mediaRoomId, mediaRoomResponse.mediaRooms[0].name);
                return mediaRoomResponse.mediaRooms[0];
            }

            // Reached when the wrapper is null or its mediaRooms list is null or empty; the lifted
            // > comparison is false in each case.
            _logger.Warning("Media room with ID {MediaRoomId} not found", _mediaRoomId);
            return null;
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetMediaRoomCommand for media room ID {MediaRoomId}", _mediaRoomId);
            return null;
        }
    }
}

/// <summary>
/// Command to retrieve all media rooms
/// </summary>
public class GetMediaRoomsCommand : BaseCommand<List<MediaRoomJson.MediaRoom>>
{
    public GetMediaRoomsCommand(Interfaces.ICrestronHomeClient client, ILogger logger)
        : base(client, logger)
    {
    }

    public override async Task<List<MediaRoomJson.MediaRoom>> ExecuteAsync()
    {
        try
        {
            _logger.Debug("Executing GetMediaRoomsCommand");

            var data = await _client.GetAsync("mediarooms");

            if (string.IsNullOrEmpty(data))
            {
                _logger.Warning("GetMediaRoomsCommand returned empty data");
                return new List<MediaRoomJson.MediaRoom>();
            }

            var jsonData = JsonConvert.DeserializeObject<MediaRoomJson>(data);
            // A null wrapper and a missing mediaRooms array both give a fresh empty list.
            return jsonData?.mediaRooms ?? new List<MediaRoomJson.MediaRoom>();
        }
        catch (Exception ex)
        {
            _logger.Error(ex, "Error executing GetMediaRoomsCommand");
            return new List<MediaRoomJson.MediaRoom>();
        }
    }
}
