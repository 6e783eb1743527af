/*
 * Drives the connect window through the test server: every Harmony patch of the plugin must be
 * applied, a login stores slot data and opens a save named after the seed, failed logins show
 * their errors in red, a disconnect or lost server offers Connect again, and Start is refused
 * until a session exists.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using UnityEngine;
using Xunit;

public class ConnectionTests : GameTest
{
    [Fact]
    public void PluginLoadsWithEveryPatchApplied()
    {
        // Counts the Prefix and Postfix methods on the plugin's patch classes and compares them
        // with those registered under the owner ap.patch, so a patch applied twice or not at all
        // changes one sum.
        var patches = typeof(Plugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Any())
            .Sum(t => AccessTools.GetDeclaredMethods(t).Count(m => m.Name is "Prefix" or "Postfix"));
        var applied = Harmony.GetAllPatchedMethods().Select(Harmony.GetPatchInfo)
            .Sum(p => p.Prefixes.Concat(p.Postfixes).Count(x => x.owner == "ap.patch"));
        Assert.Equal(patches, applied);
        Assert.Contains("== Archipelago Connect ==", Actions.Window());
    }

    [Fact]
    public void ConnectLogsInStoresSlotDataAndOpensTheSeedsSave()
    {
        StartServer();
        var window = Connect();
        Assert.Contains("Successfully connected to Archipelago (green)", window);
        Assert.Contains("<Disconnect>", Actions.Window());
        Assert.Equal(2, SlotData.DeathlinkAmnesty);
        // The save sits under the test root in ArchipelagoSaves, named after the seed the manager
        // reports.
        Assert.True(File.Exists(Path.Combine(PluginFixture.Root, "ArchipelagoSaves", $"IAYBSave_{ArchipelagoManager.Seed}.sav")));
        UntilLogged("login: Player1");
        // Seven levels are unlocked once the seed's starting items arrive.
        Until(() => ProgressTracker.UnlockedCount == 7);
    }

    [Fact]
    public void ConnectErrorsAreShown()
    {
        // The server wants a password, so both a wrong slot and a wrong password fail before the
        // right one succeeds.
        StartServer(seed => seed.Password = "secret");
        Assert.Contains("Could not connect to Archipelago (red)", Connect(slot: "Nobody", password: "secret"));
        Assert.Contains("Could not connect to Archipelago (red)", Connect(password: "wrong"));
        Assert.Contains("Successfully connected", Connect(password: "secret"));
        Actions.Click("Disconnect");
        Server.Dispose();
        // With the server gone the connect fails, a host that cannot be parsed gives an Error
        // line, and a blank slot is refused before any connection is tried.
        Assert.Contains("Could not connect to Archipelago (red)", Connect());
        Assert.Contains("Error: ", Connect(host: "bad host:x"));
        Assert.Contains("Host and slot name are required. (red)", Connect(slot: " "));
        Assert.False(ArchipelagoManager.IsConnected);
        Assert.True(File.Exists(Path.Combine(PluginFixture.Root, "ArchipelagoSaves", "IAYBSave_Dummy.sav")));
    }

    [Fact]
    public void DisconnectAndServerLossOfferConnectAgain()
    {
        StartServer();
        Connect();
        var window = Actions.Click("Disconnect");
        Assert.Contains("Disconnected from Archipelago (red)", window);
        Assert.Contains("<Connect>", window);
        Connect();
        Server.Dispose();
        // The lost server must be noticed without any click, which Until waits for frame by frame.
        Until(() => Actions.Window().Contains("Lost connection to Archipelago"));
        Assert.Contains("<Connect>", Actions.Window());
    }

    [Fact]
    public void StartIsRefusedUntilConnectedThenGoesToLevelSelect()
    {
        Assert.Contains("You have to connect to an Archipelago session before staring the game.", Actions.Start());
        Login();
        Assert.Equal("Now in LevelSelect.", Actions.Start());
        // Level select shows no connect window; returning to the title brings it back.
        Assert.Equal("(no window)", Actions.Window());
        Assert.Contains("== Archipelago Connect ==", Actions.Title());
    }
}
