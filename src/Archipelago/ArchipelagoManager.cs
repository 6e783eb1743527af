/*
 * Owns the single multiworld session and the connection state that other code reads through static
 * fields. Connect logs in and, on success, stores slot data, slot number, seed and checked
 * locations, then wires listeners. Received items are drained into ArchipelagoItemHandler, and
 * DeathLink messages only raise a HealthManager flag. SendCheck and SendGoalCompletion do nothing
 * while Session is null. A socket close that Disconnect did not start is reported through
 * OnUnexpectedDisconnect.
 */
using System;
using System.Linq;
using Archipelago;
using Archipelago.MultiClient.Net;
using Archipelago.MultiClient.Net.BounceFeatures.DeathLink;
using Archipelago.MultiClient.Net.Enums;
using Archipelago.MultiClient.Net.Helpers;
using Archipelago.MultiClient.Net.Packets;
using IAmYourBeastArchipelago.Core;

namespace IAmYourBeastArchipelago.Archipelago;

public static class ArchipelagoManager
{
    public static ArchipelagoSession Session;
    public static bool IsConnected;
    public static string Seed;
    public static int SlotNumber;
    internal static DeathLinkService DeathLinkService;
    private const string GameName = "IAmYourBeast";

    /// <summary>
    /// Set by Disconnect and cleared by Connect, so OnSocketClosed can tell a requested close from
    /// a dropped one.
    /// </summary>
    private static bool manualDisconnect;
    
    public static event Action<string> OnUnexpectedDisconnect;

    public static void Connect(string host, string slot, string password = null)
    {
        manualDisconnect = false;
        Session = ArchipelagoSessionFactory.CreateSession(host, 38281);
        var result = Session.TryConnectAndLogin(
            GameName,
            slot,
            ItemsHandlingFlags.AllItems,
            new Version(0, 6, 7),
            requestSlotData: true,
            password: password
        );
        // A LoginFailure changes nothing here: IsConnected keeps its previous value and Session
        // still holds the session that failed.
        switch (result)
        {
            case LoginFailure failure:
                break;
            case LoginSuccessful success:
                IsConnected = true;
                // Order matters. Slot data must be stored before InitializeListeners reads
                // DeathLinkEnabled, and the DeathLink service must exist before it is subscribed
                // to.
                SlotData.SetSlotData(success.SlotData);
                SlotNumber = success.Slot;
                DeathLinkService = DeathLinkProvider.CreateDeathLinkService(Session);
                Seed = Session.RoomState.Seed;
                ProgressTracker.SetAllLocationsChecked(Session.Locations.AllLocationsChecked);
                InitializeListeners();
                break;
        }
    }

    public static void Disconnect()
    {
        manualDisconnect = true;
        if (Session != null)
        {
            // Unsubscribing before closing keeps this intentional close from reaching
            // OnSocketClosed.
            Session.Socket.SocketClosed -= OnSocketClosed;
            Session.Socket.DisconnectAsync();
            Session = null;
        }

        IsConnected = false;
    }

    public static void SendCheck(string name)
    {
        if (Session == null) return;
        var id = Session.Locations.GetLocationIdFromName(GameName, name);
        Session.Locations.CompleteLocationChecksAsync(id);
    }

    public static void InitializeListeners()
    {
        if (Session == null) return;
        Session.Items.ItemReceived += OnItemReceived;
        Session.Socket.SocketClosed += OnSocketClosed;

        if (SlotData.DeathLinkEnabled)
        {
            DeathLinkService.OnDeathLinkReceived += OnDeathLink;
            DeathLinkService.EnableDeathLink();
        }
    }

    private static void OnSocketClosed(string reason)
    {
        Plugin.Log.LogWarning($"OnSocketClosed fired: {reason}");
        IsConnected = false;
        if (!manualDisconnect)
        {
            OnUnexpectedDisconnect?.Invoke(reason);
        }
    }

    private static void OnItemReceived(ReceivedItemsHelper helper)
    {
        // Drains every queued item in one call. The long item ID is narrowed to int for the band
        // checks in HandleItem.
        while (helper.Any())
        {
            var item = helper.DequeueItem();
            ArchipelagoItemHandler.HandleItem(item.ItemName, (int)item.ItemId);
        }
    }

    private static void OnDeathLink(DeathLink deathLink)
    {
        HealthManager.pendingDeathLinkKill = true;
    }

    public static void SendGoalCompletion()
    {
        if (Session == null)
        {
            return;
        }

        var statusUpdatePacket = new StatusUpdatePacket
        {
            Status = ArchipelagoClientState.ClientGoal
        };
        Session.Socket.SendPacketAsync(statusUpdatePacket);
    }

    public static string ArchipelagoIdToName(long id)
    {
        return Session.Locations.GetLocationNameFromId(id, GameName);
    }

    public static bool IsLocationChecked(string name)
    {
        if (Session == null) return false;
        long id;
        try
        {
            id = Session.Locations.GetLocationIdFromName(GameName, name);
        }
        catch
        {
            return false;
        }

        // An unknown name counts as unchecked, whether the lookup throws or returns a negative ID.
        if (id < 0) return false;
        return Session.Locations.AllLocationsChecked != null && Session.Locations.AllLocationsChecked.Contains(id);
    }
}
