// Stand-in for the app's backend: runs it as a process.
//   dotnet run --project stubs/Server -- --urls http://127.0.0.1:5123 [--data path/to/seed.json]
namespace BrilaNor.StubServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var url = "http://127.0.0.1:5123";
        string data = null;
        for (var i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--urls") url = args[++i];
            else if (args[i] == "--data") data = args[++i];
        }

        await using var server = await BackendServer.StartAsync(url, data);
        Console.WriteLine($"Backend stand-in listening on {server.BaseUrl}");
        await server.App.WaitForShutdownAsync();
    }
}
