/*
 * Runs one quick action by its string id and reports whether the controller answered with success.
 * It posts an empty body to a path built from the id, parses the reply, and treats any status
 * other than 'success' as failure. Exceptions are logged and become false.
 */
using CrestronHomeController.Interfaces;
using Newtonsoft.Json.Linq;
using Serilog;

namespace CrestronHomeController.Commands
{
    /// <summary>
    /// Command to trigger a quick action
    /// </summary>
    public class TriggerQuickActionCommand : BaseCommand<bool>
    {
        private readonly string _quickActionId;

        public TriggerQuickActionCommand(ICrestronHomeClient client, ILogger logger, string quickActionId)
            : base(client, logger)
        {
            _quickActionId = quickActionId;
        }

        public override async Task<bool> ExecuteAsync()
        {
            try
            {
                _logger.Debug("Executing TriggerQuickActionCommand for quickaction {QuickActionId}", _quickActionId);

                // Empty content for POST request
                var requestBody = new StringContent(string.Empty);

                // The id goes straight into the path between 'quickactions/' and '/run', so an id
                // of 12 requests 'quickactions/12/run'.
                var data = await _client.PostAsync($"quickactions/{_quickActionId}/run", requestBody);

                if (string.IsNullOrEmpty(data))
                {
                    _logger.Warning("TriggerQuickActionCommand returned empty data for quickaction {QuickActionId}", _quickActionId);
                    return false;
                }

                var jsonData = JObject.Parse(data);
                // There is no partial case here: a missing status (null) or any value other than
                // exactly 'success' fails, and the logged errorMessage may be null.
                if (jsonData.Value<string>("status") != "success")
                {
                    _logger.Error("TriggerQuickActionCommand failed for quickaction {QuickActionId}: {Error}", _quickActionId, jsonData.Value<string>("errorMessage"));
                    return false;
                }

                _logger.Debug("TriggerQuickActionCommand succeeded for quickaction {QuickActionId}", _quickActionId);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error executing TriggerQuickActionCommand for quickaction {QuickActionId}", _quickActionId);
                return false;
            }
        }
    }
}
