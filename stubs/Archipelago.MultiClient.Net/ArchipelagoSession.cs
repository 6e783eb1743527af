// Stand-in for the multiworld client library: session factory, session with login and receive loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Helpers;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net;

public static class ArchipelagoSessionFactory
{
    // "host", "host:port" or "scheme://host[:port]"; a port inside host wins over the port argument.
    public static ArchipelagoSession CreateSession(string host, int port)
    {
        var uri = new Uri(host.Contains("://") ? host : "ws://" + host);
        return new ArchipelagoSession(uri.IsDefaultPort ? new UriBuilder(uri) { Port = port }.Uri : uri);
    }
}

public class ArchipelagoSession
{
    internal readonly Dictionary<long, string> ItemNames = new Dictionary<long, string>();
    internal readonly Dictionary<long, string> LocationNames = new Dictionary<long, string>();
    internal readonly Dictionary<string, long> LocationIds = new Dictionary<string, long>();
    internal List<string> Tags;
    internal event Action<JObject> Bounced;

    internal ArchipelagoSession(Uri uri)
    {
        Socket = new ArchipelagoSocketHelper(uri);
        Items = new ReceivedItemsHelper(this);
        Locations = new LocationCheckHelper(this);
    }

    public ArchipelagoSocketHelper Socket { get; }
    public ReceivedItemsHelper Items { get; }
    public LocationCheckHelper Locations { get; }
    public PlayersHelper Players { get; } = new PlayersHelper();
    public RoomStateHelper RoomState { get; } = new RoomStateHelper();

    public LoginResult TryConnectAndLogin(string game, string name, ItemsHandlingFlags itemsHandlingFlags,
        Version version = null, string[] tags = null, string uuid = null, string password = null, bool requestSlotData = true)
    {
        version = version ?? new Version(0, 6, 7);
        Tags = (tags ?? new string[0]).ToList();
        try
        {
            return Task.Run(async () =>
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                    await Socket.ConnectAsync(cts.Token);
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    RoomState.Seed = (string)(await ReadUntil(cts.Token, "RoomInfo")).Item1["seed_name"];
                    // The data package is requested on every login, for this one game only,
                    // whereas the library keeps a file cache of data packages and requests only
                    // those whose checksum it does not already hold.
                    await Socket.SendAsync(new JObject { ["cmd"] = "GetDataPackage", ["games"] = new JArray(game) });
                    var data = (await ReadUntil(cts.Token, "DataPackage")).Item1["data"]["games"][game] ?? JObject.Parse("{item_name_to_id:{},location_name_to_id:{}}");
                    foreach (var p in (JObject)data["item_name_to_id"]) ItemNames[(long)p.Value] = p.Key;
                    foreach (var p in (JObject)data["location_name_to_id"]) { LocationIds[p.Key] = (long)p.Value; LocationNames[(long)p.Value] = p.Key; }

                    await Socket.SendAsync(new JObject
                    {
                        ["cmd"] = "Connect", ["game"] = game, ["name"] = name, ["password"] = password, ["uuid"] = uuid ?? Guid.NewGuid().ToString(),
                        ["version"] = new JObject { ["major"] = version.Major, ["minor"] = version.Minor, ["build"] = version.Build, ["class"] = "Version" },
                        ["items_handling"] = (int)itemsHandlingFlags, ["tags"] = new JArray(Tags), ["slot_data"] = requestSlotData,
                    });
                    var (reply, rest) = await ReadUntil(cts.Token, "Connected", "ConnectionRefused");
                    if ((string)reply["cmd"] == "ConnectionRefused")
                    {
                        await Socket.DisconnectAsync();
                        return (LoginResult)new LoginFailure(reply["errors"]?.ToObject<string[]>() ?? new string[0]);
                    }

                    foreach (var p in reply["players"]) Players.Aliases[(int)p["slot"]] = (string)p["alias"];
                    Locations.Add(reply["checked_locations"].ToObject<long[]>());
                    var slotData = ((JObject)reply["slot_data"] ?? new JObject()).Properties()
                        .ToDictionary(p => p.Name, p => p.Value is JValue v ? v.Value : p.Value);
                    rest.ForEach(Handle);
                    _ = Task.Run(ReceiveLoop);
                    return new LoginSuccessful { Slot = (int)reply["slot"], SlotData = slotData };
                }
            }).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            Socket.Abort();
            return new LoginFailure(e.Message);
        }
    }

    // Reads until a packet with one of the cmds; returns it and the packets after it in the same message.
    private async Task<(JObject, List<JObject>)> ReadUntil(CancellationToken ct, params string[] cmds)
    {
        while (true)
        {
            var packets = await Socket.ReceiveAsync(ct) ?? throw new Exception("Connection closed during login");
            var i = packets.FindIndex(p => cmds.Contains((string)p["cmd"]));
            if (i >= 0) return (packets[i], packets.Skip(i + 1).ToList());
        }
    }

    private async Task ReceiveLoop()
    {
        var reason = "Connection closed";
        try
        {
            List<JObject> packets;
            while ((packets = await Socket.ReceiveAsync(CancellationToken.None)) != null) packets.ForEach(Handle);
        }
        catch (Exception e) { reason = e.Message; }
        Socket.RaiseClosed(reason);
    }

    /// <summary>
    /// Only ReceivedItems, RoomUpdate and Bounced packets are acted on here, while the library also
    /// handles other packets, such as PrintJSON, which feeds its message log.
    /// </summary>
    private void Handle(JObject packet)
    {
        var cmd = (string)packet["cmd"];
        if (cmd == "ReceivedItems") Items.Add((int)packet["index"], (JArray)packet["items"]);
        else if (cmd == "RoomUpdate" && packet["checked_locations"] != null) Locations.Add(packet["checked_locations"].ToObject<long[]>());
        else if (cmd == "Bounced") Bounced?.Invoke(packet);
    }
}
