/*
 * Counts the complete items the local player holds and shows them against a recipe's ingredients
 * in two places: the detail panel's ingredient rows and a HUD for one pinned recipe. The UI layer
 * calls BeginDetails once a recipe's ingredient rows exist, FinishDetails to add the
 * craftable-count text and pin button, and EndDetails when the panel closes, while Tick is called
 * with the player's inventory. Refresh rebuilds the shared owned dictionary from the inventory
 * slots, then repaints both row lists and both craftable counts from that one snapshot. Toggle
 * saves the pinned recipe's key to plugin config, and Restore rebuilds the HUD for a recipe passed
 * in without writing config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecipes;

// Keeps complete inventory counts, a detail-panel pin toggle and a compact ingredient HUD.
internal sealed class RecipeTracker
{
    private readonly UIManager ui;
    private RecipeSO selected;
    private RecipeSO pinned;
    private TMPro.TextMeshProUGUI summary;
    private Button pinButton;
    private RectTransform hud;
    private IngredientTile hudOutput;
    /// <summary>
    /// Detail rows paired with their recipe ingredients in recipe order; hudRows instead holds one
    /// row per distinct item with the amounts summed.
    /// </summary>
    private readonly List<(IngredientTile row, Ingredient ingredient)> details = new();
    private readonly List<(IngredientTile row, Ingredient ingredient)> hudRows = new();
    private PlayerInventory inventory;
    /// <summary>
    /// Item id to the number of complete items held, rebuilt on each Refresh; missing ids read as
    /// 0.
    /// </summary>
    private readonly Dictionary<long, long> owned = new();
    /// <summary>
    /// Compared against unscaled time, so the throttle keeps running when the game's time scale is
    /// 0.
    /// </summary>
    private float nextRefresh;

    internal RecipeTracker(UIManager ui) { this.ui = ui; }
    private static string Text(string zh, string en) => RecipeBrowser.Text(zh, en);

    internal void Restore(RecipeSO recipe)
    {
        pinned = recipe;
        // The HUD is built inactive; Tick makes it visible once the local player is ready.
        if (pinned != null) BuildHud();
    }

    internal void BeginDetails(RecipeSO recipe)
    {
        EndDetails();
        selected = recipe;
        // Assumes the recipe's ingredient rows are the last children of the list: with 5 children
        // and 3 ingredients, rows 2, 3 and 4 are used.
        int first = ui.listRecipeIngredients.childCount - recipe.ingredients.Count;
        for (int i = 0; i < recipe.ingredients.Count; i++)
        {
            var row = ui.listRecipeIngredients.GetChild(first + i).GetComponent<IngredientTile>();
            RecipeUi.FitAmount(row);
            details.Add((row, recipe.ingredients[i]));
        }
    }

    internal void FinishDetails(RecipeSO recipe)
    {
        // Created once and reused; anchored along the output text's bottom edge with a top pivot,
        // so it sits 2 units below it, 24 high.
        if (summary == null)
        {
            summary = RecipeUi.CreateText(ui.textRecipeOutput, ui.textRecipeOutput.transform,
                "CraftableCount", ui.textRecipeOutput.fontSize * 0.65f);
            var rect = summary.rectTransform;
            rect.anchorMin = Vector2.zero; rect.anchorMax = new Vector2(1, 0);
            rect.pivot = new Vector2(0.5f, 1); rect.sizeDelta = new Vector2(0, 24);
            rect.anchoredPosition = new Vector2(0, -2);
            summary.alignment = TMPro.TextAlignmentOptions.Top;
        }
        if (pinButton == null)
        {
            pinButton = RecipeUi.IconButton(ui.imageRecipeOutput.transform, "PinRecipe", ui.spriteTask);
            var rect = (RectTransform)pinButton.transform;
            rect.anchorMax = rect.anchorMin = Vector2.one;
            rect.anchoredPosition = new Vector2(20, 10);
        }
        summary.gameObject.SetActive(true); pinButton.gameObject.SetActive(true);
        // The button is reused across recipes, so old listeners are removed and only the current
        // recipe is toggled.
        pinButton.onClick.RemoveAllListeners(); pinButton.onClick.AddListener(() => Toggle(recipe));
        Refresh();
        // Link the visible recipe buttons and the pin button for keyboard and controller navigation.
        var visible = ui.listRecipes.GetComponentsInChildren<ListButton>()
            .Where(b => b.gameObject.activeInHierarchy).ToList();
        foreach (var child in visible)
        {
            var nav = child.button.navigation; nav.selectOnRight = pinButton; child.button.navigation = nav;
        }
        var pinNav = pinButton.navigation;
        // Left navigation goes to the first visible recipe button, or to nothing when none is
        // visible.
        pinNav.mode = Navigation.Mode.Explicit; pinNav.selectOnLeft = visible.FirstOrDefault()?.button;
        pinButton.navigation = pinNav;
    }

    internal void EndDetails()
    {
        // Objects are hidden, not destroyed, so FinishDetails can reuse them for the next recipe.
        selected = null; details.Clear();
        if (summary != null) summary.gameObject.SetActive(false);
        if (pinButton != null) pinButton.gameObject.SetActive(false);
    }

    // Reads inventory only for the spawned local player, at most every 0.2 seconds.
    internal void Tick(PlayerInventory playerInventory)
    {
        inventory = playerInventory;
        bool ready = inventory != null && inventory.IsSpawned && inventory.IsLocalPlayer;
        // Visibility is updated on every call, ahead of the throttle, so the HUD hides at once
        // while any panel is open.
        if (hud != null) hud.gameObject.SetActive(ready && !ui.IsAnyPanelActive());
        if (!ready || GameManager.Instance == null || Time.unscaledTime < nextRefresh) return;
        // At most five refreshes per second.
        nextRefresh = Time.unscaledTime + 0.2f;
        // Nothing to update unless a recipe is pinned or shown in the details panel.
        if (pinned != null || selected != null) Refresh();
    }

    private void ReadInventory()
    {
        owned.Clear();
        // Refresh is also reached from Toggle outside Tick, so the readiness checks repeat here;
        // owned is already cleared, so a failed check leaves every count at 0.
        if (GameManager.Instance == null || inventory == null || !inventory.IsSpawned || !inventory.IsLocalPlayer || inventory.slots == null) return;
        foreach (var slot in inventory.slots)
        {
            if (slot.itemId == -1 || slot.amount <= 0) continue;
            var item = GameManager.Instance.GetItemById(slot.itemId);
            if (item == null) continue;
            // Only products with a positive maxDays can expire; an expired slot counts as no
            // complete items.
            bool expired = item is ProductSO product && product.maxDays > 0 && slot.dayCounter >= product.maxDays;
            long complete = RecipeMath.CompleteItems(slot.amount, item.amount, item.stackSize, expired);
            // Counts from several slots of the same item add up: two slots each holding one full
            // package give 2.
            owned[item.id] = (owned.TryGetValue(item.id, out long have) ? have : 0) + complete;
        }
    }

    /// <summary>
    /// Ingredients are passed unmerged; RecipeMath groups repeated item ids itself.
    /// </summary>
    private long Craftable(RecipeSO recipe) => RecipeMath.Craftable(
        recipe.ingredients.Select(i => (i.itemSO.id, i.amount)), owned, recipe.amount);

    private void Refresh()
    {
        ReadInventory();
        UpdateRows(details); UpdateRows(hudRows);
        if (selected != null && summary != null)
        {
            summary.text = Text("可制作 x", "Can make x") + Craftable(selected);
            if (pinButton != null)
            {
                // Tooltip and tint show whether the shown recipe is the pinned one: white when
                // pinned, muted brown otherwise.
                pinButton.GetComponent<TooltipTrigger>().content = selected == pinned
                    ? Text("取消固定", "Unpin recipe") : Text("固定配方", "Pin recipe");
                pinButton.GetComponent<Image>().color = selected == pinned
                    ? Color.white : new Color(0.65f, 0.55f, 0.42f, 0.8f);
            }
        }
        if (pinned != null && hudOutput != null)
        {
            hudOutput.BuildTile(pinned.output.sprite, pinned.output.GetLocalizedName(),
                Text("可制作 x", "Can make x") + Craftable(pinned));
            // Re-placed on each refresh because panels in the top-right corner can open or close
            // between refreshes.
            PositionHud();
        }
    }

    private void UpdateRows(List<(IngredientTile row, Ingredient ingredient)> rows)
    {
        foreach (var (row, ingredient) in rows)
        {
            // Skips rows whose objects were destroyed or ingredients without an item.
            if (row == null || ingredient.itemSO == null) continue;
            owned.TryGetValue(ingredient.itemSO.id, out long have);
            row.BuildTile(ingredient.itemSO.sprite, ingredient.itemSO.GetLocalizedName(), $"{have} / {ingredient.amount}");
            // Green when the owned count covers the row's amount, red otherwise: holding 3 of 5
            // shows "3 / 5" in red.
            row.textTrailing.color = have >= ingredient.amount ? new Color(0.25f, 0.72f, 0.43f) : new Color(0.95f, 0.44f, 0.36f);
        }
    }

    private void Toggle(RecipeSO recipe)
    {
        // Only one recipe is tracked at a time, so pinning replaces the previous choice.
        pinned = pinned == recipe ? null : recipe;
        // Unpinning stores an empty key.
        Plugin.PinnedRecipe.Value = pinned != null ? RecipeCatalog.Key(pinned) : "";
        // BuildHud only creates empty rows; Refresh fills in icons, names and counts.
        BuildHud(); Refresh();
        Plugin.Log.LogDebug(pinned != null ? $"Pinned recipe: {recipe.name}." : "Recipe unpinned.");
    }

    private void BuildHud()
    {
        // Destroy takes effect at the end of the frame, so the old HUD is also deactivated to hide
        // it straight away.
        if (hud != null) { hud.gameObject.SetActive(false); UnityEngine.Object.Destroy(hud.gameObject); }
        hudRows.Clear(); hud = null;
        if (pinned == null) return;
        var obj = new GameObject("ItemRecipesTracker", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter), typeof(CanvasGroup));
        hud = (RectTransform)obj.transform; hud.SetParent(ui.canvasScaler.transform, false);
        hud.anchorMin = hud.anchorMax = hud.pivot = Vector2.one;
        // The HUD neither catches clicks nor takes focus, so it never blocks the game UI beneath
        // it.
        obj.GetComponent<CanvasGroup>().blocksRaycasts = false; obj.GetComponent<CanvasGroup>().interactable = false;
        var layout = obj.GetComponent<VerticalLayoutGroup>(); layout.spacing = 4; layout.childControlWidth = layout.childControlHeight = true;
        layout.childForceExpandWidth = true; layout.childForceExpandHeight = false;
        obj.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        hudOutput = AddHudRow();
        // One row per distinct item: entries needing 2 and 3 of the same item become a single row
        // needing 5.
        foreach (var group in pinned.ingredients.GroupBy(i => i.itemSO.id))
        {
            var ingredient = new Ingredient { itemSO = group.First().itemSO, amount = group.Sum(i => i.amount) };
            hudRows.Add((AddHudRow(), ingredient));
        }
        // Starts hidden; Tick decides when to show it.
        obj.SetActive(false);
    }

    private IngredientTile AddHudRow()
    {
        var obj = new GameObject("TrackedIngredient", typeof(RectTransform), typeof(LayoutElement), typeof(IngredientTile));
        obj.transform.SetParent(hud, false); SetHeight(obj, 42);
        var row = obj.GetComponent<IngredientTile>();
        var icon = new GameObject("Icon", typeof(RectTransform), typeof(Image));
        icon.transform.SetParent(obj.transform, false); row.imageIcon = icon.GetComponent<Image>();
        row.imageIcon.raycastTarget = false;
        row.textTitle = RecipeUi.CreateText(ui.textCoins, obj.transform, "Name", 20);
        row.textTrailing = RecipeUi.CreateText(ui.textCoins, obj.transform, "Count", 20);
        ConfigureHudColumns(row, 132);
        return row;
    }

    private static void ConfigureHudColumns(IngredientTile row, float numberWidth)
    {
        var icon = row.imageIcon.rectTransform; icon.pivot = icon.anchorMin = icon.anchorMax = new Vector2(0, 0.5f);
        icon.anchoredPosition = Vector2.zero; icon.sizeDelta = new Vector2(34, 34); row.imageIcon.preserveAspect = true;
        var name = row.textTitle.rectTransform; name.anchorMin = Vector2.zero; name.anchorMax = Vector2.one;
        // The name fills the space between the 34-wide icon plus a 10-unit gap and the count
        // column plus an 8-unit gap.
        name.offsetMin = new Vector2(44, 0); name.offsetMax = new Vector2(-numberWidth - 8, 0);
        var amount = row.textTrailing.rectTransform; amount.anchorMin = new Vector2(1, 0); amount.anchorMax = Vector2.one;
        amount.offsetMin = new Vector2(-numberWidth, 0); amount.offsetMax = Vector2.zero;
        row.textTitle.alignment = TMPro.TextAlignmentOptions.MidlineLeft;
        row.textTrailing.alignment = TMPro.TextAlignmentOptions.MidlineRight;
    }

    private static void SetHeight(GameObject obj, float height)
    {
        var layout = obj.GetComponent<LayoutElement>() ?? obj.AddComponent<LayoutElement>();
        // Fixed height with no flexible growth, so the vertical layout never stretches a row.
        layout.minHeight = layout.preferredHeight = height; layout.flexibleHeight = 0;
    }

    // Places the HUD in the top-right corner, below any short active panel occupying that corner.
    private void PositionHud()
    {
        if (hud == null) return;
        var root = (RectTransform)ui.canvasScaler.transform;
        // Width is 26% of the canvas, clamped: 1920 wide gives 499, clamped to 380; 1000 wide
        // gives 260, raised to 280. The default top offset is 80.
        float width = Mathf.Clamp(root.rect.width * 0.26f, 280, 380), top = 80;
        foreach (var obstacle in new[] { ui.panelStats, ui.panelTutorial, ui.panelNotifications, ui.taskLogHint })
        {
            if (obstacle == null || !obstacle.activeInHierarchy || obstacle.transform is not RectTransform r) continue;
            var corners = new Vector3[4]; r.GetWorldCorners(corners);
            // Corners 0 and 2 are the bottom-left and top-right, converted into the canvas root's
            // local space.
            var min = root.InverseTransformPoint(corners[0]); var max = root.InverseTransformPoint(corners[2]);
            bool shortPanel = max.y - min.y < root.rect.height * 0.4f;
            // A panel pushes the HUD down when it is shorter than 40% of the canvas, reaches into
            // the HUD's column within 24 units of the right edge, and has its bottom in the upper
            // half; top becomes the distance from the canvas top to that bottom plus 16.
            if (shortPanel && max.x > root.rect.xMax - width - 24 && min.y > root.rect.center.y) top = Mathf.Max(top, root.rect.yMax - min.y + 16);
        }
        hud.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        // With anchor and pivot at the top-right, this offset sits 24 in from the right edge and
        // top units below the top.
        hud.anchoredPosition = new Vector2(-24, -top);
    }

    internal void Dispose()
    {
        // Destroys every object this tracker created, whether or not it is currently shown.
        if (hud != null) UnityEngine.Object.Destroy(hud.gameObject);
        if (summary != null) UnityEngine.Object.Destroy(summary.gameObject);
        if (pinButton != null) UnityEngine.Object.Destroy(pinButton.gameObject);
    }
}
