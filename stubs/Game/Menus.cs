// Stand-in for the game's own menu types (Assembly-CSharp): the start screen, the scene fade, level
// select with its buttons, category slides and hint display, and the localised text setter.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIStartScreenRoot : MonoBehaviour
{
    public const string TutorialScene = "Scenes/Levels/Tutorial";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartGame() => StartSceneTransition();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartSceneTransition()
    {
        var fade = FindObjectOfType<UISceneTransitionFade>();
        fade.SetDestination(TutorialScene);
        fade.fading = true;
    }
}

/// <summary>Loads its destination once the fade is over, a few frames later.</summary>
public class UISceneTransitionFade : MonoBehaviour
{
    public bool fading;
    float fade = 0.3f;
    string destination;

    public void SetDestination(string scene) => destination = scene;

    private void Update()
    {
        if (!fading || (fade -= Time.deltaTime) > 0) return;
        fading = false;
        SceneManager.LoadScene(destination);
    }
}

/// <summary>Sets a text from the game's localisation every frame while enabled.</summary>
public class FleeceTextSetter : MonoBehaviour
{
    public string localized;
    public string text;
    private void Update() => text = localized;
    public void ForceText(string forced) => text = forced;
}

public class UILevelSelectButton : MonoBehaviour
{
    public SceneInformation info;

    public override string ToString() => info is LevelInformation level
        ? $"{level.GetDisplayName(true)}: {(level.IsUnlocked() ? "unlocked" : "locked")}"
        : $"{((CutsceneInformation)info).GetDisplayName(true)} (cutscene{(GameManager.instance.progressManager.IsCutsceneWatched((CutsceneInformation)info) ? ", watched" : "")})";
}

public class UILevelSelectButtonList : MonoBehaviour
{
    readonly List<UILevelSelectButton> buttons = new List<UILevelSelectButton>();
    public List<UILevelSelectButton> navigation = new List<UILevelSelectButton>();

    public IReadOnlyList<UILevelSelectButton> GetButtonList() => buttons;

    public void Build(LevelCollection collection)
    {
        foreach (var b in buttons) Destroy(b.gameObject);
        buttons.Clear();
        foreach (var scene in collection.scenes)
        {
            var go = new GameObject(scene.displayName);
            go.transform.SetParent(transform);
            var button = go.AddComponent<UILevelSelectButton>();
            button.info = scene;
            buttons.Add(button);
        }
        RefreshButtonNavigation();
    }

    /// <summary>Shows or hides the story cutscene buttons.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshHideStoryButtons(bool hide)
    {
        foreach (var b in buttons.Where(b => b.info is CutsceneInformation)) b.gameObject.SetActive(!hide);
        RefreshButtonNavigation();
    }

    /// <summary>Links the shown buttons in order, as the pad moves through them.</summary>
    public void RefreshButtonNavigation() => navigation = buttons.Where(b => b.gameObject.activeSelf).ToList();
}

public class UILevelSelectCategorySlide : MonoBehaviour
{
    public LevelCollection collection;
    public bool locked;
    public UnityEngine.UI.Text lockedText;
    public GameObject lockedAnchor, unlockedAnchor;

    public LevelCollection GetLevelCollection() => collection;

    /// <summary>The game's rule: locked until one of its levels is open, or while its DLC is not owned.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RefreshValues()
    {
        var noDlc = collection.requiresQuittingTimeDlc && !GameManager.instance.dlc_manager.Is_QUITTING_TIME_DLC_Unlocked();
        locked = noDlc || !collection.GetAllLevels().Any(l => l.IsUnlocked());
        lockedText.text = noDlc ? "Requires the Quitting Time DLC" : locked ? "Locked" : "";
        lockedAnchor.SetActive(locked);
        unlockedAnchor.SetActive(!locked);
    }

    public override string ToString() => $"{collection.GetDisplayName()}: {(locked ? "locked" : "unlocked")}" +
        (lockedText.gameObject.activeInHierarchy ? $" ({lockedText.text})" : "");
}

public class UILevelSelectionRoot : MonoBehaviour
{
    public enum Mode { CATEGORIES, SELECTING }
    public Mode mode = Mode.CATEGORIES;
    public GameObject toggleCutsceneButton;
    public UILevelSelectButtonList buttonList;
    public List<UILevelSelectCategorySlide> slides = new List<UILevelSelectCategorySlide>();
    public LevelCollection category;
    bool hideCutscenes;

    public UILevelSelectButtonList GetButtonList() => buttonList;

    private void Start()
    {
        toggleCutsceneButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
        {
            hideCutscenes = !hideCutscenes;
            buttonList.RefreshHideStoryButtons(hideCutscenes);
        });
        foreach (var slide in slides) slide.RefreshValues();
    }

    private void Update() => buttonList.gameObject.SetActive(mode == Mode.SELECTING);

    /// <summary>Opens a collection's slide, unless it is locked.</summary>
    public bool Choose(string collectionName)
    {
        var slide = slides.FirstOrDefault(s => s.collection.GetDisplayName() == collectionName);
        if (slide == null || slide.locked) return false;
        SelectCategory(slide);
        return true;
    }

    private void SelectCategory(UILevelSelectCategorySlide slide)
    {
        mode = Mode.SELECTING;
        category = slide.collection;
        buttonList.Build(category);
        buttonList.RefreshHideStoryButtons(hideCutscenes);
    }
}

public class UIHintDisplay : MonoBehaviour
{
    public string text;
    private float timeBeforeRefresh = 12f;
    float shownFor;

    private void Start()
    {
        text = HintManager.GetCurrentHint();
        shownFor = 0;
    }

    private void Update()
    {
        if ((shownFor += Time.deltaTime) < timeBeforeRefresh - 0.001f) return;
        shownFor = 0;
        text = HintManager.GetCurrentHint();
    }
}
