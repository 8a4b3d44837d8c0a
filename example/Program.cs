// The example: loads ItemRecipes as BepInEx does, plays the game's part on the stand-ins (Host.cs) and prints what
// the game's UI holds after each step.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

// The plugin loads before any save, as BepInEx loads it at game start. Its config file is read
// when the plugin is constructed.
Host.LoadPlugin();
Host.LoadGame();
// The HUD can show here only when a config file from an earlier run holds a pin. This run ends by
// pinning the Flour recipe, so a second run shows it.
if (Host.Hud) { Say("A recipe pinned in the config file is back at start:"); ShowHud(); }
Say("The config file:");
ShowConfig();

Say("Aim at the flour on the ground:");
Host.Aim("Flour");
ShowHint();
Say("Press C:");
Host.Press(Key.C);
ShowPanel();
ShowHint();
Say("Click the Bread row:");
// Rows and Tiles come in shown order, so index 1 picks the second row or tile.
Host.Click(Host.Rows[1].button);
ShowPanel();
Say("Click the Milk tile:");
Host.Click(Host.Tiles[1].GetComponent<Button>());
ShowPanel();
Say("Escape:");
Host.Press(Key.Escape);
ShowPanel();
Say("Escape:");
Host.Press(Key.Escape);
ShowPanel();

Say("Aim at nothing and press C, for the held item:");
Host.Aim(null);
Host.Press(Key.C);
ShowPanel();
Host.Press(Key.Escape);
Say("Aim at the tomato, which only a recipe with a bad ingredient uses, and press C:");
Host.Aim("Tomato");
Host.Press(Key.C);
ShowPanel();
Host.Press(Key.Escape);

Say("Press C on the flour, click the Bread row, pin it and close the panel:");
// The same pin button pins an unpinned recipe and unpins a pinned one, as the second TogglePin(1)
// below does.
TogglePin(1);
ShowHud();
ShowConfig();
Say("A full package of milk comes into the inventory:");
// Another slot of 4 raises the milk total from 10 to 14.
Host.World.Slot("Milk", 4);
Host.Frames(5);
ShowHud();
Say("The statistics panel opens in the top-right corner:");
Host.World.UI.panelStats.SetActive(true);
Host.Frames(5);
ShowHud();
Host.World.UI.panelStats.SetActive(false);
Say("A panel is open:");
Host.Press(Key.C);
ShowHud();
Host.Press(Key.Escape);
Say("The save is loaded again:");
// The plugin's object is not among the world's roots, so the plugin stays while only the world is
// rebuilt.
Host.LoadGame();
ShowHud();
Say("Unpin the Bread recipe:");
TogglePin(1);
ShowHud();
ShowConfig();
Say("Pin the Flour recipe for the next start:");
TogglePin(0);
ShowConfig();

foreach (string thing in new[] { "Watered dirt", "Greenhouse dirt", "Ready dirt", "Empty dirt", "Apple tree", "Chicken" })
{
    Say($"Aim at the {thing}:");
    Host.Aim(thing);
    Console.WriteLine($"  subtitle: {Host.Subtitle}");
}
foreach (string thing in new[] { "Watered dirt", "Apple tree" })
{
    Say($"Press C on the {thing}:");
    Host.Aim(thing);
    Host.Press(Key.C);
    ShowPanel();
    Host.Press(Key.Escape);
}

Say("With the zh-Hans locale selected, aim at the flour and press C:");
LocalizationSettings.SelectedLocale = Locale.CreateLocale("zh-Hans");
Host.Aim("Flour");
ShowHint();
Host.Press(Key.C);
ShowPanel();
Host.Press(Key.Escape);
Host.Aim("Watered dirt");
Console.WriteLine($"  subtitle: {Host.Subtitle}");

static void Say(string text) => Console.WriteLine("\n== " + text);

// Opens the flour's recipes, clicks a row and its pin button, and closes the panel.
static void TogglePin(int row)
{
    Host.Aim("Flour");
    Host.Press(Key.C);
    // The flour's recipe list must have a row at this index, or Rows[row] throws
    // IndexOutOfRangeException.
    Host.Click(Host.Rows[row].button);
    Console.WriteLine($"  pin button: {Host.PinButton.GetComponent<TooltipTrigger>().content}");
    Host.Click(Host.PinButton);
    Host.Press(Key.Escape);
    // Five more frames run before the caller reads the config or the HUD.
    Host.Frames(5);
}

static void ShowConfig()
{
    // Prints section headers and key = value lines, skipping blank lines and the # and ## comment
    // lines that ConfigFile.Save writes.
    foreach (string line in File.ReadLines("BepInEx/config/local.oldmarketsimulator.itemrecipes.cfg"))
        if (line.Length > 0 && !line.StartsWith('#')) Console.WriteLine("  " + line);
}

static void ShowHint()
{
    GameObject hint = Host.Hint;
    Console.WriteLine(hint ? $"  hint: {hint.GetComponentInChildren<TextMeshProUGUI>().text} [{hint.GetComponentInChildren<ControlSlot>().textBinding.text}]"
                           : "  hint: hidden");
}

static void ShowPanel()
{
    UIManager ui = Host.World.UI;
    if (!ui.panelRecipes.activeInHierarchy) { Console.WriteLine("  recipe panel: closed"); return; }
    Console.WriteLine($"  output: {ui.textRecipeOutput.text} (sprite: {ui.imageRecipeOutput.sprite.name})  {Host.CanMake}");
    // A leading > marks the row whose button is currently selected.
    foreach (ListButton row in Host.Rows)
        Console.WriteLine($"  {(Selectable.selected == row.button ? ">" : " ")} {row.textTitle.text} | " +
                          $"{(row.textSubtitle.gameObject.activeInHierarchy ? row.textSubtitle.text : "")} | {row.textTrailing.text}" +
                          (row.button.interactable ? "" : " (disabled)"));
    foreach (IngredientTile tile in Host.Tiles)
    {
        // A colour counts as green or red by whichever of g and r is larger. Equal channels, as in
        // white (1, 1, 1), get no mark.
        Color c = tile.textTrailing.color;
        string tip = tile.GetComponent<TooltipTrigger>()?.content;
        Console.WriteLine($"      {tile.textTitle.text}  {tile.textTrailing.text}" +
                          (c.g > c.r ? " (green)" : c.r > c.g ? " (red)" : "") + (tip != null ? $"  tooltip: {tip}" : ""));
    }
    // The pin and back buttons are printed only while Find reports them shown.
    if (Host.PinButton is Button pin) Console.WriteLine($"    pin button: {pin.GetComponent<TooltipTrigger>().content}");
    if (Host.BackButton is Button back)
        Console.WriteLine($"    back button: {back.gameObject.GetComponentInChildren<TextMeshProUGUI>().text} ({back.GetComponent<TooltipTrigger>().content})");
}

static void ShowHud()
{
    if (!Host.Hud) { Console.WriteLine("  HUD: not shown"); return; }
    var rect = (RectTransform)Host.Hud.transform;
    // rect.width is the anchor span times the parent's width plus sizeDelta.x, as
    // RectTransform.rect works it out.
    Console.WriteLine($"  HUD at {rect.anchoredPosition} from the canvas' top-right corner, {rect.rect.width} wide:");
    foreach (IngredientTile row in Host.HudRows) Console.WriteLine($"    {row.textTitle.text}  {row.textTrailing.text}");
}
