/*
 * Adds an in-game recipe lookup to the game UI. Each frame the browser picks an item from what the
 * camera ray hits, or else from the held item, and shows a key hint. When the query key is
 * pressed, it fills the game's own recipes panel with every recipe that makes, uses or is crafted
 * on that item. Recipes come from a catalog built once, by reflection, from the recipe lists on
 * station block prefabs. Clicking an ingredient tile pushes the current item, selected recipe and
 * scroll positions onto a history stack, so the back button or TryGoBack can reopen the earlier
 * page. EndQuery clears that history and restores the scrollbar settings the browser changed,
 * unless it runs during Open's own panel opening.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Unity.Netcode;

namespace ItemRecipes
{
    public sealed class RecipeBrowser : MonoBehaviour
    {
        /// <summary>
        /// True only when a locale is selected and its code begins with "zh"; with no locale yet,
        /// English text is used.
        /// </summary>
        static bool Chinese => LocalizationSettings.SelectedLocale != null &&
                               LocalizationSettings.SelectedLocale.Identifier.Code.StartsWith("zh");
        /// <summary>
        /// Picks between the two strings on every call, so text follows a language change the next
        /// time it is built.
        /// </summary>
        internal static string Text(string zh, string en) => Chinese ? zh : en;
        private UIManager ui;
        private RecipeCatalog catalog;
        /// <summary>
        /// Catalog entries for the item currently shown; Stations and AddStationDetails read it, so
        /// it must stay the set Open loaded.
        /// </summary>
        private List<RecipeCatalog.Entry> matches = new List<RecipeCatalog.Entry>();
        private GameObject hint;
        private TextMeshProUGUI hintText;
        private ControlSlot hintKey;
        private ItemSO target;
        /// <summary>
        /// Unscaled time before which the look target is not recomputed, so raycasts run at most
        /// about every 0.12 seconds unless the query key is pressed.
        /// </summary>
        private float nextTargetCheck;
        /// <summary>
        /// Growth text from the last raycast, written over the interaction subtitle each frame
        /// while it is nonempty.
        /// </summary>
        private string growthHint = "";
        /// <summary>
        /// True while the recipes panel holds a query built by Open rather than the game's own
        /// list.
        /// </summary>
        private bool showingQuery;
        private RecipeTracker tracker;
        /// <summary>
        /// Set on the first frame with a ready local inventory, so the saved pin is restored once
        /// per browser.
        /// </summary>
        private bool restoredPin;
        /// <summary>
        /// True only while Open is inside OpenRecipesPanel, so that EndQuery, if it runs within
        /// that call, skips clearing history, selection and saved scrollbar state.
        /// </summary>
        private bool openingQuery;
        private ItemSO currentItem;
        private RecipeSO selectedRecipe;
        /// <summary>
        /// Earlier pages for going back: the item, its chosen recipe, and one vertical scroll
        /// position per ScrollRect in the panel, in GetComponentsInChildren order.
        /// </summary>
        private readonly Stack<(ItemSO Item, RecipeSO Recipe, float[] Scroll)> history =
            new Stack<(ItemSO, RecipeSO, float[])>();
        /// <summary>
        /// Original alpha, blocksRaycasts and interactable of each scrollbar CanvasGroup hidden by
        /// Open; each is saved only once and restored by EndQuery.
        /// </summary>
        private readonly Dictionary<CanvasGroup, (float, bool, bool)> scrollbars =
            new Dictionary<CanvasGroup, (float, bool, bool)>();
        /// <summary>
        /// Original vertical scrollbar visibility and viewport offsetMax of each ScrollRect changed
        /// by Open, restored by EndQuery.
        /// </summary>
        private readonly Dictionary<ScrollRect, (ScrollRect.ScrollbarVisibility Mode, Vector2 ViewportMax)> scrollLayouts =
            new Dictionary<ScrollRect, (ScrollRect.ScrollbarVisibility, Vector2)>();
        private Button backButton;
        private void Awake()
        {
            // The browser sits on the same object as UIManager, whose panels and prefabs it
            // reuses.
            ui = GetComponent<UIManager>();
            tracker = new RecipeTracker(ui);
            Plugin.Log.LogInfo("Native recipe browser attached to the game UI.");
        }
        private void LateUpdate()
        {
            // If the panel is no longer shown while a query is marked open, the query is ended
            // here and the scrollbars are restored.
            if (showingQuery && !ui.panelRecipes.activeInHierarchy) EndQuery();
            NetworkManager net = NetworkManager.Singleton;
            // Without a network manager that is a client there is no local player, so the
            // early-out below runs.
            NetworkObject player = net && net.IsClient ? net.LocalClient?.PlayerObject : null;
            PlayerInventory inventory = player != null ? player.GetComponent<PlayerInventory>() : null;
            // Until the game, a spawned local inventory with slots and its interaction component
            // exist, the tracker is ticked with null, the target and growth text are dropped and
            // the hint is hidden.
            if (GameManager.Instance == null || inventory == null || !inventory.IsSpawned ||
                !inventory.IsLocalPlayer || inventory.slots == null || inventory.slots.Count == 0 ||
                inventory.playerInteraction == null)
            {
                tracker.Tick(null);
                target = null;
                growthHint = "";
                if (hint != null) hint.SetActive(false);
                return;
            }
            // The pin is restored here, not in Awake, because building the catalog needs
            // GameManager.Instance, which is checked non-null just above.
            if (!restoredPin)
            {
                restoredPin = true;
                if (!string.IsNullOrEmpty(Plugin.PinnedRecipe.Value))
                {
                    if (catalog == null) catalog = new RecipeCatalog(GameManager.Instance.itemDatabase);
                    // FindPinned gives null when no catalog recipe has the saved key, and Restore
                    // receives that null as is.
                    tracker.Restore(catalog.FindPinned(Plugin.PinnedRecipe.Value));
                }
            }
            tracker.Tick(inventory);
            // While any game panel is open, the hint is hidden and no query starts, though the
            // tracker above has still ticked.
            if (ui.IsAnyPanelActive())
            {
                if (hint != null) hint.SetActive(false);
                return;
            }
            // A key setting of None disables the query key, and without a keyboard no key can be
            // read.
            KeyControl key = Keyboard.current != null && Plugin.QueryKey.Value != Key.None
                ? Keyboard.current[Plugin.QueryKey.Value] : null;
            bool pressed = key != null && key.wasPressedThisFrame;
            // Example: after a check at t=5.00, the next raycast waits until t=5.12 unless the key
            // goes down first, so a press always uses a fresh target.
            if (Time.unscaledTime >= nextTargetCheck || pressed)
            {
                target = FindTarget(inventory, out growthHint);
                nextTargetCheck = Time.unscaledTime + 0.12f;
                // The hint uses the keyboard's display name for the key, falling back to the enum
                // name when no key control exists.
                UpdateHint(inventory, key?.displayName ?? Plugin.QueryKey.Value.ToString());
            }
            // Reapplied every frame, not only at raycast time, while the interaction prompt is
            // visible.
            if (growthHint.Length > 0 && inventory.playerInteraction.interactionUI.activeInHierarchy)
                inventory.playerInteraction.textSubtitle.text = growthHint;
            if (pressed && target != null) Open(target);
        }
        /// <summary>
        /// Casts from the viewport center with the interactor's own reach and layer mask, ignoring
        /// triggers, then maps the hit to an item in a fixed order; when nothing yields an item,
        /// the held item is returned.
        /// </summary>
        private static ItemSO FindTarget(PlayerInventory inventory, out string growth)
        {
            growth = "";
            Camera camera = Camera.main;
            PlayerInteraction interactor = inventory.playerInteraction;
            if (camera && interactor &&
                Physics.Raycast(camera.ViewportPointToRay(Vector3.one / 2f), out RaycastHit hit,
                                interactor.interactionDistance, interactor.layerMask,
                                QueryTriggerInteraction.Ignore))
            {
                Interactable interactable = hit.collider.GetComponentInParent<Interactable>();
                // Growth text is taken from any hit, even one that maps to no item below.
                growth = GrowthInfo.Describe(interactable);
                // A resource counts only when it needs no tool and is not yet harvested; otherwise
                // the later checks or the held item apply.
                if (interactable is Resource resource &&
                    resource.requiredTools.Count == 0 && !resource.isHarvested.Value)
                    return resource.outputItem;
                if (interactable is BlockDirt dirt)
                {
                    // A dirt block maps to its seed's product, only if a seed is found.
                    var seed = GrowthInfo.Seed(dirt);
                    if (seed != null) return seed.productSO;
                }
                if (interactable is BlockTree tree && tree.blockSO is TreeSO treeSO)
                    return treeSO.productSO;
                if (interactable is Item worldItem && worldItem.itemSO)
                    return worldItem.itemSO;
                if (interactable is Purchasable purchasable && purchasable.itemSO)
                    return purchasable.itemSO;
                // Block is tested last, so any hit matched by an earlier test has already
                // returned.
                if (interactable is Block worldBlock && worldBlock.blockSO)
                    return worldBlock.blockSO;
            }
            return inventory.GetCurrentItemSO();
        }
        /// <summary>
        /// Creates the hint slot lazily by cloning the inventory's control hint prefabs, then shows
        /// it only when a key is set, a target exists, and neither mobile controls nor a gamepad
        /// are in use.
        /// </summary>
        private void UpdateHint(PlayerInventory inventory, string keyName)
        {
            if (hint == null)
            {
                hint = Object.Instantiate(inventory.prefabControlHintSlot,
                                          inventory.controlHintPanel.transform);
                hint.name = "ItemRecipesHint";
                hintText = hint.GetComponentInChildren<TextMeshProUGUI>();
                hintKey = Object.Instantiate(inventory.prefabControlHintImage,
                                             hint.transform).GetComponent<ControlSlot>();
            }
            bool show = Plugin.QueryKey.Value != Key.None && target &&
                        !ui.mobileControls.activeInHierarchy &&
                        !InputManager.Instance.isUsingGamepad;
            hint.SetActive(show);
            if (!show) return;
            // The hint panel is switched on too, since the new slot is its child.
            inventory.controlHintPanel.SetActive(true);
            hintText.text = Text("配方", "Recipes");
            // The key is drawn as uppercase text on the key background, with the image binding
            // hidden.
            hintKey.textBinding.text = keyName.ToUpperInvariant();
            hintKey.textBinding.gameObject.SetActive(true);
            hintKey.imageBinding.gameObject.SetActive(false);
            hintKey.imageBackground.enabled = true;
        }
        /// <summary>
        /// Fills the game's recipes panel for one item; when reopened from history, it preselects
        /// the earlier recipe and schedules the earlier scroll positions.
        /// </summary>
        private void Open(ItemSO item, RecipeSO selection = null, float[] positions = null)
        {
            if (catalog == null) catalog = new RecipeCatalog(GameManager.Instance.itemDatabase);
            matches = catalog.Find(item);
            // Distinct folds a recipe found on several stations into one row; recipes that output
            // the item come first, then the rest by localized output name.
            var recipes = matches.Select(e => e.Recipe).Distinct()
                .OrderBy(r => r.output.id == item.id ? 0 : 1)
                .ThenBy(r => r.output.GetLocalizedName()).ToList();
            TooltipSystem.Hide();
            // Old rows are hidden, not destroyed, so only the rows OpenRecipesPanel adds are
            // counted from the end of the list below.
            foreach (Transform child in ui.listRecipes) child.gameObject.SetActive(false);
            openingQuery = true;
            // The flag is reset in finally, so an exception in the panel code cannot leave
            // EndQuery skipping its cleanup.
            try { ui.OpenRecipesPanel(recipes); } finally { openingQuery = false; }
            showingQuery = true;
            currentItem = item;
            selectedRecipe = null;
            // New rows are taken as the last children; for example, 7 children and 3 recipes give
            // a first index of 4.
            int first = ui.listRecipes.childCount - recipes.Count;
            for (int i = 0; i < recipes.Count; i++)
            {
                RecipeSO recipe = recipes[i];
                ListButton row = ui.listRecipes.GetChild(first + i).GetComponent<ListButton>();
                string mode = recipe.output.id == item.id
                    ? Text("制作来源", "Made from") : Text("用于制作", "Used in");
                // When the item is a station for this recipe, this label replaces the made-from
                // and used-in labels.
                if (matches.Any(e => e.Recipe == recipe && e.Station.id == item.id))
                    mode = Text("设备配方", "Machine recipe");
                row.textSubtitle.gameObject.SetActive(true);
                // Both the click and the selection callbacks show the recipe's ingredients, so
                // navigating without a mouse updates the details too.
                row.BuildButton(recipe.output.GetLocalizedName(),
                                mode + " - " + Stations(recipe),
                                "x" + recipe.amount, recipe.output.sprite, null,
                                () => ui.UpdateRecipeIngredients(recipe),
                                () => ui.UpdateRecipeIngredients(recipe), default);
                row.textTitle.alignment = TextAlignmentOptions.TopLeft;
                row.textSubtitle.textWrappingMode = TextWrappingModes.NoWrap;
                row.textSubtitle.overflowMode = TextOverflowModes.Ellipsis;
            }
            if (recipes.Count > 0)
            {
                // A recipe from history is reselected only if it is still among the results;
                // otherwise the first row is shown.
                RecipeSO shown = selection != null && recipes.Contains(selection)
                    ? selection : recipes[0];
                ui.listRecipes.GetChild(first + recipes.IndexOf(shown))
                  .GetComponent<ListButton>().button.Select();
                ui.UpdateRecipeIngredients(shown);
            }
            else
            {
                // With no recipes, ShowEmpty adds a disabled placeholder row instead.
                ShowEmpty(item);
            }
            // Keep long lists visually continuous while retaining wheel/drag input.
            foreach (ScrollRect scroll in ui.panelRecipes.GetComponentsInChildren<ScrollRect>(true))
            {
                scroll.verticalNormalizedPosition = 1f;
                // Each ScrollRect's layout is saved only the first time, so repeated queries keep
                // the true original for EndQuery.
                if (scroll.verticalScrollbar != null && scroll.viewport != null && !scrollLayouts.ContainsKey(scroll))
                {
                    scrollLayouts.Add(scroll, (scroll.verticalScrollbarVisibility, scroll.viewport.offsetMax));
                    scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
                    scroll.SetLayoutHorizontal();
                    // The viewport's right offset is zeroed, so the content also takes the width
                    // the scrollbar used; the top offset is kept.
                    scroll.viewport.offsetMax = new Vector2(0f, scroll.viewport.offsetMax.y);
                }
                foreach (Scrollbar bar in new[] { scroll.verticalScrollbar, scroll.horizontalScrollbar })
                {
                    if (bar == null) continue;
                    // Scrollbars are hidden through a CanvasGroup, added if missing, which fades
                    // them out and stops clicks without disabling them.
                    var group = bar.GetComponent<CanvasGroup>() ?? bar.gameObject.AddComponent<CanvasGroup>();
                    if (!scrollbars.ContainsKey(group)) scrollbars.Add(group, (group.alpha, group.blocksRaycasts, group.interactable));
                    group.alpha = 0f;
                    group.blocksRaycasts = group.interactable = false;
                }
            }
            UpdateBackButton();
            // The scroll restore runs in a coroutine because it must wait a frame for the new rows
            // to be laid out.
            if (positions != null) StartCoroutine(RestoreScroll(item, positions));
            Plugin.Log.LogDebug($"Recipe query: item={item.itemName}, matches={recipes.Count}.");
        }
        /// <summary>
        /// Nothing is pushed when no query is open or when the item is the one already shown.
        /// </summary>
        private void OpenIngredient(ItemSO item)
        {
            if (currentItem == null || currentItem == item) return;
            ScrollRect[] scrolls = ui.panelRecipes.GetComponentsInChildren<ScrollRect>(true);
            // Positions are saved per ScrollRect in the same component order that RestoreScroll
            // reads them.
            history.Push((currentItem, selectedRecipe,
                          scrolls.Select(s => s.verticalNormalizedPosition).ToArray()));
            Open(item);
        }
        /// <summary>
        /// Returns true only when a previous page was reopened. It refuses while any overlay panel
        /// exists or when the recipes panel is not the last open, closable panel.
        /// </summary>
        internal bool TryGoBack()
        {
            if (!showingQuery || !ui.panelRecipes.activeInHierarchy || history.Count == 0) return false;
            if (Object.FindObjectsOfType<OverlayPanel>().Length > 0) return false;
            Panel top = ui.panels.LastOrDefault(p => p.closeInputEnabled && p.gameObject.activeInHierarchy);
            if (top?.gameObject != ui.panelRecipes) return false;
            var page = history.Pop();
            Open(page.Item, page.Recipe, page.Scroll);
            return true;
        }
        /// <summary>
        /// Waits one frame and stops if the query ended or moved to another item meanwhile. It then
        /// forces a canvas layout pass and applies the saved positions by index, ignoring any extra
        /// ScrollRects or extra positions.
        /// </summary>
        private IEnumerator RestoreScroll(ItemSO item, float[] positions)
        {
            yield return null;
            if (!showingQuery || currentItem != item) yield break;
            Canvas.ForceUpdateCanvases();
            ScrollRect[] scrolls = ui.panelRecipes.GetComponentsInChildren<ScrollRect>(true);
            for (int i = 0; i < scrolls.Length && i < positions.Length; i++)
                scrolls[i].verticalNormalizedPosition = positions[i];
        }
        /// <summary>
        /// Builds the back arrow once on the recipe output image, anchored at its top-left corner
        /// and offset by (-20, 10). Later calls only refresh its tooltip language and show it while
        /// history is nonempty.
        /// </summary>
        private void UpdateBackButton()
        {
            if (backButton == null)
            {
                backButton = RecipeUi.IconButton(ui.imageRecipeOutput.transform, "PreviousQuery");
                RectTransform layout = (RectTransform)backButton.transform;
                layout.anchorMin = layout.anchorMax = new Vector2(0f, 1f);
                layout.anchoredPosition = new Vector2(-20f, 10f);
                TextMeshProUGUI arrow = RecipeUi.CreateText(ui.textRecipeOutput, layout, "Arrow", 26f);
                arrow.text = "←";
                arrow.alignment = TextAlignmentOptions.Center;
                arrow.rectTransform.anchorMin = Vector2.zero;
                arrow.rectTransform.anchorMax = Vector2.one;
                arrow.rectTransform.offsetMin = arrow.rectTransform.offsetMax = Vector2.zero;
                // The listener discards TryGoBack's result, so a refused go-back does nothing.
                backButton.onClick.AddListener(() => TryGoBack());
            }
            backButton.GetComponent<TooltipTrigger>().content = Text("返回", "Back");
            backButton.gameObject.SetActive(history.Count > 0);
        }
        /// <summary>
        /// Joins, with commas, the localized name of each distinct station for the recipe among the
        /// current matches.
        /// </summary>
        private string Stations(RecipeSO recipe) => string.Join(", ", matches
            .Where(e => e.Recipe == recipe).Select(e => e.Station.GetLocalizedName()).Distinct());
        /// <summary>
        /// Makes each ingredient tile a button that opens that ingredient's query, then appends one
        /// tile per station and one for production time. All of this runs between the tracker's
        /// BeginDetails and FinishDetails calls.
        /// </summary>
        internal void AddStationDetails(RecipeSO recipe)
        {
            if (!showingQuery) return;
            selectedRecipe = recipe;
            tracker.BeginDetails(recipe);
            // The ingredient tiles are taken as the last children, one per ingredient, using the
            // same count-from-end rule Open uses for rows.
            int first = ui.listRecipeIngredients.childCount - recipe.ingredients.Count;
            for (int i = 0; i < recipe.ingredients.Count; i++)
            {
                ItemSO ingredient = recipe.ingredients[i].itemSO;
                GameObject tileObject = ui.listRecipeIngredients.GetChild(first + i).gameObject;
                Button button = tileObject.GetComponent<Button>() ?? tileObject.AddComponent<Button>();
                Image image = tileObject.GetComponent<Image>();
                if (image == null)
                {
                    image = tileObject.AddComponent<Image>();
                    // An added Image is transparent and only serves as the raycast target the
                    // button needs.
                    image.color = Color.clear;
                }
                image.raycastTarget = true;
                button.targetGraphic = image;
                // The ingredient is captured per iteration, so each tile opens its own item.
                button.onClick.AddListener(() => OpenIngredient(ingredient));
                var tooltip = tileObject.GetComponent<TooltipTrigger>() ?? tileObject.AddComponent<TooltipTrigger>();
                tooltip.content = Text("查看配方：", "Recipes: ") + ingredient.GetLocalizedName();
            }
            foreach (ItemSO station in matches.Where(e => e.Recipe == recipe).Select(e => e.Station).Distinct())
            {
                GameObject go = Object.Instantiate(ui.prefabIngredientTile, ui.listRecipeIngredients);
                go.GetComponent<IngredientTile>().BuildTile(station.sprite,
                                                           Text("制作设备：", "Station: ") + station.GetLocalizedName(), "");
            }
            // A production time tile is added only for a positive day count; for example,
            // requiredDays 3 shows "3 days".
            if (recipe.requiredDays > 0)
            {
                GameObject go = Object.Instantiate(ui.prefabIngredientTile, ui.listRecipeIngredients);
                IngredientTile tile = go.GetComponent<IngredientTile>();
                tile.BuildTile(recipe.output.sprite,
                               Text("制作时间", "Production time"),
                               recipe.requiredDays + Text(" 天", " days"));
                RecipeUi.FitAmount(tile);
            }
            tracker.FinishDetails(recipe);
        }
        /// <summary>
        /// Shows the item itself with one disabled row saying it has no recipes, after destroying
        /// any leftover ingredient tiles.
        /// </summary>
        private void ShowEmpty(ItemSO item)
        {
            ui.imageRecipeOutput.sprite = item.sprite;
            ui.textRecipeOutput.text = item.GetLocalizedName();
            foreach (Transform child in ui.listRecipeIngredients) Destroy(child.gameObject);
            ListButton row = Object.Instantiate(ui.prefabRecipeTile, ui.listRecipes).GetComponent<ListButton>();
            row.BuildButton(Text("暂无制作配方", "No crafting recipes"),
                            Text("此物品未出现在设备配方中", "This item is not in the machine recipes"), "",
                            item.sprite, null, null, null, default);
            row.button.interactable = false;
        }

        /// <summary>
        /// Always clears the query flag, ends tracker details and hides the back button. While Open
        /// is inside OpenRecipesPanel it stops there; otherwise it also clears history and restores
        /// the saved scrollbar and layout settings.
        /// </summary>
        internal void EndQuery()
        {
            showingQuery = false;
            tracker?.EndDetails();
            if (backButton != null) backButton.gameObject.SetActive(false);
            if (openingQuery) return;
            history.Clear();
            currentItem = null;
            selectedRecipe = null;
            foreach (KeyValuePair<CanvasGroup, (float alpha, bool blocks, bool interact)> bar in scrollbars)
            {
                // Entries whose objects were destroyed meanwhile are skipped.
                if (bar.Key == null) continue;
                bar.Key.alpha = bar.Value.alpha;
                bar.Key.blocksRaycasts = bar.Value.blocks;
                bar.Key.interactable = bar.Value.interact;
            }
            scrollbars.Clear();
            foreach (KeyValuePair<ScrollRect, (ScrollRect.ScrollbarVisibility Mode, Vector2 ViewportMax)> layout in scrollLayouts)
            {
                if (layout.Key == null || layout.Key.viewport == null) continue;
                layout.Key.verticalScrollbarVisibility = layout.Value.Mode;
                layout.Key.viewport.offsetMax = layout.Value.ViewportMax;
            }
            scrollLayouts.Clear();
        }

        /// <summary>
        /// Restores the panel settings first, then destroys the hint and back button this browser
        /// created and disposes the tracker.
        /// </summary>
        private void OnDestroy()
        {
            EndQuery();
            if (hint) Destroy(hint);
            if (backButton != null) Destroy(backButton.gameObject);
            tracker?.Dispose();
        }
    }

    /// <summary>
    /// Index of crafting recipes paired with the station blocks whose prefabs list them, built from
    /// the item database.
    /// </summary>
    internal sealed class RecipeCatalog
    {
        internal sealed class Entry
        {
            internal readonly RecipeSO Recipe;
            internal readonly ItemSO Station;
            internal Entry(RecipeSO recipe, ItemSO station) { Recipe = recipe; Station = station; }
        }

        private readonly List<Entry> entries = new List<Entry>();

        internal RecipeCatalog(IEnumerable<ItemSO> items)
        {
            // Only BlockSO items with a prefab are scanned; every Block on the prefab, including
            // inactive children, is read through a public field named recipes holding a
            // List<RecipeSO>.
            foreach (BlockSO station in items.OfType<BlockSO>())
            {
                if (!station.prefab) continue;
                foreach (Block block in station.prefab.GetComponentsInChildren<Block>(true))
                {
                    System.Reflection.FieldInfo field = block.GetType().GetField("recipes");
                    if (!(field?.GetValue(block) is List<RecipeSO> recipeList)) continue;
                    foreach (RecipeSO recipe in recipeList)
                    {
                        // Recipes with no output, a nonpositive amount, or any missing or
                        // nonpositive ingredient are dropped.
                        if (!recipe || !recipe.output || recipe.amount <= 0 || recipe.ingredients == null) continue;
                        if (!recipe.ingredients.All(i => i != null && i.itemSO && i.amount > 0)) continue;
                        // A recipe and station pair is stored once even if several blocks list it,
                        // while the same recipe on different stations gives separate entries.
                        if (!entries.Any(e => e.Recipe == recipe && e.Station.id == station.id))
                            entries.Add(new Entry(recipe, station));
                    }
                }
            }
            Plugin.Log.LogInfo($"Recipe catalog: {entries.Select(e => e.Recipe).Distinct().Count()} recipes, {entries.Select(e => e.Station.id).Distinct().Count()} machines.");
        }

        /// <summary>
        /// Matches by item id, not by reference: an entry counts when the item is its output, its
        /// station or any of its ingredients.
        /// </summary>
        internal List<Entry> Find(ItemSO item) => entries.Where(e =>
            e.Recipe.output.id == item.id || e.Station.id == item.id ||
            e.Recipe.ingredients.Any(i => i.itemSO && i.itemSO.id == item.id)).ToList();

        /// <summary>
        /// Text key used to save a pinned recipe, made from the asset name and output id; for
        /// example, an asset named Bread with output id 42 gives "Bread:42".
        /// </summary>
        internal static string Key(RecipeSO recipe)
        {
            return recipe.name + ":" + recipe.output.id;
        }

        /// <summary>
        /// Returns the first catalog recipe whose key equals the saved one, or null if none does.
        /// </summary>
        internal RecipeSO FindPinned(string key)
        {
            return entries.FirstOrDefault(e => Key(e.Recipe) == key)?.Recipe;
        }
    }
}
