/*
 * Mutes or unmutes one media room, depending on the bool fixed at construction, by POSTing an
 * empty body to the matching path. It checks only for "success": every other status, including a
 * missing one, is logged as an error with the reply's errorMessage and returns false. Empty data,
 * invalid JSON and exceptions also give false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting the mute state of a media room
    /// </summary>
    public class SetMediaRoomMuteCommand : BaseCommand<bool>
    {
        private readonly int _mediaRoomId;
        private readonly bool _muteState;

        public SetMediaRoomMuteCommand(ICrestronHomeClient client, ILogger logger, int mediaRoomId, bool muteState)
            : base(client, logger)
        {
            _mediaRoomId = mediaRoomId;
            _muteState = muteState;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                // True gives mediarooms/{id}/mute/ and false gives mediarooms/{id}/unmute/, both
                // with a trailing slash.
                var endpoint = _muteState ? $"mediarooms/{_mediaRoomId}/mute/" : $"mediarooms/{_mediaRoomId}/unmute/";
                _logger.Debug("Executing SetMediaRoomMuteCommand for media room {MediaRoomId} to state {MuteState}", _mediaRoomId, _muteState);
                // Built without an encoding or media type, this body is sent with StringContent's
                // default text/plain type, unlike the JSON-typed empty bodies of the other
                // commands.
                var requestBody = new StringContent(string.Empty);
                var data = await _client.PostAsync(endpoint, requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetMediaRoomMuteCommand returned empty data for media room {MediaRoomId}", _mediaRoomId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                if (jsonData.Value<string>("status") != "success")
                {
                    _logger.Error("SetMediaRoomMuteCommand failed for media room {MediaRoomId}: {Error}", _mediaRoomId, jsonData.Value<string>("errorMessage"));
                    return false;
                }

                _logger.Debug("SetMediaRoomMuteCommand succeeded for media room {MediaRoomId}", _mediaRoomId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetMediaRoomMuteCommand for media room {MediaRoomId}", _mediaRoomId);
                return false;
            }
        }
    }
}
