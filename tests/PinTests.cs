/*
 * These tests check pinning a recipe from the details panel. They check the value written under
 * PinnedRecipe in the config file, the HUD rows that show progress toward the pinned recipe, and
 * where that HUD sits beside the game's corner panels. Pin runs a query, selects a row and clicks
 * the pin button.
 */
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PinTests
{
    static void Pin(string thing, int row)
    {
        Game.Query(thing);
        Host.Click(Host.Rows[row].button);
        Host.Click(Host.PinButton);
    }

    /// <summary>
    /// This takes the text after "PinnedRecipe = " up to the end of that line of the config file,
    /// so an unpinned recipe reads as empty.
    /// </summary>
    static string Pinned => File.ReadAllText(Game.ConfigPath).Split("PinnedRecipe = ")[1].Split('\n')[0];

    [Fact]
    public void PinnedRecipeIsRestoredWhenTheGameIsLoadedAgain()
    {
        World world = Game.Load();
        Pin("Flour", 1);
        Assert.Equal("Bread:5", Pinned);
        // The HUD is not shown while the recipe panel is open; it appears once Escape closes the
        // panel.
        Assert.Null(Host.Hud);
        Host.Press(Key.Escape);
        Assert.Equal(new[] { "Bread Can make x0", "Flour 1 / 1", "Milk 1 / 2" }, Game.Texts(Host.HudRows));
        world.Slot("Milk", 4);
        // The HUD is refreshed over frames, so several frames pass before the new milk count can
        // show.
        Host.Frames(5);
        Assert.Equal(new[] { "Bread Can make x2", "Flour 1 / 1", "Milk 2 / 2" }, Game.Texts(Host.HudRows));
        // Loading again gives a fresh world with one milk, but the pin read back from the config
        // still builds the HUD.
        Host.LoadGame();
        Assert.Equal(new[] { "Bread Can make x0", "Flour 1 / 1", "Milk 1 / 2" }, Game.Texts(Host.HudRows));
    }

    [Fact]
    public void PinningAnotherReplacesTheFirstAndPinningAgainUnpins()
    {
        Game.Load();
        Pin("Flour", 1);
        // Row 0 is Flour's own recipe; pinning it replaces the Bread pin, and the button then
        // offers to unpin.
        Host.Click(Host.Rows[0].button);
        Host.Click(Host.PinButton);
        Assert.Equal("Flour:4", Pinned);
        Assert.Equal("Unpin recipe", Host.PinButton.GetComponent<TooltipTrigger>().content);
        Host.Press(Key.Escape);
        Assert.Equal(new[] { "Flour Can make x2", "Wheat 5 / 2" }, Game.Texts(Host.HudRows));
        Pin("Flour", 0);
        Assert.Equal("", Pinned);
        Host.Press(Key.Escape);
        Assert.Null(Host.Hud);
    }

    [Fact]
    public void IngredientListedTwiceMakesOneHudRow()
    {
        Game.Load();
        // Row 2 is Cake, which lists Flour twice; the HUD merges both listings into one Flour row
        // that needs 2.
        Pin("Flour", 2);
        Host.Press(Key.Escape);
        Assert.Equal(new[] { "Cake Can make x0", "Flour 1 / 2", "Milk 1 / 1" }, Game.Texts(Host.HudRows));
    }

    [Theory]
    [InlineData("PanelStats", -186f)]   // short: the HUD goes below it
    [InlineData("PanelTutorial", -80f)] // tall: the HUD stays
    public void HudMovesBelowAShortPanelInTheTopRightCorner(string panel, float y)
    {
        World world = Game.Load();
        Pin("Flour", 0);
        Host.Press(Key.Escape);
        // With no corner panel showing, the HUD starts at y -80.
        Assert.Equal(-80f, ((RectTransform)Host.Hud.transform).anchoredPosition.y);
        foreach (Transform child in world.UI.canvasScaler.transform)
            if (child.gameObject.name == panel) child.gameObject.SetActive(true);
        Host.Frames(5);
        Assert.Equal(new Vector2(-24, y).ToString(), ((RectTransform)Host.Hud.transform).anchoredPosition.ToString());
    }
}
