// Stand-in for the multiworld client library: death link bounce feature.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Archipelago.MultiClient.Net.BounceFeatures.DeathLink;

public class DeathLink
{
    public DeathLink(string sourcePlayer, string cause = null)
    {
        Source = sourcePlayer;
        Cause = cause;
        Timestamp = DateTime.UtcNow;
    }

    public string Source { get; }
    public string Cause { get; }
    public DateTime Timestamp { get; internal set; }
}

public delegate void DeathLinkReceivedHandler(DeathLink deathLink);

public class DeathLinkService
{
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    private readonly ArchipelagoSession session;

    internal DeathLinkService(ArchipelagoSession session)
    {
        this.session = session;
        // Every DeathLink Bounced packet is passed on here, while the library skips the death link
        // this service itself last sent, which the server bounces back to its sender too.
        session.Bounced += packet =>
        {
            if (packet["tags"]?.Any(t => (string)t == "DeathLink") != true) return;
            var data = packet["data"] ?? new JObject();
            var deathLink = new DeathLink((string)data["source"], (string)data["cause"]);
            if (data["time"] != null) deathLink.Timestamp = Epoch.AddSeconds((double)data["time"]);
            OnDeathLinkReceived?.Invoke(deathLink);
        };
    }

    public event DeathLinkReceivedHandler OnDeathLinkReceived;

    public void EnableDeathLink()
    {
        if (!session.Tags.Contains("DeathLink")) session.Tags.Add("DeathLink");
        _ = session.Socket.SendAsync(new JObject { ["cmd"] = "ConnectUpdate", ["tags"] = new JArray(session.Tags) });
    }

    public void SendDeathLink(DeathLink deathLink)
    {
        _ = session.Socket.SendAsync(new JObject
        {
            ["cmd"] = "Bounce", ["tags"] = new JArray("DeathLink"),
            ["data"] = new JObject
            {
                ["time"] = (deathLink.Timestamp.ToUniversalTime() - Epoch).TotalSeconds,
                ["cause"] = deathLink.Cause, ["source"] = deathLink.Source,
            },
        });
    }
}

public static class DeathLinkProvider
{
    public static DeathLinkService CreateDeathLinkService(ArchipelagoSession session) => new DeathLinkService(session);
}
