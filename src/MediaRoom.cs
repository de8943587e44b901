/*
 * Wraps one media room's data from a MediaRoomJson record as observable state. The constructor
 * copies the id, name, source list, mute, power, volume and current source. The volume, mute,
 * power and source-id setters raise their matching event only when the stored value actually
 * changes. The ActiveSource name is derived from the source list and raises no event.
 */
using System.Net.Http.Headers;
using HttpHelpers;
using Newtonsoft.Json;
using Serilog;
using CrestronHomeController.Models;
using static CrestronHomeController.Models.MediaRoomJson;

namespace CrestronHomeController
{
    public class MediaRoom
    {
        /// <summary>
        /// Each event starts with an empty handler, so it is not null before anyone subscribes. The
        /// payload is an UpdateEventArgs built from an int.
        /// </summary>
        public event EventHandler<UpdateEventArgs> VolumeChanged = new((object d, UpdateEventArgs l) => { });

        public event EventHandler<UpdateEventArgs> MuteChanged = new((object d, UpdateEventArgs l) => { });

        public event EventHandler<UpdateEventArgs> SourceChanged = new((object d, UpdateEventArgs l) => { });

        public event EventHandler<UpdateEventArgs> PowerChanged = new((object d, UpdateEventArgs l) => { });

        public int Id { get; set; }

        /// <summary>
        /// Plain setter with no change check and no event. The constructor derives it from
        /// AvailableSources, and setting ActiveSourceId later does not update it.
        /// </summary>
        public string ActiveSource
        {
            get => _activeSource;
            set
            {
                _activeSource = value;
            }
        }

        public int ActiveSourceId
        {
            get => _activeSourceId;
            set
            {
                if (_activeSourceId == value)
                    return;

                _activeSourceId = value;

                SourceChanged?.Invoke(this, new UpdateEventArgs(_activeSourceId));
            }
        }

        public int ActiveVolume
        {
            get => _activeVolume;
            set
            {
                if (_activeVolume == value)
                    return;

                _activeVolume = value;

                VolumeChanged?.Invoke(this, new UpdateEventArgs(_activeVolume));
            }
        }

        public bool MuteState
        {
            get => _muteState;
            set
            {
                if (_muteState == value)
                    return;

                _muteState = value;

                // Mute is encoded as 1 for muted and 0 for unmuted.
                MuteChanged?.Invoke(this, new UpdateEventArgs(_muteState ? 1 : 0));
            }
        }

        public bool PowerIsOff
        {
            get => _powerIsOff;
            set
            {
                if (_powerIsOff == value)
                    return;

                _powerIsOff = value;

                // Power is encoded as 1 when off and 0 when on.
                PowerChanged?.Invoke(this, new UpdateEventArgs(_powerIsOff ? 1 : 0));
            }
        }

        public List<AvailableSource> AvailableSources { get; set; }
        public string Name { get; set; }


        private readonly ILogger _logger;
        private bool _powerIsOff;
        private int _activeVolume;
        private string _activeSource;
        private int _activeSourceId;
        private bool _muteState;

        public MediaRoom(Models.MediaRoomJson.MediaRoom room)
        {
            _logger = Log.ForContext<MediaRoom>();

            // With null room data the object keeps its defaults: Id 0, a null Name and
            // AvailableSources, false flags and volume 0.
            if (room == null)
            {
                _logger.Error("Unable to create MediaRoomService, room data is null");
                return;
            }

            Id = room.id;
            Name = room.name;
            AvailableSources = room.availableSources;
            // State strings are matched case-insensitively through ToLower, so "Muted" gives true
            // and any other text gives false. Likewise only "off", in any case, sets PowerIsOff.
            // These assignments go through the setters, but no outside subscriber can exist yet,
            // so only the empty handlers run.
            MuteState = room.currentMuteState.ToLower() == "muted";
            PowerIsOff = room.currentPowerState.ToLower() == "off";
            ActiveVolume = room.currentVolumeLevel;
            ActiveSourceId = room.currentSourceId;
            // Takes the first source whose id equals the current source id. With no match,
            // ActiveSource stays null.
            ActiveSource = AvailableSources.FirstOrDefault(x => x.id == room.currentSourceId)?.sourceName;
        }
    }
}
