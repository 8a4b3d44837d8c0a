using HarmonyLib;
using Unity.Netcode;
using UnityEngine;

namespace ItemRecipes;

/// <summary>
/// Attaches recipe support to the game's own recipe panel.
///
/// The recipe browser is added to the main UIManager once it has started.
/// </summary>
[HarmonyPatch(typeof(UIManager))]
internal static class InterfacePatches
{
    [HarmonyPatch("Start")]
    [HarmonyPostfix]
    private static void Start(UIManager __instance)
    {
        // Only the main UIManager gets a browser. Start on any other instance is ignored.
        if (__instance != UIManager.Instance) return;
        // This stops a second browser being added if Start runs again on the same object.
        if (__instance.GetComponent<RecipeBrowser>()) return;
        __instance.gameObject.AddComponent<RecipeBrowser>();
    }

    // A manual opening ends any query session.
    [HarmonyPatch("OpenRecipesPanel")]
    [HarmonyPrefix]
    private static void OpenRecipesPanel(UIManager __instance)
    {
        __instance.GetComponent<RecipeBrowser>()?.EndQuery();
    }

    // Adds the browser's station details whenever the panel redraws a recipe's ingredients.
    [HarmonyPatch("UpdateRecipeIngredients")]
    [HarmonyPostfix]
    private static void UpdateRecipeIngredients(UIManager __instance, RecipeSO recipeSO)
    {
        __instance.GetComponent<RecipeBrowser>()?.AddStationDetails(recipeSO);
    }

    // When the browser can step back in its history, the game's own closing is skipped.
    [HarmonyPatch("CloseTopPanel")]
    [HarmonyPrefix]
    private static bool CloseTopPanel(UIManager __instance)
    {
        // Returning false skips the original close. With no browser, or when TryGoBack gives
        // false, the game closes the panel as usual.
        return __instance.GetComponent<RecipeBrowser>()?.TryGoBack() != true;
    }
}
