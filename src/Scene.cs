/*
 * Holds one scene's id, name, type, room and on/off status copied from SceneJson. It logs and
 * raises statusChanged whenever status takes a different value.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Serilog;
using static CrestronHomeController.Models.SceneJson;

namespace CrestronHomeController
{
    public class Scene
    {

        public event EventHandler<EventArgs> statusChanged = new((object d, EventArgs l) => { });

        public bool status
        {
            get
            {
                return _status;
            }
            set
            {
                if (_status == value)
                    return;

                _logger.Debug("status Change {0}->{1}", _status, value);
                _status = value;
                statusChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Exposes status as 1 for true and 0 for false, in a ushort.
        /// </summary>
        public ushort simplStatus { get
            {
                if (_status)
                    return 1;
                else
                    return 0;
            } }

        public int id { get; set; }

        public string name { get; set; }

        public string type { get; set; }

        public int roomId { get; set; }

        private bool _status;


        private readonly ILogger _logger;

        public Scene(Models.SceneJson.Scene sceneJson)
        {
            _logger = Log.ForContext<Scene>();

            // Because _status starts false, only a true value from the JSON goes through the
            // change path. No outside handler can be attached yet.
            status = sceneJson.status;
            id = sceneJson.id;
            name = sceneJson.name;
            type = sceneJson.type;
            roomId = sceneJson.roomId;
        }
    }
}
