using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine.InputSystem;

namespace ItemRecipes;

/// <summary>
/// Item Recipes - shows crafting recipes from inside the game.
///
/// Controls:
///   C    - open recipes for the aimed-at item, or the held one (configurable)
/// </summary>
[BepInPlugin("local.oldmarketsimulator.itemrecipes", "ItemRecipes", "0.2.3")]
public sealed class Plugin : BaseUnityPlugin
{
    internal static ManualLogSource Log;

    internal static ConfigEntry<Key> QueryKey;
    internal static ConfigEntry<string> PinnedRecipe;

    private void Awake()
    {
        // Log is assigned first so that the code below can use it.
        Log = Logger;
        QueryKey = Config.Bind("Controls", "QueryKey", Key.C,
            "Open recipes for the aimed-at item, or the held item if no item is targeted.");
        // This is kept in the config file, so the pin survives restarts.
        PinnedRecipe = Config.Bind("Tracking", "PinnedRecipe", "",
            "Recipe pinned in the HUD. Set automatically by the recipe panel.");

        // This applies every HarmonyPatch class in the assembly, including InterfacePatches, under
        // the same id as the plugin.
        new Harmony("local.oldmarketsimulator.itemrecipes").PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo("ItemRecipes 0.2.3 loaded.");
    }
}
