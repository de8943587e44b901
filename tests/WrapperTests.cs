/*
 * Tests wrappers and commands without a processor: wrappers are built straight from JSON model
 * objects, and commands run against AnsweringClient, which returns one fixed answer to every call.
 */
using CrestronHomeController;
using CrestronHomeController.Commands;
using CrestronHomeController.Interfaces;
using CrestronHomeController.Models;
using CrestronHomeController.Utilities;
using Newtonsoft.Json.Linq;
using Serilog;
using Xunit;

namespace CrestronHomeController.Tests;

/// <summary>
/// The wrappers, the error parser and the commands' answers, on their own
/// </summary>
public class WrapperTests
{
    [Fact]
    public async Task Light_RampsLocallyUntilEnded()
    {
        var light = new Light(new LightLoadJson.Light { id = 1, level = 0 });
        var changes = 0;
        light.LevelChanged += (_, _) => changes++;

        // StartRaise steps the level up by 6554 at once with one LevelChanged, then keeps stepping
        // over time; 13108 is two steps.
        light.StartRaise();
        Assert.Equal((6554, 1), (light.level, changes));
        for (var waited = 0; light.level < 13108 && waited < 20000; waited += 50) await Task.Delay(50);
        Assert.True(light.level >= 13108);
        // After EndRaise and a short settle, the level must stay unchanged for 1.5 s, so no step
        // runs after the end.
        light.EndRaise();
        await Task.Delay(100);
        var ended = light.level;
        await Task.Delay(1500);
        Assert.Equal(ended, light.level);

        changes = 0;
        // Ending straight after the start leaves exactly the first step: ended - 6554, with one
        // event.
        light.StartLower();
        light.EndLower();
        Assert.Equal((ended - 6554, 1), (light.level, changes));
    }

    [Fact]
    public async Task Shade_RampsItsReadingLikeALightUntilEnded()
    {
        var shade = new Shade(new ShadeLoadJson.Shade { id = 1, position = 0 });
        var changes = 0;
        // The handler ends the lowering at 52427, which is 65535 - 2 × 6554, or two steps down.
        shade.positionChanged += (_, _) => { changes++; if (shade.position == 52427) shade.EndLower(); };
        // The wrapper reads 65535 for a raw position of 0, and lowering moves this reading down,
        // first to 58981.
        Assert.Equal(65535, shade.position);

        shade.StartLower();
        Assert.Equal(58981, shade.position);
        Assert.True(changes > 0);
        for (var waited = 0; shade.position > 52427 && waited < 20000; waited += 50) await Task.Delay(50);
        await Task.Delay(1500);
        Assert.Equal(52427, shade.position);

        shade.StartRaise();
        shade.EndRaise();
        // One step up from 52427 gives 58981 again.
        Assert.Equal(58981, shade.position);
    }

    [Fact]
    public void ErrorResponseParser_ReadsErrorsFromTextAndObjects()
    {
        // The string overload parses the JSON, and the formatted message holds both the source and
        // the text.
        var error = ErrorResponseParser.TryParseError("""{"status":"failure","errorSource":5,"errorMessage":"Device offline"}""");
        Assert.Equal((5, "Device offline"), (error.ErrorSource, error.ErrorMessage));
        Assert.Contains("Device offline", error.FormattedErrorMessage);
        Assert.Contains("5", error.FormattedErrorMessage);

        // Without errorSource, the formatted message is the bare text.
        Assert.Equal("Busy", ErrorResponseParser.TryParseError(JObject.Parse("""{"errorMessage":"Busy"}""")).FormattedErrorMessage);
        // A success status, text that is not JSON and an empty string all give null rather than
        // throwing.
        Assert.Null(ErrorResponseParser.TryParseError(JObject.Parse("""{"status":"success"}""")));
        Assert.Null(ErrorResponseParser.TryParseError("not json"));
        Assert.Null(ErrorResponseParser.TryParseError(""));
    }

    [Theory]
    [InlineData("""{"status":"success"}""", true)]
    [InlineData("""{"status":"partial","errorMessage":"x","errorDevices":[12]}""", true)]
    [InlineData("""{"status":"partial","errorMessage":"x","errorDevices":[11]}""", false)]
    [InlineData("""{"status":"failure","errorMessage":"x","errorDevices":[11]}""", false)]
    [InlineData("""{"status":"queued"}""", false)]
    [InlineData("", false)]
    [InlineData("<html>", false)]
    public async Task Command_ResultFollowsTheProcessorsAnswer(string answer, bool expected)
    {
        // The command sets light 11, so a partial answer counts as success only when 11 is not
        // among errorDevices; an empty answer, one that is not JSON, or an unknown status counts
        // as failure.
        var command = new SetLightLevelCommand(new AnsweringClient(answer), Log.Logger, 11, 100, 0);

        Assert.Equal(expected, await command.ExecuteAsync());
    }

    [Fact]
    public async Task MuteAndQuickActionCommands_FollowTheAnswersStatus()
    {
        var failure = new AnsweringClient("""{"status":"failure","errorMessage":"Unknown mediaRooms id","errorDevices":[99]}""");
        var success = new AnsweringClient("""{"status":"success"}""");

        Assert.False(await new SetMediaRoomMuteCommand(failure, Log.Logger, 99, true).ExecuteAsync());
        Assert.True(await new SetMediaRoomMuteCommand(success, Log.Logger, 51, false).ExecuteAsync());
        Assert.False(await new TriggerQuickActionCommand(failure, Log.Logger, "qa-9").ExecuteAsync());
        Assert.True(await new TriggerQuickActionCommand(success, Log.Logger, "qa-1").ExecuteAsync());
    }

    [Fact]
    public void Thermostat_FallsBackToTheMinimumSetPoints()
    {
        var thermostat = new Thermostat(new ThermostatJson
        {
            currentMode = "heat", currentFanMode = "auto", schedulerState = "run", currentTemperature = 715,
            currentSetPoint = new() { new SetPointJson { type = "Heat", temperature = 705 } },
            availableSetPoints = new()
            {
                new SetPointJson { type = "Heat", temperature = 680, minValue = 400 },
                new SetPointJson { type = "Cool", temperature = 740, minValue = 500 },
                new SetPointJson { type = "Auto", temperature = 720, minValue = 450 },
            }
        });

        // Heat comes from currentSetPoint, 705 / 10 = 70.5; Cool, which is missing there, is
        // expected at its minValue, 500 / 10 = 50; Auto is expected at its temperature, 720 / 10 =
        // 72.
        Assert.Equal((70.5f, 50f, 72f, 71.5f), (thermostat.CurrentHeatSetPoint, thermostat.CurrentCoolSetPoint, thermostat.CurrentAutoSetPoint, thermostat.CurrentTemperature));
    }

    [Fact]
    public void MediaRoom_NamesItsActiveSource()
    {
        MediaRoom Room(int sourceId) => new(new MediaRoomJson.MediaRoom
        {
            currentMuteState = "Unmuted", currentPowerState = "On", currentSourceId = sourceId,
            availableSources = new() { new MediaRoomJson.AvailableSource { id = 1, sourceName = "Apple TV" }, new MediaRoomJson.AvailableSource { id = 2, sourceName = "Cable" } }
        });

        // ActiveSource is the name of the source whose id equals currentSourceId, and an id with
        // no matching source gives null.
        Assert.Equal("Cable", Room(2).ActiveSource);
        Assert.Null(Room(9).ActiveSource);
    }

    /// <summary>
    /// Returns the same answer to every GET and POST, whatever the endpoint, and always reports a
    /// working connection.
    /// </summary>
    private class AnsweringClient : ICrestronHomeClient
    {
        private readonly string _answer;
        public AnsweringClient(string answer) => _answer = answer;
        public Task<string> GetAsync(string endpoint) => Task.FromResult(_answer);
        public Task<string> PostAsync(string endpoint, HttpContent content = null) => Task.FromResult(_answer);
        public Task<bool> TestConnectionAsync() => Task.FromResult(true);
    }
}
