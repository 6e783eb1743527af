// Stand-in for the multiworld client library: enums, item model, packets and login results.
using System.Collections.Generic;
using Archipelago.MultiClient.Net.Enums;
using Newtonsoft.Json;

namespace Archipelago.MultiClient.Net.Enums
{
    [System.Flags] public enum ItemsHandlingFlags { AllItems = 7 }
    public enum ArchipelagoClientState { ClientGoal = 30 }
}

namespace Archipelago.MultiClient.Net.Models
{
    /// <summary>
    /// Unlike the library's ItemInfo, which also gives the location, sending player and flags, this
    /// keeps only the item's name and id.
    /// </summary>
    public class ItemInfo
    {
        public string ItemName { get; internal set; }
        public long ItemId { get; internal set; }
    }
}

namespace Archipelago.MultiClient.Net.Packets
{
    public abstract class ArchipelagoPacketBase { [JsonProperty("cmd")] public abstract string Command { get; } }

    public class StatusUpdatePacket : ArchipelagoPacketBase
    {
        public override string Command => "StatusUpdate";
        [JsonProperty("status")] public ArchipelagoClientState Status { get; set; }
    }
}

namespace Archipelago.MultiClient.Net
{
    public abstract class LoginResult { }

    public class LoginSuccessful : LoginResult
    {
        public int Slot { get; internal set; }
        public Dictionary<string, object> SlotData { get; internal set; }
    }

    public class LoginFailure : LoginResult
    {
        public LoginFailure(params string[] errors) { Errors = errors; }
        public string[] Errors { get; }
    }
}
