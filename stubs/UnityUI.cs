// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMeshPro (TMPro), not those packages: written
// from ItemRecipes' callers. Components that hold what the code sets; nothing is drawn and no layout pass runs.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (UnityAction call in calls.ToList()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public sealed class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
        public Selectable selectOnLeft, selectOnRight;
    }

    public class Selectable : Behaviour
    {
        // The event system's current selection.
        public static Selectable selected { get; private set; }
        public Navigation navigation;
        public bool interactable = true;
        public Graphic targetGraphic;
        public void Select() => selected = this;
    }

    // A click invokes onClick.
    public sealed class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        /// <summary>
        /// In this stub, onClick.Invoke runs listeners even when interactable is false, while
        /// Unity's Button ignores clicks and submits when it is inactive or not interactable.
        /// </summary>
        public ButtonClickedEvent onClick = new();
    }

    public sealed class Scrollbar : Selectable { }

    public sealed class ScrollRect : Behaviour
    {
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        /// <summary>
        /// A plain field in this stub, so setting it moves no content, unlike Unity's ScrollRect
        /// property, which repositions the content to match.
        /// </summary>
        public float verticalNormalizedPosition = 1;
        public Scrollbar verticalScrollbar, horizontalScrollbar;
        public RectTransform viewport;
        public ScrollbarVisibility verticalScrollbarVisibility;
        // The viewport keeps the rect it was given: there is no layout pass here.
        public void SetLayoutHorizontal() { }
    }

    public class LayoutGroup : Behaviour { }

    public sealed class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        public bool childControlWidth, childControlHeight, childForceExpandWidth = true, childForceExpandHeight = true;
    }

    public sealed class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public sealed class LayoutElement : Behaviour
    {
        public float minWidth = -1, preferredWidth = -1, flexibleWidth = -1;
        public float minHeight = -1, preferredHeight = -1, flexibleHeight = -1;
    }

    public sealed class CanvasScaler : Behaviour { }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, Center, MidlineLeft, MidlineRight }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum FontStyles { Normal, Bold, Italic }

    public sealed class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        /// <summary>
        /// Setting text in this stub only stores the string, unlike TextMeshPro, which also marks
        /// the mesh and layout for rebuild.
        /// </summary>
        public string text = "";
        public UnityEngine.Object font, fontSharedMaterial;
        public float fontSize = 36, fontSizeMax = 72, fontSizeMin = 18;
        public FontStyles fontStyle;
        public bool enableAutoSizing;
        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;
    }
}
