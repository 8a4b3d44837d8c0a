// Runs the example's host part for the tests: the plugin is loaded once a run, as BepInEx does, and each test loads a
// fresh game. The tests share the host's statics, so they run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ItemRecipes;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Game
{
    internal const string ConfigPath = "BepInEx/config/local.oldmarketsimulator.itemrecipes.cfg";
    internal static readonly StringWriter Log = new();

    /// <summary>
    /// Output is captured before the plugin loads, so its load message lands in Log. The old config
    /// is deleted so that the defaults are written again.
    /// </summary>
    static Game()
    {
        Console.SetOut(Log);
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        Host.LoadPlugin();
    }

    internal static World Load()
    {
        // The plugin stays loaded across tests, so its settings and the locale are reset for each
        // game.
        Plugin.PinnedRecipe.Value = "";
        Plugin.QueryKey.Value = Key.C;
        LocalizationSettings.SelectedLocale = null;
        return Host.LoadGame();
    }

    internal static void Query(string thing)
    {
        Host.Aim(thing);
        Host.Press(Key.C);
    }

    /// <summary>
    /// Hidden texts are left out, so a row with an empty subtitle reads "Cake | x1".
    /// </summary>
    internal static string[] Rows => Host.Rows.Select(r => string.Join(" | ", new[] { r.textTitle, r.textSubtitle, r.textTrailing }
        .Where(t => t.gameObject.activeInHierarchy).Select(t => t.text))).ToArray();

    internal static string[] Texts(IEnumerable<IngredientTile> tiles) =>
        tiles.Select(t => (t.textTitle.text + " " + t.textTrailing.text).Trim()).ToArray();
}
