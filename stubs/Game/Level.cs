// Stand-in for the game's own types (Assembly-CSharp) in a level: the level controller, the player and
// its parts, pickups, highlights and the HUD. Plain behaviour, enough for the plug-in's jobs to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class LevelController : MonoBehaviour
{
    public enum LevelState { INTRO, ACTIVE, COMPLETE, FAILED }
    LevelState state = LevelState.INTRO;
    readonly LevelInformationSetter informationSetter = new LevelInformationSetter();

    public LevelInformationSetter GetInformationSetter() => informationSetter;
    public LevelState GetLevelState() => state;
    public AirStrikeController GetAirStrikeController() => GetComponent<AirStrikeController>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartLevelIntro() => state = LevelState.INTRO;

    private void Start()
    {
        GetComponent<PlayerSpawner>().Spawn();
        state = LevelState.ACTIVE;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FailLevel() => state = LevelState.FAILED;

    /// <summary>Records the grade and completion, then shows the level-complete screen.</summary>
    public void CompleteLevel(int grade)
    {
        var data = GameManager.instance.progressManager.GetLevelData(informationSetter.GetInformation());
        data.SetCurrentGrade(grade);
        data.SetLevelCompleted();
        state = LevelState.COMPLETE;
        new GameObject("Level Complete").AddComponent<UILevelCompleteTimeScoreBar>();
    }
}

public class LevelInformationSetter
{
    public LevelInformation information;
    public LevelInformation GetInformation() => information;
}

public class AirStrikeController : MonoBehaviour
{
    const float SpawnInterval = 3f;
    public int strikes;
    bool timerRunning;
    float timer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() { timerRunning = false; timer = SpawnInterval; }

    /// <summary>The stand-in's levels have no air strike waves of their own.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEnabled() => false;

    public void StartSpawnTimer() { timerRunning = true; timer = SpawnInterval; }

    public bool IsTimerRunning() => timerRunning;

    private void Update()
    {
        if (!timerRunning) return;
        if (!IsEnabled()) { timerRunning = false; return; }
        if ((timer -= Time.deltaTime) > 0) return;
        Spawn();
        timer = SpawnInterval;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn() => strikes++;
}

public class PlayerSpawner : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Spawn()
    {
        var go = new GameObject("Player");
        go.AddComponent<PlayerHealthManager>();
        go.AddComponent<PlayerMovement>();
        go.AddComponent<PlayerImmobilizer>();
        go.AddComponent<PlayerArmManager>();
        GameManager.instance.player = go.AddComponent<Player>();
    }
}

public class Player : MonoBehaviour
{
    public bool superStrength;
    public PlayerHealthManager GetHealthManager() => GetComponent<PlayerHealthManager>();
    public PlayerMovement GetMovementScript() => GetComponent<PlayerMovement>();
    public PlayerImmobilizer GetImmobilizer() => GetComponent<PlayerImmobilizer>();
    public PlayerArmManager GetArmScript() => GetComponent<PlayerArmManager>();
    public Vector3 GetPosition() => new Vector3();
    public void SetSuperStrength(bool on) => superStrength = on;

    public override string ToString()
    {
        var h = GetHealthManager(); var m = GetMovementScript(); var arm = GetArmScript();
        return $"Health {h.Get(PlayerHealthManager.HealthType.BODY):0.##}/{PlayerHealthManager.MaxHealth}, armor {h.Get(PlayerHealthManager.HealthType.HEAD):0.##}/{PlayerHealthManager.MaxArmor}" +
            $", slow regen {h.slowRegen:0.##}{(h.IsDead() ? ", dead" : "")}{(h.IsBleeding() ? ", bleeding" : "")} (bleeds {h.bleeds})" +
            $"{(superStrength ? ", super strength" : "")}{(GetImmobilizer().IsImmobilized() ? ", immobilized" : "")}" +
            $"{(m.lockOnTime > 0 ? ", locked on" : "")}{(m.sprinting ? ", sprinting" : "")}" +
            $"\nWeapon: {(arm.IsWeaponEquipped() ? arm.GetEquippedWeapon().GetDisplayName() + (arm.GetEquippedWeapon().limitedUse ? " (limited use)" : "") : "none")}" +
            $"{(arm.equipment != null ? ", equipment: " + arm.equipment.GetPromptDescription() : "")}{(arm.tossed != null ? ", tossed: " + arm.tossed : "")}";
    }
}

public class PlayerHealthManager : MonoBehaviour
{
    public enum HealthType { BODY, HEAD, Health = BODY, Armor = HEAD }
    public const float MaxHealth = 4f, MaxArmor = 2f, RegenPerSecond = 0.5f, BleedSeconds = 5f, BleedPerSecond = 0.1f;
    readonly Dictionary<HealthType, float> health = new Dictionary<HealthType, float> { [HealthType.BODY] = 2f, [HealthType.HEAD] = 0f };
    public float slowRegen;
    public int bleeds;
    float bleedLeft;
    bool dead;

    public float Get(HealthType type) => health[type];
    public bool IsDead() => dead;
    public bool IsBleeding() => bleedLeft > 0;

    public void IncreaseHealth(HealthType type, float amount, bool playEffect) =>
        health[type] = Math.Min(type == HealthType.BODY ? MaxHealth : MaxArmor, health[type] + amount);

    public void AddToSlowHealthRegen(float amount) => slowRegen += amount;

    /// <summary>Armor takes the damage first; at no health the player dies and the level fails.</summary>
    public void Damage(float amount, bool doNothing, bool healIfDead)
    {
        if (dead) return;
        var toArmor = Math.Min(amount, health[HealthType.HEAD]);
        health[HealthType.HEAD] -= toArmor;
        health[HealthType.BODY] -= amount - toArmor;
        if (health[HealthType.BODY] > 0) return;
        health[HealthType.BODY] = 0;
        dead = true;
        GameManager.instance.levelController.FailLevel();
    }

    public void StartBleeding(bool fromTrap)
    {
        bleeds++;
        bleedLeft = BleedSeconds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (dead) return;
        var regen = Math.Min(slowRegen, RegenPerSecond * Time.deltaTime);
        slowRegen -= regen;
        IncreaseHealth(HealthType.BODY, regen, false);
        if (bleedLeft <= 0) return;
        bleedLeft -= Time.deltaTime;
        Damage(BleedPerSecond * Time.deltaTime, true, false);
    }
}

public class PlayerMovement : MonoBehaviour
{
    public float lockOnTime;
    public bool sprinting = true;
    public void TriggerTimedLockOn(Vector3 target, float time, bool keepAiming) => lockOnTime = time;
    public void EndSprint() => sprinting = false;
    public void ResetUprightMovement() => sprinting = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanKick() => !GetComponent<PlayerImmobilizer>().IsImmobilized();

    private void Update() => lockOnTime = Math.Max(0, lockOnTime - Time.deltaTime);
}

public class PlayerImmobilizerSource { public GameObject source; }

public class PlayerImmobilizer : MonoBehaviour
{
    readonly List<PlayerImmobilizerSource> sources = new List<PlayerImmobilizerSource>();
    public bool IsImmobilized() => sources.Count > 0;

    public PlayerImmobilizerSource AddImmobilizer(GameObject source, bool blockMovement, bool blockAiming, bool blockAttacks, bool showEffect)
    {
        var s = new PlayerImmobilizerSource { source = source };
        sources.Add(s);
        return s;
    }

    public void ReduceImmobilizer(PlayerImmobilizerSource source) => sources.Remove(source);
}

public class PlayerArmManager : MonoBehaviour
{
    WeaponPickup equipped;
    public Equipment.EquipmentPickup equipment;
    public string tossed;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EquipWeapon(WeaponPickup pickup)
    {
        equipped = pickup;
        pickup.gameObject.SetActive(false);
    }

    public void EquipEquipment(Equipment.EquipmentPickup pickup)
    {
        equipment = pickup;
        pickup.gameObject.SetActive(false);
    }

    public bool IsWeaponEquipped() => equipped != null;
    public WeaponPickup GetEquippedWeapon() => equipped;

    public void TossWeapon(WeaponPickup weapon)
    {
        equipped = null;
        tossed = weapon.GetDisplayName();
        weapon.gameObject.SetActive(true);
    }
}

public class PlayerInteractable : MonoBehaviour
{
    public HUDGPSIconPickup gpsIcon;
    public virtual string GetPrompt() => name;

    protected void AddGPSIcon()
    {
        var icon = new GameObject("GPS Icon").AddComponent<HUDGPSIconPickup>();
        icon.SetPickup(this);
        gpsIcon = icon.pickup == this ? icon : null;
    }
}

public class PlayerHealthPickup : PlayerInteractable
{
    public PlayerHealthManager.HealthType healthType;
    public float amount = 1f;
    public GameObject gpsIconPrefab;
    public HighlightManager.MaterialHighlight[] highlights = { new HighlightManager.MaterialHighlight() };

    public override string GetPrompt() => healthType == PlayerHealthManager.HealthType.BODY ? "Health Pack" : "Armor";

    private void Start()
    {
        AddGPSIcon();
        foreach (var h in highlights) { h.Initialize(HighlightManager.MaterialHighlight.HighlightType.Default); h.RefreshHighlighted(); }
    }

    /// <summary>Heals and is then gone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Use()
    {
        GameManager.instance.player.GetHealthManager().IncreaseHealth(healthType, amount, true);
        gameObject.SetActive(false);
    }
}

public class WeaponPickup : PlayerInteractable
{
    public string displayName;
    public bool limitedUse;
    public HighlightManager.MaterialHighlight[] highlightRenderers = { new HighlightManager.MaterialHighlight() };

    public string GetDisplayName() => displayName;
    public override string GetPrompt() => displayName;
    public void SetLimitedUse() => limitedUse = true;

    private void Start() => AddGPSIcon();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHighlighted(bool highlighted)
    {
        foreach (var h in highlightRenderers)
        {
            h.Initialize(highlighted ? HighlightManager.MaterialHighlight.HighlightType.Hover : HighlightManager.MaterialHighlight.HighlightType.Default);
            h.RefreshHighlighted();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Use() => GameManager.instance.player.GetArmScript().EquipWeapon(this);
}

namespace Equipment
{
    public class EquipmentPickup : PlayerInteractable
    {
        public string promptDescription;
        public HighlightManager.MaterialHighlight[] highlightRenderers = { new HighlightManager.MaterialHighlight() };

        public string GetPromptDescription() => promptDescription;
        public override string GetPrompt() => promptDescription;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            AddGPSIcon();
            foreach (var h in highlightRenderers) { h.Initialize(HighlightManager.MaterialHighlight.HighlightType.Default); h.RefreshHighlighted(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Use() => GameManager.instance.player.GetArmScript().EquipEquipment(this);
    }
}

public class HighlightManager
{
    public class MaterialHighlight
    {
        public enum HighlightType { Default, Hover, Cyan, Green }
        HighlightType pending;
        public HighlightType shown;
        public void Initialize(HighlightType type) => pending = type;
        public void RefreshHighlighted() => shown = pending;
    }
}

/// <summary>A pickup's icon on the minimap; health pickups show a copy of their icon prefab.</summary>
public class HUDGPSIconPickup : MonoBehaviour
{
    public PlayerInteractable pickup;
    public GameObject icon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetPickup(PlayerInteractable pickup)
    {
        this.pickup = pickup;
        if (pickup is PlayerHealthPickup health && health.gpsIconPrefab != null)
            icon = Instantiate(health.gpsIconPrefab, transform);
    }

    public override string ToString() => icon == null ? "icon" : $"icon {icon.GetComponent<UnityEngine.UI.RawImage>().color}";
}

public class HUDInteractionPrompt : MonoBehaviour
{
    public string text = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshHighlight(PlayerInteractable interactable) => text = interactable == null ? "" : $"[E] {interactable.GetPrompt()}";
}

public class UILevelCompleteTimeScoreBar : MonoBehaviour
{
    public float fill;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => fill = Math.Min(1f, fill + Time.deltaTime);
}
