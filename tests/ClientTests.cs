using System.Runtime.Loader;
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

    [Fact]
    public async Task Client_AnswersNothingWhenItsLoginIsRefused()
    {
        await using var processor = await ProcessorStandIn.StartAsync();
        // A fresh copy of the library, so that this Client's static state is its own
        var library = new AssemblyLoadContext(null, isCollectible: true).LoadFromAssemblyPath(typeof(Client).Assembly.Location);
        // The type comes from another load context, so it is not the Client this test compiles
        // against; dynamic binding reaches the new object and its methods without a cast.
        dynamic client = Activator.CreateInstance(library.GetType(typeof(Client).FullName), processor.Host, processor.Port, "wrong-token");

        // WaitAsync bounds the wait by Timeout, so a refused login that never answered would fail
        // the test instead of hanging it.
        Assert.Null(await Task.Run<object>(async () => await client.getRooms()).WaitAsync(ProcessorStandIn.Timeout));
    }
}
