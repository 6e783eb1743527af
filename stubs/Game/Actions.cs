// Stand-in for the game's scenes and for its player: what each scene holds (the engine stand-in has no
// scene files), and one public static method per thing a player does, each returning what the player
// would see. The example and the tests both play through these.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Actions
{
    public const string StartScreen = "Start Screen", LevelSelectScene = "Scenes/UI/Menus/LevelSelect";
    static readonly string[] Weapons = { "Tree Bark", "Combat Knife", "Pistol", "Shotgun", "Assault Rifle", "Sniper Rifle", "RPG" };
    static readonly string[] EquipmentNames = { "Bear Trap", "Claymore", "Riot Shield" };

    static GameManager Game => GameManager.instance;
    static LevelController Level => Game.levelController;
    static Player PlayerInLevel => Level != null && Game.player != null ? Game.player : null;
    const string NotInLevel = "You are not in a level.";

    /// <summary>Starts the game afresh at the start screen, loading the save.</summary>
    public static string Boot()
    {
        if (GameManager.instance != null) Object.Destroy(GameManager.instance.gameObject);
        var go = new GameObject("GameManager");
        Object.DontDestroyOnLoad(go);
        GameManager.instance = go.AddComponent<GameManager>();
        SceneManager.sceneBuilder = Build;
        Game.saveManager.InitializeSaveFiles();
        SceneManager.LoadScene(StartScreen);
        Host.RunFrame();
        return Window();
    }

    static void Build(Scene scene)
    {
        if (scene.name == StartScreen)
        {
            new GameObject("Start Screen").AddComponent<UIStartScreenRoot>();
            new GameObject("Fade").AddComponent<UISceneTransitionFade>();
        }
        else if (scene.name == "LevelSelect") BuildLevelSelect();
        else if (Game.levelToLoad != null && scene.name == Game.levelToLoad.sceneName && scene.name != GameData.CreditsScene)
            BuildLevel(Game.levelToLoad);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static void BuildLevelSelect()
    {
        var root = new GameObject("Level Select").AddComponent<UILevelSelectionRoot>();
        var toggle = Child(Child(root.gameObject, "Buttons"), "Toggle Cutscenes");
        toggle.AddComponent<UnityEngine.UI.Button>();
        var text = toggle.AddComponent<FleeceTextSetter>();
        text.text = text.localized = "Toggle Cutscenes";
        root.toggleCutsceneButton = toggle;
        root.buttonList = Child(root.gameObject, "Level Buttons").AddComponent<UILevelSelectButtonList>();
        foreach (var collection in GameData.Collections)
        {
            var slide = Child(root.gameObject, collection.GetDisplayName()).AddComponent<UILevelSelectCategorySlide>();
            slide.collection = collection;
            slide.lockedAnchor = Child(slide.gameObject, "Locked");
            slide.lockedText = Child(slide.lockedAnchor, "Locked Text").AddComponent<UnityEngine.UI.Text>();
            slide.unlockedAnchor = Child(slide.gameObject, "Unlocked");
            root.slides.Add(slide);
        }
        new GameObject("Hints").AddComponent<UIHintDisplay>();
    }

    static void BuildLevel(LevelInformation info)
    {
        var data = Game.progressManager.GetLevelData(info);
        var level = new GameObject("Level");
        level.AddComponent<AirStrikeController>();
        level.AddComponent<PlayerSpawner>();
        Game.levelController = level.AddComponent<LevelController>();
        Game.levelController.GetInformationSetter().information = info;
        new GameObject("HUD").AddComponent<HUDInteractionPrompt>();
        int count = GameData.PickupCount(info);
        // Limbo's pickups lie stage by stage; only the first stage is active at the start.
        var stages = info.sceneName == GameData.LimboScene
            ? Enumerable.Range(1, 3).Select(i => Child(Child(new GameObject($"STAGE #{i}"), "[GAMEPLAY]"), "---(Pickups)---")).ToArray()
            : new[] { new GameObject("Pickups") };
        for (int i = 0; i < count; i++)
        {
            var pickup = Child(stages[i * stages.Length / count], $"Health Pickup {i + 1}").AddComponent<PlayerHealthPickup>();
            pickup.healthType = i % 2 == 0 ? PlayerHealthManager.HealthType.BODY : PlayerHealthManager.HealthType.HEAD;
            pickup.gpsIconPrefab = GameData.HealthIconPrefab;
        }
        foreach (var stage in stages.Skip(1)) stage.transform.parent.parent.gameObject.SetActive(false);
        foreach (var weapon in Weapons) new GameObject(weapon).AddComponent<WeaponPickup>().displayName = weapon;
        foreach (var item in EquipmentNames) new GameObject(item).AddComponent<Equipment.EquipmentPickup>().promptDescription = item;
        if (data.GetCurrentBonusObjectiveIndex() == -1) data.IncreaseCurrentBonusObjective();
        Game.levelController.StartLevelIntro();
    }

    public static string Frames(string count = "1")
    {
        for (int i = int.Parse(count); i > 0; i--) Host.RunFrame();
        return $"{count} frame(s) pass.";
    }

    public static string Seconds(string seconds)
    {
        Host.RunSeconds(float.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture));
        return $"{seconds} second(s) pass.";
    }

    /// <summary>What the last frame's windows showed.</summary>
    public static string Window() => GUI.LastFrame.Count == 0 ? "(no window)" : string.Join("\n", GUI.LastFrame);

    /// <summary>Types into the field under a label: "Slot Name Player1".</summary>
    public static string Type(string labelAndText)
    {
        var label = GUI.LastFrame.Where(l => !l.StartsWith(" ") && labelAndText.StartsWith(l)).OrderByDescending(l => l.Length).FirstOrDefault();
        if (label == null) return "No field under that label.";
        GUI.Type(label, labelAndText.Substring(label.Length).Trim());
        Host.RunFrame();
        return Window();
    }

    /// <summary>Clicks a shown button of the level select, or a window's button.</summary>
    public static string Click(string text)
    {
        var button = Object.FindObjectsOfType<FleeceTextSetter>().FirstOrDefault(t => t.text == text)?.GetComponent<UnityEngine.UI.Button>();
        if (button != null)
        {
            button.onClick.Invoke();
            return LevelSelect();
        }
        GUI.Click(text);
        // The window drawn after the click's frame shows what the click changed.
        Host.RunFrame();
        Host.RunFrame();
        return Window();
    }

    public static string Start()
    {
        var root = Object.FindObjectOfType<UIStartScreenRoot>();
        if (root == null) return "You are not on the start screen.";
        root.StartGame();
        Host.RunSeconds(1);
        return SceneManager.GetActiveScene().name == "Start Screen" ? Window() : $"Now in {SceneManager.GetActiveScene().name}.";
    }

    static UILevelSelectionRoot LevelSelectRoot => Object.FindObjectOfType<UILevelSelectionRoot>();

    public static string LevelSelect()
    {
        var root = LevelSelectRoot;
        if (root == null) return "You are not in level select.";
        var buttons = Object.FindObjectsOfType<FleeceTextSetter>().Select(t => t.text);
        return root.mode == UILevelSelectionRoot.Mode.CATEGORIES
            ? $"Choose a category.\nButtons: {string.Join(", ", buttons)}"
            : $"{root.category.GetDisplayName()}:\n  {string.Join("\n  ", root.GetButtonList().navigation)}\nButtons: {string.Join(", ", buttons)}";
    }

    public static string Category(string name)
    {
        var root = LevelSelectRoot;
        if (root == null) return "You are not in level select.";
        if (!root.Choose(name)) return $"{name} can't be chosen.";
        Host.RunFrame();
        return LevelSelect();
    }

    public static string Slides()
    {
        var root = LevelSelectRoot;
        if (root == null) return "You are not in level select.";
        foreach (var slide in root.slides) slide.RefreshValues();
        return string.Join("\n", root.slides);
    }

    /// <summary>Plays an open level: "Story 2".</summary>
    public static string Play(string collectionAndId)
    {
        var cut = collectionAndId.LastIndexOf(' ');
        var info = GameData.Collections.FirstOrDefault(c => c.GetDisplayName() == collectionAndId.Substring(0, Math.Max(cut, 0)))
            ?.GetAllLevels().FirstOrDefault(l => l.id.ToString() == collectionAndId.Substring(cut + 1));
        if (info == null) return "No such level.";
        if (!info.IsUnlocked()) return $"{info.GetDisplayName(true)} is locked.";
        Game.progressManager.GetLevelData(info).SetLevelAttempted();
        Game.levelToLoad = info;
        SceneManager.LoadScene(info.sceneName);
        Host.RunFrame();
        return PlayerInLevel == null ? $"Now in {SceneManager.GetActiveScene().name}." : $"You play {info.displayName}.\n{Player()}";
    }

    /// <summary>Completes the level with a grade from 0 (D) to 4 (S).</summary>
    public static string Complete(string grade)
    {
        if (PlayerInLevel == null) return NotInLevel;
        Level.CompleteLevel(int.Parse(grade));
        Host.RunFrame();
        return $"Level complete, grade {"DCBAS"[Math.Min(4, Math.Max(0, int.Parse(grade)))]}.";
    }

    static Progress.LevelData LevelData => Game.progressManager.GetLevelData(Level.GetInformationSetter().GetInformation());

    public static string Snowman()
    {
        if (PlayerInLevel == null) return NotInLevel;
        LevelData.SetSnowmanDestroyed();
        return "The snowman is destroyed.";
    }

    public static string Bonus()
    {
        if (PlayerInLevel == null) return NotInLevel;
        if (LevelData.GetCurrentBonusObjectiveIndex() >= 3) return "Every bonus objective is done.";
        LevelData.IncreaseCurrentBonusObjective();
        return $"Bonus objective {LevelData.GetCurrentBonusObjectiveIndex()} done.";
    }

    static PlayerHealthPickup[] HealthPickups => Resources.FindObjectsOfTypeAll<PlayerHealthPickup>()
        .Where(p => p.gameObject.scene.IsValid() && p.gameObject.scene.name == SceneManager.GetActiveScene().name).ToArray();

    /// <summary>Uses health pickup N, counted from 1 as Pickups lists them.</summary>
    public static string Use(string number)
    {
        if (PlayerInLevel == null) return NotInLevel;
        var pickups = HealthPickups;
        if (!int.TryParse(number, out var n) || n < 1 || n > pickups.Length || !pickups[n - 1].gameObject.activeSelf) return "No such pickup.";
        pickups[n - 1].Use();
        return $"You use pickup {n}.\n{Player()}";
    }

    public static string Pickups()
    {
        if (Level == null) return NotInLevel;
        return string.Join("\n", HealthPickups.Select((p, i) => $"{i + 1}. {p.GetPrompt()}: highlight {p.highlights[0].shown}, " +
            $"{(p.gpsIcon == null ? "no icon" : p.gpsIcon.ToString())}{(p.gameObject.activeSelf ? "" : ", used")}{(p.gameObject.activeInHierarchy || !p.gameObject.activeSelf ? "" : ", stage not reached")}"));
    }

    public static string Die()
    {
        if (PlayerInLevel == null) return NotInLevel;
        Game.player.GetHealthManager().Damage(999f, false, false);
        return $"You die. The level is {Level.GetLevelState()}.";
    }

    /// <summary>Looks at a weapon or equipment pickup by name and tries to pick it up.</summary>
    public static string Try(string name)
    {
        if (PlayerInLevel == null) return NotInLevel;
        var pickup = Resources.FindObjectsOfTypeAll<PlayerInteractable>()
            .FirstOrDefault(p => p.gameObject.activeInHierarchy && !(p is PlayerHealthPickup) && p.GetPrompt() == name && SceneManager.GetActiveScene().name == p.gameObject.scene.name);
        if (pickup == null) return $"There is no {name} here.";
        var prompt = Object.FindObjectOfType<HUDInteractionPrompt>();
        prompt.RefreshHighlight(pickup);
        var weapon = pickup as WeaponPickup;
        var equipment = pickup as Equipment.EquipmentPickup;
        weapon?.SetHighlighted(true);
        var highlight = (weapon?.highlightRenderers ?? equipment.highlightRenderers)[0].shown;
        if (weapon != null) weapon.Use(); else equipment.Use();
        var taken = !pickup.gameObject.activeSelf;
        return $"Prompt: {(prompt.text == "" ? "(none)" : prompt.text)}; highlight {highlight}; {(pickup.gpsIcon == null ? "no icon" : "on the minimap")}.\n" +
            (taken ? $"You pick up the {name}." : $"You can't pick up the {name}.");
    }

    public static string Kick()
    {
        if (PlayerInLevel == null) return NotInLevel;
        return Game.player.GetMovementScript().CanKick() ? "You kick." : "You can't kick.";
    }

    public static string Player()
    {
        if (PlayerInLevel == null) return NotInLevel;
        var strikes = Level.GetAirStrikeController();
        return $"{Game.player}\nLevel {Level.GetLevelState()}; air strikes {(strikes.IsEnabled() ? "enabled" : "off")}" +
            $"{(strikes.IsTimerRunning() ? ", timer running" : "")}, {strikes.strikes} spawned";
    }

    public static string Hint() => Object.FindObjectOfType<UIHintDisplay>()?.text ?? "No hint is shown here.";

    public static string Credits()
    {
        SceneManager.LoadScene("Scenes/Special/" + GameData.CreditsScene);
        Host.RunFrame();
        return "The credits roll.";
    }

    /// <summary>Back to level select.</summary>
    public static string Menu()
    {
        SceneManager.LoadScene(LevelSelectScene);
        Host.RunFrame();
        return LevelSelect();
    }

    /// <summary>Back to the start screen.</summary>
    public static string Title()
    {
        SceneManager.LoadScene(StartScreen);
        Host.RunFrame();
        return Window();
    }
}
