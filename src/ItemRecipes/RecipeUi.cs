using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ItemRecipes;

// Rendering helpers for the tracked-ingredient HUD and the recipe detail panel.
internal static class RecipeUi
{

    // Give every row's count column the same width and shrink long counts rather than wrapping them.
    // When the parent has no layout group, the text is shifted so that it keeps its right edge.
    internal static void FitAmount(IngredientTile row)
    {
        var text = row.textTrailing; const float width = 112;
        text.textWrappingMode = TextWrappingModes.NoWrap;
        text.enableAutoSizing = true;
        // Auto-sizing only shrinks, down to 75% of the current size, never above it.
        text.fontSizeMax = text.fontSize; text.fontSizeMin = text.fontSize * 0.75f;
        text.alignment = TextAlignmentOptions.MidlineRight;
        var rect = text.rectTransform;
        float shift = width - rect.rect.width;
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        if (rect.parent.GetComponent<LayoutGroup>() == null)
            rect.anchoredPosition -= new Vector2(shift * (1 - rect.pivot.x), 0);
        // The layout element makes a parent layout group give the same 112 width.
        var layout = text.GetComponent<LayoutElement>() ?? text.gameObject.AddComponent<LayoutElement>();
        layout.minWidth = layout.preferredWidth = width; layout.flexibleWidth = 0;
    }

    internal static TextMeshProUGUI CreateText(TextMeshProUGUI source, Transform parent, string name, float size)
    {
        var obj = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI));
        obj.transform.SetParent(parent, false);
        var text = obj.GetComponent<TextMeshProUGUI>();
        text.font = source.font; text.fontSharedMaterial = source.fontSharedMaterial;
        text.color = source.color; text.fontSize = size; text.fontStyle = source.fontStyle;
        // Text never takes clicks, and overlong text ends in an ellipsis rather than wrapping.
        text.raycastTarget = false; text.textWrappingMode = TextWrappingModes.NoWrap; text.overflowMode = TextOverflowModes.Ellipsis;
        return text;
    }

    // A small image button with a tooltip; transparent when no sprite is given.
    internal static Button IconButton(Transform parent, string name, Sprite sprite = null)
    {
        var obj = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button), typeof(TooltipTrigger));
        obj.transform.SetParent(parent, false);
        ((RectTransform)obj.transform).sizeDelta = new Vector2(32, 32);
        var image = obj.GetComponent<Image>(); image.sprite = sprite; image.preserveAspect = true;
        // A clear image is still the raycast target, so the button stays clickable.
        if (sprite == null) image.color = Color.clear;
        var button = obj.GetComponent<Button>(); button.targetGraphic = image;
        return button;
    }
}
