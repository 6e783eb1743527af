// Stand-in for the multiworld server: WebSocket server (hand-made handshake) serving one slot of a seed.
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ArchipelagoServer;

public class Server : IDisposable
{
    private class Client
    {
        public TcpClient Tcp;
        public WebSocket Ws;
        public bool LoggedIn;
        public List<string> Tags = new();
        public Task Tail = Task.CompletedTask;
    }

    private readonly Seed seed;
    private readonly Dictionary<long, string> itemNames, locationNames;
    private readonly object gate = new();
    private readonly List<Client> clients = new();
    private readonly List<JObject> received = new(); // every item the slot has, in order
    private readonly List<long> checkedLocations = new();
    private readonly List<string> log = new();
    private TcpListener listener;

    public Server(Seed seed)
    {
        this.seed = seed;
        itemNames = seed.Items.ToDictionary(p => p.Value, p => p.Key);
        locationNames = seed.Locations.ToDictionary(p => p.Value, p => p.Key);
        foreach (var name in seed.StartingItems) received.Add(Item(seed.Items[name], 0));
    }

    public int Start(int port = 0)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Log($"listening on ws://127.0.0.1:{port}, seed {seed.SeedName}, slot {seed.Slot}");
        _ = AcceptLoop(listener);
        return port;
    }

    public void Stop()
    {
        listener?.Stop();
        listener = null;
        lock (gate)
        {
            foreach (var c in clients) { c.Ws?.Abort(); c.Tcp.Close(); }
            clients.Clear();
        }
    }

    public void Dispose() => Stop();

    public string[] LogLines() { lock (log) return log.ToArray(); }

    public void Give(string itemName)
    {
        if (!seed.Items.TryGetValue(itemName, out var id)) { Log($"unknown item: {itemName}"); return; }
        lock (gate) AddItems(Item(id, 0));
        Log($"send: {itemName}");
    }

    public void SendDeathLink(string source)
    {
        lock (gate)
            foreach (var c in clients.Where(c => c.LoggedIn && c.Tags.Contains("DeathLink")))
                Send(c, DeathLinkPacket(new JArray("DeathLink"), new JObject { ["time"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0, ["cause"] = null, ["source"] = source }));
        Log($"deathlink from console: {source}");
    }

    private static JObject DeathLinkPacket(JToken tags, JToken data) => new() { ["cmd"] = "Bounced", ["tags"] = tags, ["data"] = data };

    private static JObject Item(long id, long location) => new() { ["item"] = id, ["location"] = location, ["player"] = 1, ["flags"] = 0 };

    private void Log(string line)
    {
        lock (log) log.Add(line);
        Console.WriteLine(line);
    }

    private async Task AcceptLoop(TcpListener l)
    {
        try { while (true) { var tcp = await l.AcceptTcpClientAsync(); _ = Task.Run(() => Serve(tcp)); } }
        catch (Exception) { /* listener stopped */ }
    }

    private async Task Serve(TcpClient tcp)
    {
        var c = new Client { Tcp = tcp };
        var why = "";
        try
        {
            var stream = tcp.GetStream();
            // Read the HTTP upgrade request byte by byte up to the blank line.
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await stream.ReadAsync(one) == 0) return;
                request.Append((char)one[0]);
            }
            var key = request.ToString().Split("\r\n").Select(h => h.Split(':', 2))
                .First(h => h.Length == 2 && h[0].Trim().Equals("Sec-WebSocket-Key", StringComparison.OrdinalIgnoreCase))[1].Trim();
            var accept = Convert.ToBase64String(SHA1.HashData(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            await stream.WriteAsync(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n"));
            c.Ws = WebSocket.CreateFromStream(stream, isServer: true, subProtocol: null, keepAliveInterval: TimeSpan.FromSeconds(30));
            lock (gate) { clients.Add(c); Send(c, RoomInfo()); }
            Log($"client connected: {tcp.Client.RemoteEndPoint}");

            var buffer = new byte[8192];
            while (true)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult r;
                do
                {
                    r = await c.Ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                    {
                        await c.Ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    message.Write(buffer, 0, r.Count);
                } while (!r.EndOfMessage);
                foreach (JObject packet in JArray.Parse(Encoding.UTF8.GetString(message.ToArray()))) Handle(c, packet);
            }
        }
        catch (Exception e) { why = ": " + e.Message; }
        finally
        {
            lock (gate) clients.Remove(c);
            tcp.Close();
            Log("client disconnected" + why);
        }
    }

    private JObject RoomInfo() => new()
    {
        ["cmd"] = "RoomInfo", ["seed_name"] = seed.SeedName, ["tags"] = new JArray(), ["games"] = new JArray(seed.Game),
        ["version"] = new JObject { ["major"] = 0, ["minor"] = 6, ["build"] = 7, ["class"] = "Version" },
        ["password"] = !string.IsNullOrEmpty(seed.Password),
    };

    private void Handle(Client c, JObject p)
    {
        // Unknown commands, and known ones that fail a when clause, are ignored without a reply,
        // while the Archipelago server answers an unknown command with an InvalidPacket packet.
        switch ((string)p["cmd"])
        {
            // The games list in the request is ignored and the seed's one game is always sent,
            // whereas the Archipelago server sends only the games the client names.
            case "GetDataPackage":
                var items = JObject.FromObject(seed.Items);
                var locations = JObject.FromObject(seed.Locations);
                var checksum = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(items.ToString() + locations)));
                var game = new JObject { ["item_name_to_id"] = items, ["location_name_to_id"] = locations, ["checksum"] = checksum };
                lock (gate) Send(c, new JObject { ["cmd"] = "DataPackage", ["data"] = new JObject { ["games"] = new JObject { [seed.Game] = game } } });
                break;
            case "Connect":
                Connect(c, p);
                break;
            case "ConnectUpdate" when p["tags"] != null:
                lock (gate) c.Tags = p["tags"].ToObject<List<string>>();
                break;
            case "LocationChecks" when c.LoggedIn:
                Check(p["locations"].ToObject<long[]>());
                break;
            case "StatusUpdate" when c.LoggedIn && (int)p["status"] == 30:
                Log($"goal: {seed.Slot}");
                break;
            // The sender never gets its own bounce back here, and only tags are matched, while the
            // Archipelago server sends Bounced to every client of the team whose game, slot or
            // tags match, the sender included.
            case "Bounce" when c.LoggedIn && p["tags"]?.Any(t => (string)t == "DeathLink") == true:
                lock (gate)
                    foreach (var other in clients.Where(o => o != c && o.LoggedIn && o.Tags.Contains("DeathLink")))
                        Send(other, DeathLinkPacket(p["tags"], p["data"]));
                Log($"deathlink: {p["data"]?["source"]}");
                break;
        }
    }

    private void Connect(Client c, JObject p)
    {
        var errors = new JArray();
        // Only slot name, game and password are checked, while the Archipelago server also refuses
        // a bad items_handling value or an incompatible client version.
        if ((string)p["name"] != seed.Slot) errors.Add("InvalidSlot");
        if ((string)p["game"] != seed.Game) errors.Add("InvalidGame");
        if (!string.IsNullOrEmpty(seed.Password) && (string)p["password"] != seed.Password) errors.Add("InvalidPassword");
        if (errors.Count > 0)
        {
            lock (gate) Send(c, new JObject { ["cmd"] = "ConnectionRefused", ["errors"] = errors });
            Log($"refused: {p["name"]} ({string.Join(", ", errors)})");
            return;
        }
        lock (gate)
        {
            c.LoggedIn = true;
            c.Tags = p["tags"]?.ToObject<List<string>>() ?? new();
            Send(c, new JObject
            {
                ["cmd"] = "Connected", ["team"] = 0, ["slot"] = 1,
                ["players"] = new JArray(new JObject { ["team"] = 0, ["slot"] = 1, ["alias"] = seed.Slot, ["name"] = seed.Slot }),
                ["checked_locations"] = new JArray(checkedLocations),
                ["missing_locations"] = new JArray(seed.Locations.Values.Except(checkedLocations)),
                ["slot_data"] = JObject.FromObject(seed.SlotData),
            });
            // Every item goes to the client whatever its items_handling flags, while the
            // Archipelago server leaves out own-world and starting items unless the client set the
            // flags that ask for them.
            Send(c, new JObject { ["cmd"] = "ReceivedItems", ["index"] = 0, ["items"] = new JArray(received) });
        }
        Log($"login: {seed.Slot}");
    }

    private void Check(long[] ids)
    {
        var lines = new List<string>();
        lock (gate)
        {
            var fresh = ids.Where(id => locationNames.ContainsKey(id)).Distinct().Except(checkedLocations).ToList();
            if (fresh.Count == 0) return;
            var newItems = new List<JObject>();
            foreach (var id in fresh)
            {
                checkedLocations.Add(id);
                var placed = seed.Placements.TryGetValue(locationNames[id], out var itemName) ? itemName : null;
                if (placed != null) newItems.Add(Item(seed.Items[placed], id));
                lines.Add($"check: {locationNames[id]} -> {placed ?? "nothing"}");
            }
            AddItems(newItems.ToArray());
            foreach (var c in clients.Where(c => c.LoggedIn))
                Send(c, new JObject { ["cmd"] = "RoomUpdate", ["checked_locations"] = new JArray(fresh) });
        }
        lines.ForEach(Log);
    }

    // Caller holds gate: records the items and sends them to every logged-in client.
    private void AddItems(params JObject[] items)
    {
        if (items.Length == 0) return;
        var index = received.Count;
        received.AddRange(items);
        foreach (var c in clients.Where(c => c.LoggedIn))
            Send(c, new JObject { ["cmd"] = "ReceivedItems", ["index"] = index, ["items"] = new JArray(items) });
    }

    // Caller holds gate, so messages keep their order: each send is chained after the client's previous one.
    private static void Send(Client c, JObject packet)
    {
        var bytes = Encoding.UTF8.GetBytes(new JArray(packet).ToString(Formatting.None));
        c.Tail = c.Tail.ContinueWith(_ => c.Ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None)).Unwrap();
    }
}
