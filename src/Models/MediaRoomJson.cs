/*
 * A list of media rooms with their selectable sources, mute and power state as text, volume and
 * current source id. The controller builds a MediaRoom from each one, and on refresh copies the
 * values of a freshly built one into the held object.
 */
using System.Collections.Generic;
namespace CrestronHomeController.Models;

/// <summary>
/// Answer of the mediarooms endpoint
/// </summary>
public class MediaRoomJson
{
    public List<MediaRoom> mediaRooms { get; set; }

    public class MediaRoom
    {
        public int id { get; set; }
        public string name { get; set; }
        public List<AvailableSource> availableSources { get; set; }
        public string currentMuteState { get; set; }
        public string currentPowerState { get; set; }
        public int currentVolumeLevel { get; set; }
        public int currentSourceId { get; set; }
    }

    public class AvailableSource
    {
        public int id { get; set; }
        public string sourceName { get; set; }
    }
}
