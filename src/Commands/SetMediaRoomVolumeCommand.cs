/*
 * Sets one media room's volume by POSTing an empty JSON-typed body to a path that carries the room
 * ID and the level. The reply's status maps to the result: "success" is true, and "failure" is
 * logged with its errorMessage and is false. An unknown or missing status, empty data, invalid
 * JSON and exceptions are all logged and give false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the volume in a media room to a specified level
    /// </summary>
    public class SetMediaRoomVolumeCommand : BaseCommand<bool>
    {
        private readonly int _mediaRoomId;
        /// <summary>
        /// uint rules out negative levels, but no upper bound is applied here, and the value goes
        /// into the path unchanged.
        /// </summary>
        private readonly uint _volumeLevel;

        public SetMediaRoomVolumeCommand(ICrestronHomeClient client, ILogger logger, int mediaRoomId, uint volumeLevel)
            : base(client, logger)
        {
            _mediaRoomId = mediaRoomId;
            _volumeLevel = volumeLevel;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetMediaRoomVolumeCommand for media room {MediaRoomId} to level {VolumeLevel}", _mediaRoomId, _volumeLevel);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // With room 4 and level 25, the request goes to mediarooms/4/volume/25 with no
                // body content.
                var data = await _client.PostAsync($"mediarooms/{_mediaRoomId}/volume/{_volumeLevel}", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetMediaRoomVolumeCommand returned empty data for media room {MediaRoomId}", _mediaRoomId);
                    return false;
                }

                // JObject.Parse throws on text that is not a JSON object, which the catch below
                // turns into false.
                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetMediaRoomVolumeCommand succeeded for media room {MediaRoomId}", _mediaRoomId);
                        return true;

                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("SetMediaRoomVolumeCommand failed for media room {MediaRoomId}: {Error}", _mediaRoomId, errorMessage);
                        return false;

                    // Catches any status other than the two handled, including null when the field
                    // is absent.
                    default:
                        _logger.Warning("SetMediaRoomVolumeCommand returned unknown status for media room {MediaRoomId}: {Status}", _mediaRoomId, status);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetMediaRoomVolumeCommand for media room {MediaRoomId}", _mediaRoomId);
                return false;
            }
        }
    }
}
