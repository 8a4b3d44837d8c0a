// The host's part, on the stand-ins in stubs/: BepInEx loads the plugin, and the game's part builds a small world
// (items, stations and their recipes, the UI, a spawned local player, a camera and things to aim at) and runs frames.
using System.Collections.Generic;
using System.Linq;
using ItemRecipes;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// One loaded save: items, recipes and placed things by name, and the roots that Host.LoadGame
/// destroys before building the next world. A name used twice replaces the earlier entry in these
/// dictionaries.
/// </summary>
public sealed class World
{
    public UIManager UI;
    public GameManager Game;
    public PlayerInventory Inventory;
    public Camera Camera;
    public readonly Dictionary<string, ItemSO> Items = new();
    public readonly Dictionary<string, RecipeSO> Recipes = new();
    public readonly Dictionary<string, Interactable> Things = new();
    /// <summary>
    /// Root adds each object it makes here. The plugin's object is not among them, so it survives a
    /// reload.
    /// </summary>
    internal readonly List<GameObject> Roots = new();

    /// <summary>
    /// The asset, its itemName and its sprite share one name, so printed sprite names read as item
    /// names. Game must already exist, since the item also goes into its itemDatabase.
    /// </summary>
    T Add<T>(T item, long id, string name) where T : ItemSO
    {
        item.id = id; item.itemName = item.name = name; item.sprite = new Sprite { name = name };
        Game.itemDatabase.Add(item);
        Items[name] = item;
        return item;
    }

    /// <summary>
    /// Ingredients are looked up by item name, so each one must be added first or Items throws
    /// KeyNotFoundException. Parts keep their order and repeats, so Cake lists Flour twice.
    /// </summary>
    RecipeSO Recipe(string name, ItemSO output, int amount, int days, params (string Item, int Amount)[] parts) =>
        Recipes[name] = new RecipeSO { name = name, output = output, amount = amount, requiredDays = days,
            ingredients = parts.Select(p => new Ingredient { itemSO = Items[p.Item], amount = p.Amount }).ToList() };

    GameObject Root(string name, params System.Type[] components)
    {
        var obj = new GameObject(name, components);
        Roots.Add(obj);
        return obj;
    }

    /// <summary>
    /// The station's prefab is an inactive object carrying a BlockMachine with these recipes,
    /// reached through BlockSO.prefab.
    /// </summary>
    void Station(BlockSO station, params RecipeSO[] recipes)
    {
        GameObject prefab = Root(station.itemName, typeof(BlockMachine));
        prefab.GetComponent<BlockMachine>().recipes.AddRange(recipes);
        prefab.SetActive(false);
        station.prefab = prefab;
    }

    // A thing on the camera's line along x, spawned as the game's network would spawn it.
    public T Place<T>(string name, float x, bool spawned = true) where T : Interactable
    {
        // Things sit 2 apart on x, each with a sphere of the default radius 0.5. Aim puts the
        // camera at (x, 0, -2), and a ray along +z from there meets this sphere at 2 - 0.5 = 1.5.
        // A neighbour's center lies 2 off that ray, beyond the radius.
        GameObject obj = Root(name, typeof(NetworkObject), typeof(SphereCollider), typeof(T));
        obj.transform.position = new Vector3(x, 0, 0);
        if (spawned) obj.GetComponent<NetworkObject>().Spawn();
        return (T)(Things[name] = obj.GetComponent<T>());
    }

    /// <summary>
    /// Each call appends its own slot and never merges it with one of the same item. So Build
    /// leaves milk in three slots, 4, 2 and 4 (the last at day 5), 10 in all.
    /// </summary>
    public void Slot(string item, int amount, int days = 0) =>
        Inventory.slots.Add(new InventorySlot { itemId = Items[item].id, amount = amount, dayCounter = days });

    /// <summary>
    /// Order matters here. GameManager comes before any Add, and items before the recipes that name
    /// them. Recipes come before their stations. StartHost comes before the spawn, which reads
    /// NetworkManager.Singleton (set in Awake) and the LocalClient that StartHost creates.
    /// </summary>
    internal void Build()
    {
        Game = Root("GameManager", typeof(GameManager), typeof(InputManager)).GetComponent<GameManager>();
        Game.currentSeason = Season.Summer;
        var wheat = Add(new ProductSO { stackSize = 20, season = Season.Summer }, 1, "Wheat");
        Add(new SeedSO { productSO = wheat, daysToFullGrowth = 5 }, 2, "Wheat seed");
        Add(new ProductSO { amount = 4, maxDays = 3 }, 3, "Milk");
        Add(new ProductSO(), 4, "Flour");
        Add(new ProductSO { maxDays = 2 }, 5, "Bread");
        Add(new ProductSO(), 6, "Cake");
        var tomato = Add(new ProductSO { season = Season.Winter }, 7, "Tomato");
        Add(new SeedSO { productSO = tomato, daysToFullGrowth = 4 }, 8, "Tomato seed");
        var apple = Add(new ProductSO(), 9, "Apple");
        Add(new ItemSO(), 10, "Pickaxe");
        var mill = Add(new BlockSO(), 20, "Mill");
        var oven = Add(new BlockSO(), 21, "Oven");
        var dirt = Add(new BlockSO(), 22, "Dirt");
        var appleTree = Add(new TreeSO { productSO = apple, daysToHarvestAfterGrowth = 4 }, 23, "Apple tree");
        var chicken = Add(new AnimalSO { daysToGrowth = 3, daysToHarvestAfterGrowth = 5 }, 24, "Chicken");
        Station(mill, Recipe("Flour", Items["Flour"], 1, 0, ("Wheat", 2)));
        Station(oven, Recipe("Bread", Items["Bread"], 2, 1, ("Flour", 1), ("Milk", 2)),
                Recipe("Cake", Items["Cake"], 1, 0, ("Flour", 1), ("Milk", 1), ("Flour", 1)),
                Recipe("Tomato bread", Items["Bread"], 1, 0, ("Flour", 1), ("Tomato", 0)));

        Root("NetworkManager", typeof(NetworkManager)).GetComponent<NetworkManager>().StartHost();
        UI = Root("UIManager", typeof(UIManager)).GetComponent<UIManager>();
        Camera = Root("Main Camera", typeof(Camera)).GetComponent<Camera>();
        GameObject player = Root("Player", typeof(NetworkObject), typeof(PlayerInteraction), typeof(PlayerInventory));
        // Client id 0 equals the default LocalClientId, so this becomes the local player object.
        player.GetComponent<NetworkObject>().SpawnAsPlayerObject(0);
        Inventory = player.GetComponent<PlayerInventory>();
        Slot("Milk", 4); Slot("Milk", 2); Slot("Milk", 4, days: 5); Slot("Wheat", 5); Slot("Flour", 1);

        Place<Item>("Flour", 0).itemSO = Items["Flour"];
        Place<Item>("Tomato", 2).itemSO = tomato;
        Place<Block>("Oven", 4).blockSO = oven;
        Place<Resource>("Wild wheat", 6).outputItem = wheat;
        var watered = Place<BlockDirt>("Watered dirt", 8);
        var greenhouse = Place<BlockDirt>("Greenhouse dirt", 10);
        var ready = Place<BlockDirt>("Ready dirt", 12);
        Place<BlockDirt>("Empty dirt", 14).blockSO = dirt;
        // Wheat is at day 2 of its 5 growth days, tomato at day 1 of 4, and the last wheat at day
        // 5 of 5.
        foreach (var (plot, seed, day) in new[] { (watered, "Wheat seed", 2), (greenhouse, "Tomato seed", 1), (ready, "Wheat seed", 5) })
        {
            plot.blockSO = dirt;
            plot.currentSeed.Value = Items[seed].id;
            plot.dayCounter.Value = day;
        }
        watered.isWatered.Value = true;
        greenhouse.greenhouse = true;
        var tree = Place<BlockTree>("Apple tree", 16);
        // The tree is at day 2 of 4 days to harvest. The hen is at day 4, against 3 days to grow
        // and 5 more to harvest.
        tree.blockSO = appleTree; tree.dayCounter.Value = 2; tree.isWatered.Value = true;
        var hen = Place<BlockAnimal>("Chicken", 18);
        hen.blockSO = chicken; hen.dayCounter.Value = 4; hen.isFed.Value = true;
    }
}

public static class Host
{
    public static Plugin Plugin { get; private set; }
    public static World World { get; private set; }

    // BepInEx's part: once a run, the plugin is added to a GameObject of the loader's, so Unity calls its Awake.
    public static void LoadPlugin()
    {
        // !Plugin uses Unity's bool conversion, so a second call adds nothing while the plugin
        // lives. Its Awake runs inside AddComponent.
        if (!Plugin) Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    // The game's part: a save is loaded (again); the previous world goes first, as a scene does.
    public static World LoadGame()
    {
        // Destroy only queues the old roots. This frame removes them before the new world is
        // built, so nothing old is found among the new objects.
        if (World != null) World.Roots.ForEach(Object.Destroy);
        Engine.Step();
        World = new World();
        World.Build();
        // Leaves the camera aimed at nothing, and its frames give each new behaviour its Start.
        Aim(null);
        return World;
    }

    public static void Frames(int count = 1) => Engine.Step(count);

    // Points the camera at a thing (null: at nothing) and runs frames until the plugin has looked again.
    public static void Aim(string thing)
    {
        // Null puts the camera at x = -10, ten to the left of the first thing at 0, so no sphere
        // is on its ray.
        World.Camera.transform.position = thing == null ? new Vector3(-10, 0, -2)
            : World.Things[thing].transform.position - new Vector3(0, 0, 2);
        Engine.Step(4);
    }

    // The key goes down for one frame; the next lets the UI follow what it did.
    public static void Press(Key key)
    {
        // The press lasts one frame, because each Engine.Step clears pressed keys at its end.
        Keyboard.current.Press(key);
        Engine.Step(2);
    }

    public static void Click(Button button)
    {
        // Listeners run directly, with no check of interactable.
        button.onClick.Invoke();
        Engine.Step();
    }

    // What the UI holds: the recipe panel's shown rows and tiles, the hint, the pin button and the HUD.
    public static ListButton[] Rows => World.UI.listRecipes.GetComponentsInChildren<ListButton>();
    public static IngredientTile[] Tiles => World.UI.listRecipeIngredients.GetComponentsInChildren<IngredientTile>();
    /// <summary>
    /// These give null while the object is hidden, so callers test them as bool before use.
    /// </summary>
    public static GameObject Hint => Find(World.Inventory.controlHintPanel.transform, "ItemRecipesHint");
    public static Button BackButton => Find(World.UI.imageRecipeOutput.transform, "PreviousQuery")?.GetComponent<Button>();
    public static Button PinButton => Find(World.UI.imageRecipeOutput.transform, "PinRecipe")?.GetComponent<Button>();
    public static string CanMake => Find(World.UI.textRecipeOutput.transform, "CraftableCount")?.GetComponent<TMPro.TextMeshProUGUI>().text;
    public static GameObject Hud => Find(World.UI.canvasScaler.transform, "ItemRecipesTracker");
    public static IngredientTile[] HudRows => Hud?.GetComponentsInChildren<IngredientTile>() ?? new IngredientTile[0];
    public static string Subtitle => World.Inventory.playerInteraction.textSubtitle.text;

    // The named child, while it is shown.
    static GameObject Find(Transform parent, string name)
    {
        // Only direct children are searched, and the first active one with the name wins.
        foreach (Transform child in parent)
            if (child.gameObject.name == name && child.gameObject.activeInHierarchy) return child.gameObject;
        return null;
    }
}
