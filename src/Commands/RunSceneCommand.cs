/*
 * Recalls one scene by POSTing an empty JSON-typed body to the scene's recall path and turning the
 * reply's status into a bool. Only "success" counts as true. A "partial" reply is logged as a
 * warning with its errorMessage and errorDevices array but still returns false, and "failure" is
 * logged as an error the same way. Empty data, an unknown or missing status, invalid JSON and any
 * exception also yield false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Text;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command for hitting a scene in Crestron Home
    /// </summary>
    public class RunSceneCommand : BaseCommand<bool>
    {
        private readonly int _sceneId;

        public RunSceneCommand(ICrestronHomeClient client, ILogger logger, int sceneId)
            : base(client, logger)
        {
            _sceneId = sceneId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing RunSceneCommand for scene {SceneId}", _sceneId);
                var requestBody = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                var data = await _client.PostAsync($"scenes/recall/{_sceneId}", requestBody);
                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("RunSceneCommand returned empty data for scene {SceneId}", _sceneId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                var status = jsonData.Value<string>("status");

                switch (status)
                {
                    case "success":
                        _logger.Debug("RunSceneCommand succeeded for scene {SceneId}", _sceneId);
                        return true;

                    // Unlike the light and shade commands, errorDevices is not searched here, so
                    // any partial result returns false.
                    case "partial":
                        var partialErrorMessage = jsonData.Value<string>("errorMessage");
                        // Value<JArray> gives null when errorDevices is absent, and the log then
                        // shows a null device list instead of failing.
                        var partialErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Warning("RunSceneCommand partial success for scene {SceneId}: {Error}, Failed devices: {FailedDevices}",
                            _sceneId, partialErrorMessage, partialErrorDevices);
                        return false;

                    case "failure":
                        var failureErrorMessage = jsonData.Value<string>("errorMessage");
                        var failureErrorDevices = jsonData.Value<JArray>("errorDevices");
                        _logger.Error("RunSceneCommand failed for scene {SceneId}: {Error}, Failed devices: {FailedDevices}",
                            _sceneId, failureErrorMessage, failureErrorDevices);
                        return false;

                    // Also covers null when the status field is missing.
                    default:
                        _logger.Warning("RunSceneCommand returned unknown status '{Status}' for scene {SceneId}", status, _sceneId);
                        return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing RunSceneCommand for scene {SceneId}", _sceneId);
                return false;
            }
        }
    }
}
