// Stand-in for the community map server (a game's server that can't be had here).
namespace MapServer;

public static class Program {
    public static void Main(string[] args) {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8456;
        MapServerHost host = new MapServerHost(port);
        host.Start();
        Console.WriteLine("Map server listening on 127.0.0.1:" + host.Port);
        Thread.Sleep(Timeout.Infinite);
    }
}
