// Stand-in for the community map server (a game's server that can't be had here).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MapServer;

public class MapServerHost {
    private class Map {
        public string Name = "", Maker = "", Data = "";
        public byte[] Thumb = [];
        public int Up, Down;
    }

    private readonly List<Map> maps = new List<Map>(); // map id = index + 1
    private readonly int requestedPort;
    private TcpListener listener;

    public int Port { get; private set; }

    public MapServerHost(int port = 0) {
        requestedPort = port;
    }

    public void Start() {
        listener = new TcpListener(IPAddress.Loopback, requestedPort);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        new Thread(AcceptLoop) { IsBackground = true }.Start();
    }

    public void Stop() {
        listener?.Stop();
    }

    private void AcceptLoop() {
        try {
            while (true) {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Handle(client));
            }
        } catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
            // the listener was stopped
        }
    }

    private void Handle(TcpClient client) {
        try {
            using (client) {
                NetworkStream stream = client.GetStream();
                switch (ReadText(stream)) {
                    case "Map_Upload": Upload(stream); break;
                    case "Map_List_New": List(stream); break;
                    case "Map_Download": Download(stream); break;
                    case "Map_List_Vote": Vote(stream); break;
                }
            }
        } catch (Exception) {
            // the client went away or sent something unexpected: drop the connection
        }
    }

    private void Upload(NetworkStream stream) {
        // The id is taken (and the entry created) when it is handed out, so ids stay dense.
        Map map = new Map();
        int id;
        lock (maps) {
            maps.Add(map);
            id = maps.Count;
        }
        WriteText(stream, "Success^" + id);

        string[] parts = ReadText(stream).Split('^', 3);
        lock (maps) {
            map.Name = parts[0];
            map.Maker = parts[1];
            map.Data = parts[2];
        }

        MemoryStream thumb = new MemoryStream();
        stream.CopyTo(thumb);
        lock (maps) {
            map.Thumb = thumb.ToArray();
        }
    }

    private void List(NetworkStream stream) {
        int page = int.Parse(ReadText(stream));
        int newest;
        List<string> entries = new List<string>();
        List<byte[]> thumbs = new List<byte[]>();
        lock (maps) {
            newest = maps.Count;
            for (int i = 0; i < 9; i++) {
                int id = newest - 9 * page - i;
                if (id < 1 || id > newest) break;
                Map map = maps[id - 1];
                thumbs.Add(map.Thumb);
                entries.Add(map.Name + "^" + map.Maker + "^" + map.Up + "^" + map.Down);
            }
        }
        WriteText(stream, newest.ToString());
        WriteText(stream, string.Join("%", entries));
        foreach (byte[] thumb in thumbs) WriteBlock(stream, thumb);
    }

    private void Download(NetworkStream stream) {
        int id = int.Parse(ReadText(stream));
        string data = "";
        lock (maps) {
            if (id >= 1 && id <= maps.Count) data = maps[id - 1].Data;
        }
        WriteText(stream, data);
    }

    private void Vote(NetworkStream stream) {
        string[] parts = ReadText(stream).Split('^');
        int id = int.Parse(parts[0]);
        int vote = int.Parse(parts[1]);
        lock (maps) {
            if (id < 1 || id > maps.Count) return;
            if (vote > 0) maps[id - 1].Up++;
            else maps[id - 1].Down++;
        }
    }

    // Every message: a 4-byte little-endian length (BitConverter), then that many bytes.
    private static byte[] ReadBlock(NetworkStream stream) {
        byte[] lengthBytes = new byte[4];
        stream.ReadExactly(lengthBytes);
        int length = BitConverter.ToInt32(lengthBytes, 0);
        if (length < 0) throw new IOException("Invalid length prefix: " + length);
        byte[] block = new byte[length];
        stream.ReadExactly(block);
        return block;
    }

    private static string ReadText(NetworkStream stream) {
        return Encoding.ASCII.GetString(ReadBlock(stream));
    }

    private static void WriteBlock(NetworkStream stream, byte[] bytes) {
        stream.Write([.. BitConverter.GetBytes(bytes.Length), .. bytes]);
    }

    private static void WriteText(NetworkStream stream, string text) {
        WriteBlock(stream, Encoding.ASCII.GetBytes(text));
    }
}
