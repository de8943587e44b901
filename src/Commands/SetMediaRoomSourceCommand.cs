/*
 * Selects a source for one media room by POSTing an empty JSON-typed body to a path built from the
 * room and source IDs. Only a "success" status in the reply gives true. A "failure" status is
 * logged with its errorMessage. An unknown or missing status, empty data, invalid JSON or any
 * exception also gives false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for setting a media room to a specified source
    /// </summary>
    public class SetMediaRoomSourceCommand : BaseCommand<bool>
    {
        private readonly int _mediaRoomId;
        private readonly int _sourceId;

        public SetMediaRoomSourceCommand(ICrestronHomeClient client, ILogger logger, int mediaRoomId, int sourceId)
            : base(client, logger)
        {
            _mediaRoomId = mediaRoomId;
            _sourceId = sourceId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing SetMediaRoomSourceCommand for media room {MediaRoomId} to source {SourceId}", _mediaRoomId, _sourceId);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                // Both IDs travel in the path, so room 3 and source 7 give
                // mediarooms/3/selectsource/7. Neither ID is checked here.
                var data = await _client.PostAsync($"mediarooms/{_mediaRoomId}/selectsource/{_sourceId}", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("SetMediaRoomSourceCommand returned empty data for media room {MediaRoomId}", _mediaRoomId);
                    return false;
                }

                // JObject.Parse throws on text that is not a JSON object, and the catch turns that
                // into false rather than letting it reach the caller.
                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("SetMediaRoomSourceCommand succeeded for media room {MediaRoomId}", _mediaRoomId);
                        return true;

                    case "failure":
                        var errorMessage = jsonData.Value<string>("errorMessage");
                        _logger.Error("SetMediaRoomSourceCommand failed for media room {MediaRoomId}: {Error}", _mediaRoomId, errorMessage);
                        return false;

                    // A missing status field gives null, which lands here.
                    default:
                        _logger.Warning("SetMediaRoomSourceCommand returned unknown status for media room {MediaRoomId}: {Status}", _mediaRoomId, status);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing SetMediaRoomSourceCommand for media room {MediaRoomId}", _mediaRoomId);
                return false;
            }
        }
    }
}
