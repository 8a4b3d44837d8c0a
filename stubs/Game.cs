// Stand-in for the game Old Market Simulator's own classes (global namespace), not the game: written from ItemRecipes'
// callers. Engine scenes are not written: each manager builds the few objects its fields hold when it awakes, and the
// host (example/) makes the rest. Art is a blank Sprite; item names are not translated.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Game item data are plain ScriptableObjects with public fields: ItemSO subclasses for products,
/// seeds, blocks, trees and animals, and RecipeSO with its Ingredient list. GameManager finds an
/// item by id with a linear search over itemDatabase and gives null when no item matches.
/// PlayerInventory, PlayerInteraction and UIManager build their UI children in Awake through
/// Make.UI, which creates a GameObject with a RectTransform and the requested component under the
/// given parent; their template objects sit under the inactive holder that Make.Prefabs returns.
/// PlayerInteraction casts a ray from the main camera's viewport centre in each Update and shows
/// its interaction UI only while that ray hits an Interactable, writing the object's name into the
/// subtitle. UIManager hides its listed panels in Start and closes the last active closable panel
/// on Escape. It fills the recipe panel by cloning one ListButton row for each recipe and one
/// IngredientTile for each ingredient of the chosen recipe.
/// </summary>
public enum Season { Spring, Summer, Autumn, Winter }

public class ItemSO : ScriptableObject
{
    public long id;
    public string itemName;
    public Sprite sprite;
    public int amount = 1, stackSize = 1; // amount is the package size
    public string GetLocalizedName() => itemName;
}

public class ProductSO : ItemSO
{
    public int maxDays;
    public Season? season; // null: any season
}

public class SeedSO : ItemSO
{
    public ProductSO productSO;
    public int daysToFullGrowth;
}

public class BlockSO : ItemSO
{
    public GameObject prefab;
}

public class TreeSO : BlockSO
{
    public ProductSO productSO;
    public int daysToHarvestAfterGrowth;
}

public class AnimalSO : BlockSO
{
    public int daysToGrowth, daysToHarvestAfterGrowth;
}

public class Ingredient
{
    public ItemSO itemSO;
    public int amount;
}

public class RecipeSO : ScriptableObject
{
    public ItemSO output;
    public int amount = 1, requiredDays;
    public List<Ingredient> ingredients = new();
}

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public List<ItemSO> itemDatabase = new();
    public Season currentSeason;
    void Awake() => Instance = this;
    public ItemSO GetItemById(long id) => itemDatabase.FirstOrDefault(i => i.id == id);
    public Season GetCurrentSeason() => currentSeason;
}

public class InputManager : MonoBehaviour
{
    public static InputManager Instance;
    public bool isUsingGamepad;
    void Awake() => Instance = this;
}

public class Interactable : NetworkBehaviour { }

public class Block : Interactable
{
    public BlockSO blockSO;
}

// A station such as a mill or an oven, with the recipes it runs.
public class BlockMachine : Block
{
    public List<RecipeSO> recipes = new();
}

public class BlockDirt : Block
{
    public NetworkVariable<long> currentSeed = new(-1);
    public NetworkVariable<int> dayCounter = new();
    public NetworkVariable<bool> isWatered = new();
    public bool greenhouse;
}

public class BlockTree : Block
{
    public NetworkVariable<int> dayCounter = new();
    public NetworkVariable<bool> isWatered = new();
}

public class BlockAnimal : Block
{
    public NetworkVariable<int> dayCounter { get; } = new();
    public NetworkVariable<bool> isFed = new();
}

public class Resource : Interactable
{
    public List<ItemSO> requiredTools = new();
    public NetworkVariable<bool> isHarvested = new();
    public ItemSO outputItem;
}

public class Item : Interactable
{
    public ItemSO itemSO;
}

public class Purchasable : Interactable
{
    public ItemSO itemSO;
}

public class InventorySlot
{
    public long itemId = -1;
    public int amount, dayCounter;
}

public class PlayerInventory : NetworkBehaviour
{
    public List<InventorySlot> slots = new();
    public int selectedSlot;
    public PlayerInteraction playerInteraction;
    public GameObject prefabControlHintSlot, prefabControlHintImage, controlHintPanel;

    void Awake()
    {
        playerInteraction = GetComponent<PlayerInteraction>();
        controlHintPanel = Make.UI<RectTransform>("ControlHintPanel", transform).gameObject;
        Transform prefabs = Make.Prefabs(transform);
        prefabControlHintSlot = Make.UI<TextMeshProUGUI>("ControlHintSlot", prefabs).gameObject;
        var key = Make.UI<ControlSlot>("ControlHintImage", prefabs);
        key.imageBackground = key.gameObject.AddComponent<Image>();
        key.imageBinding = Make.UI<Image>("Binding", key.transform);
        key.textBinding = Make.UI<TextMeshProUGUI>("BindingText", key.transform);
        prefabControlHintImage = key.gameObject;
    }

    public ItemSO GetCurrentItemSO() =>
        selectedSlot < slots.Count ? GameManager.Instance.GetItemById(slots[selectedSlot].itemId) : null;
}

// Shows the interaction UI, with the aimed-at object's name as subtitle.
public class PlayerInteraction : MonoBehaviour
{
    public float interactionDistance = 3;
    public int layerMask = ~0;
    public GameObject interactionUI;
    public TextMeshProUGUI textSubtitle;

    void Awake()
    {
        interactionUI = Make.UI<RectTransform>("InteractionUI", transform).gameObject;
        textSubtitle = Make.UI<TextMeshProUGUI>("Subtitle", interactionUI.transform);
    }

    void Update()
    {
        Camera camera = Camera.main;
        Interactable target = camera && Physics.Raycast(camera.ViewportPointToRay(new Vector3(0.5f, 0.5f)), out RaycastHit hit,
            interactionDistance, layerMask, QueryTriggerInteraction.Ignore) ? hit.collider.GetComponentInParent<Interactable>() : null;
        interactionUI.SetActive(target);
        if (target) textSubtitle.text = target.gameObject.name;
    }
}

public class Panel : MonoBehaviour
{
    public bool closeInputEnabled = true;
}

public class OverlayPanel : Panel { }

public class ListButton : MonoBehaviour
{
    public Button button;
    public TextMeshProUGUI textTitle, textSubtitle, textTrailing;

    public void BuildButton(string title, string subtitle, string trailing, Sprite icon, Object data,
                            UnityAction onClick, UnityAction onSelect, int index)
    {
        textTitle.text = title;
        textSubtitle.text = subtitle;
        textSubtitle.gameObject.SetActive(!string.IsNullOrEmpty(subtitle));
        textTrailing.text = trailing;
        button.onClick.RemoveAllListeners();
        if (onClick != null) button.onClick.AddListener(onClick);
    }
}

public class IngredientTile : MonoBehaviour
{
    public Image imageIcon;
    public TextMeshProUGUI textTitle, textTrailing;

    public void BuildTile(Sprite icon, string title, string trailing)
    {
        imageIcon.sprite = icon;
        textTitle.text = title;
        textTrailing.text = trailing;
    }
}

public class TooltipTrigger : MonoBehaviour
{
    public string content;
}

public static class TooltipSystem
{
    // No tooltip is drawn here, so there is none to hide.
    public static void Hide() { }
}

public class ControlSlot : MonoBehaviour
{
    public TextMeshProUGUI textBinding;
    public Image imageBinding, imageBackground;
}

public class UIManager : MonoBehaviour
{
    public static UIManager Instance;
    public CanvasScaler canvasScaler;
    public GameObject panelRecipes, mobileControls, panelStats, panelTutorial, panelNotifications, taskLogHint;
    public GameObject prefabRecipeTile, prefabIngredientTile;
    public Transform listRecipes, listRecipeIngredients;
    public TextMeshProUGUI textRecipeOutput, textCoins;
    public Image imageRecipeOutput;
    public Sprite spriteTask;
    public List<Panel> panels = new();

    void Awake()
    {
        if (Instance == null) Instance = this;
        canvasScaler = Make.UI<CanvasScaler>("Canvas", transform);
        Transform canvas = canvasScaler.transform;
        ((RectTransform)canvas).sizeDelta = new Vector2(1920, 1080);
        textCoins = Make.UI<TextMeshProUGUI>("TextCoins", canvas);
        mobileControls = Make.UI<RectTransform>("MobileControls", canvas).gameObject;
        mobileControls.SetActive(false);
        panelStats = Corner("PanelStats", 150);
        panelTutorial = Corner("PanelTutorial", 600);
        panelNotifications = Corner("PanelNotifications", 120);
        taskLogHint = Corner("TaskLogHint", 60);
        spriteTask = new Sprite { name = "Task" };

        panels.Add(Make.UI<Panel>("PanelRecipes", canvas));
        panelRecipes = panels[0].gameObject;
        imageRecipeOutput = Make.UI<Image>("ImageRecipeOutput", panelRecipes.transform);
        textRecipeOutput = Make.UI<TextMeshProUGUI>("TextRecipeOutput", panelRecipes.transform);
        listRecipes = Scroll("ScrollRecipes");
        listRecipeIngredients = Scroll("ScrollIngredients");

        Transform prefabs = Make.Prefabs(transform);
        var row = Make.UI<ListButton>("RecipeTile", prefabs);
        row.button = row.gameObject.AddComponent<Button>();
        row.textTitle = Make.UI<TextMeshProUGUI>("Title", row.transform);
        row.textSubtitle = Make.UI<TextMeshProUGUI>("Subtitle", row.transform);
        row.textTrailing = Make.UI<TextMeshProUGUI>("Amount", row.transform);
        prefabRecipeTile = row.gameObject;
        var tile = Make.UI<IngredientTile>("IngredientTile", prefabs);
        tile.imageIcon = Make.UI<Image>("Icon", tile.transform);
        tile.textTitle = Make.UI<TextMeshProUGUI>("Title", tile.transform);
        tile.textTrailing = Make.UI<TextMeshProUGUI>("Amount", tile.transform);
        RectTransform amount = tile.textTrailing.rectTransform;
        amount.anchorMin = amount.anchorMax = amount.pivot = new Vector2(1, 0.5f);
        amount.sizeDelta = new Vector2(80, 30);
        prefabIngredientTile = tile.gameObject;
    }

    // A HUD panel in the top-right corner of the canvas, hidden until the game shows it.
    GameObject Corner(string name, float height)
    {
        var rect = Make.UI<RectTransform>(name, canvasScaler.transform);
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.one;
        rect.anchoredPosition = new Vector2(-20, -20);
        rect.sizeDelta = new Vector2(320, height);
        rect.gameObject.SetActive(false);
        return rect.gameObject;
    }

    // A scroll view with a vertical scrollbar beside its viewport; returns its content.
    Transform Scroll(string name)
    {
        var scroll = Make.UI<ScrollRect>(name, panelRecipes.transform);
        scroll.viewport = Make.UI<RectTransform>("Viewport", scroll.transform);
        scroll.viewport.anchorMin = Vector2.zero;
        scroll.viewport.anchorMax = Vector2.one;
        scroll.viewport.offsetMin = Vector2.zero;
        scroll.viewport.offsetMax = new Vector2(-20, 0);
        scroll.verticalScrollbar = Make.UI<Scrollbar>("Scrollbar", scroll.transform);
        return Make.UI<RectTransform>("Content", scroll.viewport);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] // the patched methods stay whole so that Harmony's patches see every call
    void Start()
    {
        foreach (Panel panel in panels) panel.gameObject.SetActive(false);
    }

    void Update()
    {
        if (Keyboard.current[Key.Escape].wasPressedThisFrame) CloseTopPanel();
    }

    public bool IsAnyPanelActive() => panels.Any(p => p.gameObject.activeInHierarchy);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseTopPanel() =>
        panels.LastOrDefault(p => p.closeInputEnabled && p.gameObject.activeInHierarchy)?.gameObject.SetActive(false);

    // One row a recipe, added after the old ones, which go at the end of the frame; the first recipe is shown.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenRecipesPanel(List<RecipeSO> recipes)
    {
        panelRecipes.SetActive(true);
        foreach (Transform child in listRecipes) Destroy(child.gameObject);
        foreach (RecipeSO recipe in recipes)
            Instantiate(prefabRecipeTile, listRecipes).GetComponent<ListButton>().BuildButton(recipe.output.GetLocalizedName(),
                "", "x" + recipe.amount, recipe.output.sprite, recipe, () => UpdateRecipeIngredients(recipe),
                () => UpdateRecipeIngredients(recipe), 0);
        if (recipes.Count > 0) UpdateRecipeIngredients(recipes[0]);
    }

    // The output, and one tile an ingredient, added after the old ones.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeIngredients(RecipeSO recipeSO)
    {
        imageRecipeOutput.sprite = recipeSO.output.sprite;
        textRecipeOutput.text = recipeSO.output.GetLocalizedName();
        foreach (Transform child in listRecipeIngredients) Destroy(child.gameObject);
        foreach (Ingredient ingredient in recipeSO.ingredients)
            Instantiate(prefabIngredientTile, listRecipeIngredients).GetComponent<IngredientTile>()
                .BuildTile(ingredient.itemSO.sprite, ingredient.itemSO.GetLocalizedName(), ingredient.amount.ToString());
    }
}

static class Make
{
    internal static T UI<T>(string name, Transform parent) where T : Component
    {
        var obj = new GameObject(name, typeof(RectTransform), typeof(T));
        obj.transform.SetParent(parent, false);
        return obj.GetComponent<T>();
    }

    // An inactive holder, so that prefabs stay out of the frame loop; their clones are active.
    internal static Transform Prefabs(Transform parent)
    {
        var holder = new GameObject("Prefabs");
        holder.transform.SetParent(parent, false);
        holder.SetActive(false);
        return holder.transform;
    }
}
