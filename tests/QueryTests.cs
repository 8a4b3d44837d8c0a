/*
 * These tests check the query key and the rows it lists. They check the plugin's load log and
 * config sections, which UIManager receives the browser, when the key hint shows, and which rows a
 * query gives. A query can list made-from, used-in and machine rows; aiming at nothing queries the
 * held item, and an aimed resource is queried only when it can be harvested. The tests also cover
 * rebinding the key or setting it to None.
 */
using System.IO;
using System.Linq;
using ItemRecipes;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class QueryTests
{
    [Fact]
    public void LoadAttachesOneBrowserToTheMainUIManagerOnly()
    {
        World world = Game.Load();
        Assert.Contains("ItemRecipes 0.2.3 loaded.", Game.Log.ToString());
        string config = File.ReadAllText(Game.ConfigPath);
        Assert.Contains("[Controls]\n\n## Open recipes", config);
        Assert.Contains("QueryKey = C\n", config);
        Assert.Contains("[Tracking]\n\n## Recipe pinned", config);
        Assert.Contains("PinnedRecipe = \n", config);
        // UIManager.Awake sets Instance only while it is null, so this second manager is not the
        // main one and must get no browser.
        var other = new GameObject("Menu UI", typeof(UIManager));
        // One frame lets any attaching on the new manager happen before the checks.
        Host.Frames();
        Assert.Single(world.UI.GetComponentsInChildren<RecipeBrowser>());
        Assert.Null(other.GetComponent<RecipeBrowser>());
        Object.Destroy(other);
    }

    [Fact]
    public void HintShowsTheKeyAndHidesWhilePanelOpenOrOnGamepadOrMobile()
    {
        World world = Game.Load();
        Host.Aim("Flour");
        Assert.Equal("Recipes", Host.Hint.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        // The hint's key label follows the configured key, here the default C set by Game.Load.
        Assert.Equal("C", Host.Hint.GetComponentInChildren<ControlSlot>().textBinding.text);
        Host.Press(Key.C);
        // The hint disappears while the recipe panel is open.
        Assert.Null(Host.Hint);
        Host.Press(Key.Escape);
        InputManager.Instance.isUsingGamepad = true;
        // Gamepad use and, below, visible mobile controls each hide the hint after a few frames.
        Host.Frames(3);
        Assert.Null(Host.Hint);
        InputManager.Instance.isUsingGamepad = false;
        world.UI.mobileControls.SetActive(true);
        Host.Frames(3);
        Assert.Null(Host.Hint);
    }

    [Fact]
    public void QueryListsMadeFromUsedInAndMachineRowsWithStations()
    {
        Game.Load();
        Game.Query("Flour");
        Assert.Equal(new[] { "Flour | Made from - Mill | x1", "Bread | Used in - Oven | x2", "Cake | Used in - Oven | x1" }, Game.Rows);
        Assert.Equal(new[] { "Wheat 5 / 2", "Station: Mill" }, Game.Texts(Host.Tiles));
        // The log counts the catalog the browser built: three recipes across the mill and the
        // oven.
        Assert.Contains("Recipe catalog: 3 recipes, 2 machines.", Game.Log.ToString());
        Host.Press(Key.Escape);
        Game.Query("Oven");
        Assert.Equal(new[] { "Bread | Machine recipe - Oven | x2", "Cake | Machine recipe - Oven | x1" }, Game.Rows);
    }

    [Theory]
    [InlineData(null, "Bread", "Cake")]             // nothing aimed at: the held milk
    [InlineData("tool", "Bread", "Cake")]           // a resource that needs a tool
    [InlineData("harvested", "Bread", "Cake")]      // a harvested resource
    [InlineData("Wild wheat", "Flour")]             // a resource free to harvest: its wheat
    public void QueryTakesTheHeldItemUnlessAResourceCanBeHarvested(string aim, params string[] outputs)
    {
        World world = Game.Load();
        var resource = (Resource)world.Things["Wild wheat"];
        if (aim == "tool") resource.requiredTools.Add(world.Items["Pickaxe"]);
        if (aim == "harvested") resource.isHarvested.Value = true;
        // A null aim means nothing is aimed at, so the query falls back to the held milk.
        Game.Query(aim == null ? null : "Wild wheat");
        Assert.Equal(outputs, Host.Rows.Select(r => r.textTitle.text));
    }

    [Fact]
    public void ItemOnlyInARecipeWithABadIngredientShowsNoRecipes()
    {
        World world = Game.Load();
        Game.Query("Tomato");
        Assert.Equal("Tomato", world.UI.textRecipeOutput.text);
        Assert.Equal(world.Items["Tomato"].sprite, world.UI.imageRecipeOutput.sprite);
        // The placeholder row is not clickable and no ingredient tiles are built for it.
        Assert.Equal(new[] { "No crafting recipes | This item is not in the machine recipes | " }, Game.Rows);
        Assert.False(Host.Rows[0].button.interactable);
        Assert.Empty(Host.Tiles);
    }

    [Fact]
    public void ConfiguredQueryKeyOpensAndNoneShowsNoHint()
    {
        World world = Game.Load();
        Plugin.QueryKey.Value = Key.R;
        // Changing the setting is written straight to the config file.
        Assert.Contains("QueryKey = R\n", File.ReadAllText(Game.ConfigPath));
        Host.Aim("Flour");
        Assert.Equal("R", Host.Hint.GetComponentInChildren<ControlSlot>().textBinding.text);
        // The old key C no longer opens the panel once R is configured.
        Host.Press(Key.C);
        Assert.False(world.UI.panelRecipes.activeInHierarchy);
        Host.Press(Key.R);
        Assert.Equal("Flour", world.UI.textRecipeOutput.text);
        Host.Press(Key.Escape);
        Plugin.QueryKey.Value = Key.None;
        // With Key.None there is no key to show, so the hint stays hidden.
        Host.Frames(3);
        Assert.Null(Host.Hint);
    }
}
