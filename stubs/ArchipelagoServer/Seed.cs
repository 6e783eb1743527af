// Stand-in for the multiworld server: the generated seed (one slot) it serves, read from seed.json.
using Newtonsoft.Json;

namespace ArchipelagoServer;

public class Seed
{
    [JsonProperty("seed_name")] public string SeedName;
    [JsonProperty("game")] public string Game;
    [JsonProperty("slot")] public string Slot;
    [JsonProperty("password")] public string Password;
    [JsonProperty("slot_data")] public Dictionary<string, object> SlotData;
    [JsonProperty("items")] public Dictionary<string, long> Items;
    [JsonProperty("locations")] public Dictionary<string, long> Locations;
    [JsonProperty("starting_items")] public List<string> StartingItems;
    [JsonProperty("placements")] public Dictionary<string, string> Placements;

    /// <summary>
    /// The real Archipelago server reads compressed multi-slot data from its generator, not JSON.
    /// </summary>
    public static Seed Load(string path) => JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path));
}
