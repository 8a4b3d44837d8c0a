/*
 * These tests check the recipe details panel. Each test loads a fresh world, opens the panel by
 * aiming at Flour and pressing the query key, then clicks rows and tiles through Host and checks
 * texts, colours, tooltips and what Escape or the back button does. OpenMilkFromBread walks one
 * step deeper: it selects the Bread row, scrolls the first scroll view and clicks the Milk tile.
 * This lets the later tests check that stepping back restores the rows, the selection, the shown
 * output and the scroll position.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class DetailsTests
{
    /// <summary>
    /// The true argument also collects scroll views under inactive objects, so the array is still
    /// filled after the panel has been hidden.
    /// </summary>
    static ScrollRect[] Scrolls(World world) => world.UI.panelRecipes.GetComponentsInChildren<ScrollRect>(true);

    static void OpenMilkFromBread(World world)
    {
        Game.Query("Flour");
        // Row 1 is Bread, because the Flour query lists Flour, Bread and Cake in that order.
        Host.Click(Host.Rows[1].button);
        // The scroll position is set before leaving, so that
        // IngredientOpensItsRecipesAndEscapeReturns can check it is restored to 0.25 on return.
        Scrolls(world)[0].verticalNormalizedPosition = 0.25f;
        // Tile 1 is Milk, because Bread's tiles run Flour, then Milk, then the station and
        // production-time rows.
        Host.Click(Host.Tiles[1].GetComponent<Button>());
    }

    [Fact]
    public void DetailsShowHaveNeedFromTheInventoryAndWhatCanBeMade()
    {
        Game.Load();
        Game.Query("Flour");
        // Before any click, the first recipe, Flour from the mill, is shown, and the player's
        // wheat covers two batches.
        Assert.Equal("Can make x2", Host.CanMake);
        Assert.DoesNotContain(Game.Texts(Host.Tiles), t => t.StartsWith("Production time"));
        Host.Click(Host.Rows[1].button);
        Assert.Equal(new[] { "Flour 1 / 1", "Milk 1 / 2", "Station: Oven", "Production time 1 days" }, Game.Texts(Host.Tiles));
        // A met ingredient (Flour 1 / 1) has its amount in green, and a short one (Milk 1 / 2) in
        // red.
        Assert.True(Host.Tiles[0].textTrailing.color.g > Host.Tiles[0].textTrailing.color.r);
        Assert.True(Host.Tiles[1].textTrailing.color.r > Host.Tiles[1].textTrailing.color.g);
        Assert.Equal("Recipes: Milk", Host.Tiles[1].GetComponent<TooltipTrigger>().content);
        // Bread needs two milk and the player has one, so no batch can be made.
        Assert.Equal("Can make x0", Host.CanMake);
        Assert.Equal("Pin recipe", Host.PinButton.GetComponent<TooltipTrigger>().content);
    }

    [Theory]
    [InlineData(4, 0, "Milk 2 / 2")] // a full package counts
    [InlineData(3, 0, "Milk 1 / 2")] // a partial one does not
    [InlineData(4, 3, "Milk 1 / 2")] // nor an expired one
    public void OnlyCompleteItemsCount(int amount, int days, string milk)
    {
        World world = Game.Load();
        world.Slot("Milk", amount, days);
        // The added slot's complete packages raise the milk count from the world's 1 to 2; a
        // partial or expired package leaves it at 1.
        Game.Query("Flour");
        Host.Click(Host.Rows[1].button);
        Assert.Equal(milk, Game.Texts(Host.Tiles)[1]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)] // the back button
    public void IngredientOpensItsRecipesAndEscapeReturns(bool backButton)
    {
        World world = Game.Load();
        OpenMilkFromBread(world);
        Assert.Equal(new[] { "Bread", "Cake" }, Host.Rows.Select(r => r.textTitle.text));
        Assert.Equal("←", Host.BackButton.gameObject.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("Back", Host.BackButton.GetComponent<TooltipTrigger>().content);
        if (backButton) Host.Click(Host.BackButton); else Host.Press(Key.Escape);
        // UIManager's Destroy only removes the old rows at the end of a frame, so frames must pass
        // before the row list is checked.
        Host.Frames();
        Assert.Equal(new[] { "Flour", "Bread", "Cake" }, Host.Rows.Select(r => r.textTitle.text));
        Assert.Same(Host.Rows[1].button, Selectable.selected);
        Assert.Equal("Bread", world.UI.textRecipeOutput.text);
        Assert.Equal(0.25f, Scrolls(world)[0].verticalNormalizedPosition);
        Assert.Null(Host.BackButton);
    }

    [Fact]
    public void EscapeClosesAsTheGameDoesWithoutHistoryOrUnderAnOverlay()
    {
        World world = Game.Load();
        OpenMilkFromBread(world);
        var overlay = new GameObject("Dialog", typeof(OverlayPanel)).GetComponent<OverlayPanel>();
        world.UI.panels.Add(overlay);
        // The overlay was added last to the panel list, so this Escape closes it and leaves the
        // Milk step open.
        Host.Press(Key.Escape);
        Assert.False(overlay.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Bread", "Cake" }, Host.Rows.Select(r => r.textTitle.text));
        // The second Escape steps back to Flour's three rows, and the third closes the panel
        // because no step is left.
        Host.Press(Key.Escape);
        Assert.Equal(3, Host.Rows.Length);
        Host.Press(Key.Escape);
        Assert.False(world.UI.panelRecipes.activeInHierarchy);
        Object.Destroy(overlay.gameObject);
    }

    [Theory]
    [InlineData(true)]  // opened the game's own way
    [InlineData(false)] // closed
    public void OpeningThePanelTheGamesWayOrClosingItEndsTheQuery(bool gameWay)
    {
        World world = Game.Load();
        OpenMilkFromBread(world);
        if (gameWay) world.UI.OpenRecipesPanel(new List<RecipeSO> { world.Recipes["Cake"] });
        else world.UI.panelRecipes.SetActive(false);
        Host.Frames();
        Assert.Null(Host.BackButton);
        // Leaving the query must return the scrollbars to full opacity and the viewports to
        // UIManager's own -20 inset.
        Assert.All(Scrolls(world), s => Assert.Equal(1f, s.verticalScrollbar.GetComponent<CanvasGroup>().alpha));
        Assert.All(Scrolls(world), s => Assert.Equal(-20f, s.viewport.offsetMax.x));
        // Game.Rows skips inactive texts, and BuildButton hides the empty subtitle, so a row made
        // the game's way has only two parts.
        if (gameWay) Assert.Equal(new[] { "Cake | x1" }, Game.Rows);
        Host.Press(Key.Escape);
        Game.Query("Flour");
        Assert.Null(Host.BackButton);
    }
}
