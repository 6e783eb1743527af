using System;
using System.IO;
using System.Linq;
using System.Threading;
using ArchipelagoServer;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using IAmYourBeastArchipelago.Patches;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads the plug-in once, as the loader does, with the game's data under a folder of its own.</summary>
public sealed class PluginFixture
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "iayb-tests-" + Guid.NewGuid().ToString("N"));

    public PluginFixture()
    {
        Application.persistentDataPath = Path.Combine(Root, "data");
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<PluginFixture> { }

/// <summary>Each test boots the game afresh with the plug-in's statics reset, and may start its own server.</summary>
[Collection("game")]
public abstract class GameTest : IDisposable
{
    protected Server Server;
    protected int Port;

    protected GameTest()
    {
        ArchipelagoManager.Disconnect();
        SlotData.SetSlotData(null);
        ProgressTracker.unlockedLevels.Clear();
        ProgressTracker.levelStates.Clear();
        foreach (var name in WeaponTracker.isWeaponUnlocked.Keys.ToList()) WeaponTracker.isWeaponUnlocked[name] = name == "Tree Bark";
        HealthManager.deathCount = 0;
        HealthManager.pendingDeathLinkKill = HealthManager.isDeathLinkDeath = false;
        ToggleActiveLevels.disableLevels = false;
        AirStrikePatches.SetAirStrikeEnabled(false);
        ArchipelagoTrapManager.ResetTraps();
        Actions.Boot();
        // Lets a bleed coroutine left by an earlier test see that its player is gone.
        Host.RunSeconds(10.5f);
    }

    public void Dispose()
    {
        ArchipelagoManager.Disconnect();
        Server?.Dispose();
    }

    protected static Seed LoadSeed() => Seed.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

    /// <summary>A new seed name each time unless given, so each test has a save file of its own.</summary>
    protected void StartServer(Action<Seed> change = null, string seedName = null)
    {
        var seed = LoadSeed();
        seed.SeedName = seedName ?? Guid.NewGuid().ToString("N");
        change?.Invoke(seed);
        Server = new Server(seed);
        Port = Server.Start();
    }

    protected string Connect(string host = null, string slot = "Player1", string password = "")
    {
        Actions.Type("Host:Port " + (host ?? $"127.0.0.1:{Port}"));
        Actions.Type("Slot Name " + slot);
        Actions.Type("Password (optional) " + password);
        return Actions.Click("Connect");
    }

    /// <summary>Starts a server, logs in and waits for the starting items.</summary>
    protected void Login(Action<Seed> change = null, string seedName = null)
    {
        StartServer(change, seedName);
        Assert.Contains("Successfully connected to Archipelago", Connect());
        Until(() => ProgressTracker.IsUnlocked(new ProgressTracker.LevelKey("Main", 1)));
    }

    /// <summary>Logs in and plays a level, starting at level select.</summary>
    protected string LoginAndPlay(string level = "Story 1", Action<Seed> change = null)
    {
        Login(change);
        Assert.Equal("Now in LevelSelect.", Actions.Start());
        return Actions.Play(level);
    }

    /// <summary>Waits for what another thread does, running frames meanwhile when asked.</summary>
    protected static void Until(Func<bool> condition, bool frames = true)
    {
        for (int i = 0; i < 500 && !condition(); i++)
        {
            Thread.Sleep(10);
            if (frames) Host.RunFrame();
        }
        Assert.True(condition());
    }

    protected void UntilLogged(string line) => Until(() => Server.LogLines().Contains(line), frames: false);

    protected int Logged(string line) => Server.LogLines().Count(l => l == line);

    /// <summary>Gives items from the server and waits until the game has handled them: items are handled
    /// in order, so a level item given last shows when they all have been.</summary>
    protected void GiveAll(params string[] items)
    {
        foreach (var item in items) Server.Give(item);
        Give("Support Group Level 9", () => ProgressTracker.IsUnlocked(new ProgressTracker.LevelKey("PostLaunchPack1", 9)));
        ProgressTracker.unlockedLevels.Remove(new ProgressTracker.LevelKey("PostLaunchPack1", 9));
    }

    /// <summary>Gives an item from the server and waits until the game has handled it.</summary>
    protected void Give(string item, Func<bool> handled)
    {
        Server.Give(item);
        Until(handled, frames: false);
    }
}
