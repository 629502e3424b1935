// Stand-in for the hotel property-management server (which can't be had): answers the client's
// protocol from in-memory state. Starts it alone:
//   dotnet run --project stubs/HotelServer -- --urls http://127.0.0.1:5080
using HotelServer;

var url = "http://127.0.0.1:5080";
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
    else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
}

var app = await HotelServerHost.StartAsync(url);
Console.WriteLine("HotelServer listening on " + string.Join(", ", app.Urls) + " (POST /mobile/{endpoint})");
await app.WaitForShutdownAsync();
