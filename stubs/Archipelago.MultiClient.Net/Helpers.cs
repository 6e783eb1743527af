// Stand-in for the multiworld client library: socket, received items, locations, players and room helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Archipelago.MultiClient.Net.Models;
using Archipelago.MultiClient.Net.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net.Helpers;

public static class ArchipelagoSocketHelperDelegates
{
    public delegate void SocketClosedHandler(string reason);
}

public class ArchipelagoSocketHelper
{
    private readonly ClientWebSocket ws = new ClientWebSocket();
    private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
    private readonly Uri uri;
    private int closedRaised;

    internal ArchipelagoSocketHelper(Uri uri) { this.uri = uri; }

    public event ArchipelagoSocketHelperDelegates.SocketClosedHandler SocketClosed;

    internal Task ConnectAsync(CancellationToken ct) => ws.ConnectAsync(uri, ct);

    internal void Abort() => ws.Abort();

    internal void RaiseClosed(string reason)
    {
        if (Interlocked.Exchange(ref closedRaised, 1) == 0) SocketClosed?.Invoke(reason);
    }

    public Task SendPacketAsync(ArchipelagoPacketBase packet) => SendAsync(JObject.FromObject(packet));

    internal async Task SendAsync(params JObject[] packets)
    {
        var bytes = Encoding.UTF8.GetBytes(new JArray(packets).ToString(Formatting.None));
        await sendLock.WaitAsync().ConfigureAwait(false);
        try { await ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false); }
        finally { sendLock.Release(); }
    }

    // One whole message as a list of packets, or null when the server closed the socket.
    internal async Task<List<JObject>> ReceiveAsync(CancellationToken ct)
    {
        var buffer = new byte[8192];
        var message = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), ct).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        return JArray.Parse(Encoding.UTF8.GetString(message.ToArray())).Cast<JObject>().ToList();
    }

    public async Task DisconnectAsync()
    {
        await sendLock.WaitAsync().ConfigureAwait(false);
        try { await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false); }
        catch { ws.Abort(); }
        finally { sendLock.Release(); }
    }
}

public delegate void ItemReceivedHandler(ReceivedItemsHelper helper);

public class ReceivedItemsHelper
{
    private readonly ArchipelagoSession session;
    private readonly object gate = new object();
    private readonly Queue<ItemInfo> queue = new Queue<ItemInfo>();
    private ItemReceivedHandler handlers;
    private int received;

    internal ReceivedItemsHelper(ArchipelagoSession session) { this.session = session; }

    // A handler added while items wait is called at once, so items that came before it are not lost.
    public event ItemReceivedHandler ItemReceived
    {
        add { lock (gate) { handlers += value; if (queue.Count > 0) value(this); } }
        remove { lock (gate) handlers -= value; }
    }

    public bool Any() { lock (gate) return queue.Count > 0; }

    public ItemInfo DequeueItem() { lock (gate) return queue.Dequeue(); }

    // Items at positions already received are skipped, so each item is handled once.
    internal void Add(int index, JArray items)
    {
        lock (gate)
        {
            for (var i = 0; i < items.Count; i++)
            {
                if (index + i < received) continue;
                received++;
                var id = (long)items[i]["item"];
                session.ItemNames.TryGetValue(id, out var name);
                queue.Enqueue(new ItemInfo { ItemId = id, ItemName = name });
                handlers?.Invoke(this);
            }
        }
    }
}

public class LocationCheckHelper
{
    private readonly ArchipelagoSession session;
    private readonly List<long> checkedList = new List<long>();

    internal LocationCheckHelper(ArchipelagoSession session)
    {
        this.session = session;
    }

    // A copy taken under the lock, as RoomUpdate grows the list on the receive thread while the game reads it.
    public ReadOnlyCollection<long> AllLocationsChecked { get { lock (checkedList) return checkedList.ToList().AsReadOnly(); } }

    /// <summary>
    /// The game argument is ignored and names come from the single data package read at login,
    /// whereas the library looks the name up in the named game's data package.
    /// </summary>
    public long GetLocationIdFromName(string game, string locationName) =>
        session.LocationIds.TryGetValue(locationName, out var id) ? id : -1;

    /// <summary>
    /// Here too the game argument is ignored, while the library uses it to choose which game's
    /// names to search.
    /// </summary>
    public string GetLocationNameFromId(long locationId, string game = null) =>
        session.LocationNames.TryGetValue(locationId, out var name) ? name : null;

    public Task CompleteLocationChecksAsync(params long[] ids)
    {
        Add(ids.Where(session.LocationNames.ContainsKey));
        return session.Socket.SendAsync(new JObject { ["cmd"] = "LocationChecks", ["locations"] = new JArray(ids) });
    }

    internal void Add(IEnumerable<long> ids)
    {
        lock (checkedList)
            foreach (var id in ids)
                if (!checkedList.Contains(id)) checkedList.Add(id);
    }
}

public class PlayersHelper
{
    /// <summary>
    /// Aliases are filled only from the Connected packet at login, whereas the library also
    /// refreshes them when a RoomUpdate carries players, so a later alias change is not seen here.
    /// </summary>
    internal readonly Dictionary<int, string> Aliases = new Dictionary<int, string>();

    public string GetPlayerAlias(int slot) => Aliases.TryGetValue(slot, out var alias) ? alias : null;
}

public class RoomStateHelper
{
    public string Seed { get; internal set; }
}
