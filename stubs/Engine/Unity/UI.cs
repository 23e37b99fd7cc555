// Stand-in for Unity's UGUI components (UnityEngine.UI), plain holders without layout or rendering, written for this project's build and tests.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public class Graphic : Behaviour
{
    public Color color = Color.white;
    public bool raycastTarget = true;
    public RectTransform rectTransform => transform as RectTransform;
}

public class MaskableGraphic : Graphic { }

public class Image : MaskableGraphic
{
    public enum Type { Simple, Sliced, Tiled, Filled }
    public Sprite sprite;
    public Type type;
}

public struct Navigation
{
    public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
    public Mode mode;
    public Selectable selectOnUp, selectOnDown, selectOnLeft, selectOnRight;
}

public struct ColorBlock
{
    public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
    public float colorMultiplier, fadeDuration;
}

public class Selectable : Behaviour
{
    public enum Transition { None, ColorTint }
    public Graphic targetGraphic;
    public Transition transition = Transition.ColorTint;
    /// <summary>
    /// Starts as the zero struct, so colors are transparent black and colorMultiplier is 0, whereas
    /// Unity's Selectable starts from ColorBlock.defaultColorBlock.
    /// </summary>
    public ColorBlock colors;
    public Navigation navigation = new() { mode = Navigation.Mode.Automatic };
}

public class Button : Selectable, IPointerClickHandler
{
    public class ButtonClickedEvent : UnityEvent { }
    public ButtonClickedEvent onClick = new();

    /// <summary>
    /// Ignores eventData and has no interactable state, so any pointer button invokes onClick while
    /// the object is active and enabled; Unity's Button reacts only to the left button and only
    /// when interactable.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isActiveAndEnabled) onClick.Invoke();
    }
}

public abstract class LayoutGroup : Behaviour
{
    public RectOffset padding = new();
    public TextAnchor childAlignment;
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing;
    public bool childControlWidth = true, childControlHeight = true, childForceExpandWidth = true, childForceExpandHeight = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

public class GridLayoutGroup : LayoutGroup
{
    public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
    public Vector2 cellSize = new(100f, 100f), spacing;
    public Constraint constraint;
    public int constraintCount = 2;
}

public class LayoutElement : Behaviour
{
    public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1, flexibleWidth = -1, flexibleHeight = -1;
}

public class ScrollRect : Behaviour
{
    public enum MovementType { Unrestricted, Elastic, Clamped }
    public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
    public bool horizontal = true, vertical = true;
    public MovementType movementType = MovementType.Elastic;
    public float scrollSensitivity = 1f;
    public RectTransform viewport, content;
    public Scrollbar verticalScrollbar;
    public ScrollbarVisibility verticalScrollbarVisibility;
    public float verticalNormalizedPosition = 1f;
}

public class Scrollbar : Selectable
{
    public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
    public RectTransform handleRect;
    public Direction direction;
}

public class RectMask2D : Behaviour { }

public class ContentSizeFitter : Behaviour
{
    public enum FitMode { Unconstrained, MinSize, PreferredSize }
    public FitMode verticalFit;
}

public class GraphicRaycaster : Behaviour { }
