using CrestronHomeController;
using Xunit;

namespace CrestronHomeController.Tests;

/// <summary>
/// The older Client against the processor stand-in (its state is static: one test holds it)
/// </summary>
public class ClientTests
{
    [Fact]
    public async Task Client_ReadsEveryListOfTheProcessor()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        using var client = new Client(processor.Host, processor.Port, ProcessorStandIn.AuthToken);

        Assert.Equal(new[] { "Kitchen", "Living Room" }, (await client.getRooms()).Select(r => r.name));
        Assert.Equal(3, (await client.getLights()).Count);
        Assert.Equal(32768, (await client.getShades()).Single(s => s.id == 32).position);
        Assert.Equal(2, (await client.getScenes()).Count);
        Assert.Equal(3, (await client.getDevices()).devices.Count);
        Assert.Equal(2, (await client.getMediarooms()).Count);
        Assert.Equal("Cable", (await client.GetMediaRoom(51)).availableSources[1].sourceName);
        Assert.Equal(710, (await client.getThermostats()).Single(t => t.id == 71).currentTemperature);
        Assert.Equal("qa-1", (await client.getQuickActions())[0].id);
    }
}
