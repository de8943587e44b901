// Lists the rooms of a processor with their lights and shades, and sets a light's level when asked.
// Usage: dotnet run --project examples -- HOST PORT AUTHTOKEN [LIGHT_ID LEVEL]
using CrestronHomeController;

if (args.Length != 3 && args.Length != 5)
{
    Console.WriteLine("Usage: HOST PORT AUTHTOKEN [LIGHT_ID LEVEL]");
    return 2;
}

using var controller = CrestronHomeControllerFactory.Create(args[0], args[1], args[2]);

var configured = new TaskCompletionSource();
controller.SystemConfigured += (_, _) => configured.TrySetResult();
if (await Task.WhenAny(configured.Task, Task.Delay(TimeSpan.FromSeconds(30))) != configured.Task)
{
    Console.WriteLine($"No processor answered at {args[0]}:{args[1]} with that auth token");
    return 1;
}

foreach (var room in await controller.GetAllRoomsAsync())
{
    Console.WriteLine($"Room {room.id}: {room.name} (lights on: {room.AreaLightState})");
    foreach (var light in room.AreaLights.Values)
        Console.WriteLine($"  light {light.id} {light.name}: level {light.level}");
    foreach (var shade in room.AreaShades.Values)
        Console.WriteLine($"  shade {shade.id} {shade.name}: position {shade.position}");
}

if (args.Length == 5)
{
    var lightId = int.Parse(args[3]);
    await controller.SetLightLevelAsync(lightId, ushort.Parse(args[4]), 0);
    var light = await controller.GetLightAsync(lightId);
    Console.WriteLine($"Light {lightId} level read back: {light?.level.ToString() ?? "no such light"}");
}

return 0;
