/*
 * Mutes one media room by POSTing an empty JSON-typed body to the room's mute path and mapping the
 * reply's status field to a bool. Only "success" gives true, and a "failure" reply has its
 * errorMessage logged. An unknown or missing status, an empty reply, invalid JSON or any thrown
 * exception all log and give false. Unlike SetMediaRoomMuteCommand, it can only mute, and its path
 * has no trailing slash.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for muting a media room
    /// </summary>
    public class MuteMediaRoomCommand : BaseCommand<bool>
    {
        private readonly int _mediaRoomId;

        public MuteMediaRoomCommand(ICrestronHomeClient client, ILogger logger, int mediaRoomId)
            : base(client, logger)
        {
            _mediaRoomId = mediaRoomId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing MuteMediaRoomCommand for media room {MediaRoomId}", _mediaRoomId);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // The POST carries no data, so the room ID in the path is the whole request.
                var data = await _client.PostAsync($"mediarooms/{_mediaRoomId}/mute", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("MuteMediaRoomCommand returned empty data for media room {MediaRoomId}", _mediaRoomId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("MuteMediaRoomCommand succeeded for media room {MediaRoomId}", _mediaRoomId);
                        return true;

                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("MuteMediaRoomCommand failed for media room {MediaRoomId}: {Error}", _mediaRoomId, errorMessage);
                        return false;

                    // Reached for any status other than the two above, including null when the
                    // field is absent.
                    default:
                        _logger.Warning("MuteMediaRoomCommand returned unknown status for media room {MediaRoomId}: {Status}", _mediaRoomId, status);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing MuteMediaRoomCommand for media room {MediaRoomId}", _mediaRoomId);
                return false;
            }
        }
    }
}
