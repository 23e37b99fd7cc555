/*
 * Builds the dev panel's widgets from uGUI and TextMeshPro objects styled like the game's windows.
 * Resolve uses reflection on ChatManager and PauseManager to read the chat text, the chat field
 * and the pause-menu button, and keeps their font and sprites in static fields. The factory
 * methods read those fields, so widgets built before Resolve succeeds get the TextMeshPro default
 * font and plain coloured rectangles. Every widget starts from Rect and is placed by Stretch, Size
 * and the layout groups. HoverHint, DragMove and DragResize are small pointer handlers attached to
 * widgets.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevToolsUnlocked;

/// <summary>
/// Building blocks for the panel, in the same look as the game's own windows: the
/// font, the buttons of the pause menu and the chat field.
/// All of them are resolved from the game's live UI in Resolve, with safe fallbacks.
/// </summary>
internal static class UiKit
{
    public static TMP_FontAsset Font;
    public static Material FontMaterial;
    /// <summary>
    /// Set only when the pause-menu button is found. Once true, Resolve returns at once; until then
    /// every call tries again.
    /// </summary>
    public static bool FoundGameStyle { get; private set; }

    private static Sprite _buttonSprite;
    /// <summary>
    /// The slicing types are used only together with a non-null sprite, so their defaults matter
    /// only if a sprite is found.
    /// </summary>
    private static Image.Type _buttonType = Image.Type.Sliced;
    private static Sprite _inputSprite;
    private static Image.Type _inputType = Image.Type.Sliced;

    public static Color Text = new(0.93f, 0.93f, 0.9f);
    public static Color TextDim = new(0.93f, 0.93f, 0.9f, 0.55f);
    public static Color Danger = new(1f, 0.45f, 0.38f);
    public static Color Accent = new(1f, 0.82f, 0.3f);

    public static Color PanelColor = new(0.07f, 0.08f, 0.1f, 0.96f);
    public static Color SectionColor = new(1f, 1f, 1f, 0.05f);

    private static readonly Color ButtonText = new(0.93f, 0.93f, 0.9f);
    /// <summary>
    /// Tints applied over a white button image, so this block alone sets the button colours.
    /// </summary>
    private static readonly ColorBlock ButtonColors = new()
    {
        normalColor = new(0.2f, 0.23f, 0.29f, 1f),
        highlightedColor = new(0.3f, 0.35f, 0.44f, 1f),
        pressedColor = new(0.45f, 0.38f, 0.16f, 1f),
        selectedColor = new(0.2f, 0.23f, 0.29f, 1f),
        disabledColor = new(0.14f, 0.15f, 0.18f, 0.6f),
        colorMultiplier = 1f, fadeDuration = 0.08f
    };

    private static readonly Color InputColor = new(0.03f, 0.035f, 0.05f, 0.85f);
    public const float RowHeight = 40f;
    public const float FontSize = 22f;
    public const float SmallFont = 17f;

    /// <summary>Borrow the font, the button look and the chat field from the open game UI.</summary>
    public static void Resolve()
    {
        if (FoundGameStyle) return;
        try
        {
            // The static _instance is read with a null instance and then serves as the target for
            // the instance fields. If it is null, Get returns null for those fields and the
            // fallbacks below apply.
            ChatManager chat = Get<ChatManager>(typeof(ChatManager), "_instance", null);
            TextMeshProUGUI chatText = Get<TextMeshProUGUI>(typeof(ChatManager), "_messageText", chat);
            if (chatText != null && chatText.font != null)
            {
                Font = chatText.font;
                FontMaterial = chatText.fontSharedMaterial;
            }
            if (Font == null) Font = TMP_Settings.defaultFontAsset;

            // the chat field's frame sprite and its slicing
            TMP_InputField field = Get<TMP_InputField>(typeof(ChatManager), "_chatInputField", chat);
            Image edge = field != null ? field.GetComponent<Image>() : null;
            if (edge != null && edge.sprite != null)
            {
                _inputSprite = edge.sprite;
                // A sprite with a border is always drawn sliced so its corners keep their size
                // when the field is resized; otherwise the source image's own type is copied.
                _inputType = edge.sprite.border != Vector4.zero ? Image.Type.Sliced : edge.type;
            }

            PauseManager pause = Get<PauseManager>(typeof(PauseManager), "_instance", null);
            GameObject mainMenu = Get<GameObject>(typeof(PauseManager), "_mainMenuButton", pause);
            Button button = mainMenu != null ? mainMenu.GetComponentInChildren<Button>(true) : null;
            if (button != null)
            {
                Image face = button.targetGraphic as Image ?? button.GetComponent<Image>();
                if (face != null && face.sprite != null)
                {
                    _buttonSprite = face.sprite;
                    _buttonType = face.sprite.border != Vector4.zero ? Image.Type.Sliced : face.type;
                }
                TextMeshProUGUI text = button.GetComponentInChildren<TextMeshProUGUI>(true);
                // The button's font is used only when neither the chat text nor the TextMeshPro
                // default supplied one.
                if (Font == null && text != null && text.font != null) Font = text.font;
                // The style counts as found even if the button had no sprite, and then Resolve
                // does not try again.
                FoundGameStyle = true;
                Plugin.Log.LogInfo($"Panel style from the game: font {Font?.name}, button sprite {_buttonSprite?.name ?? "none"}, input sprite {_inputSprite?.name ?? "none"}");
            }
        }
        catch (System.Exception e)
        {
            // Only a warning: FoundGameStyle stays false, so the next call retries.
            Plugin.Log.LogWarning($"Could not read the game's UI style: {e.Message}");
        }
    }

    /// <summary>
    /// Returns null when the field does not exist, when it is an instance field and no instance was
    /// given, or when its value is not a T.
    /// </summary>
    private static T Get<T>(Type type, string field, object instance) where T : class
    {
        System.Reflection.FieldInfo f = HarmonyLib.AccessTools.Field(type, field);
        if (f == null || (!f.IsStatic && instance == null)) return null;
        return f.GetValue(f.IsStatic ? null : instance) as T;
    }

    public static RectTransform Rect(string name, Transform parent)
    {
        // Layer 5 is Unity's built-in UI layer.
        var go = new GameObject(name, typeof(RectTransform)) { layer = 5 };
        // Passing false keeps the local transform values, so new widgets are laid out relative to
        // the parent.
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    /// <summary>
    /// Anchors fill the parent and the four insets are given as positive distances; right and top
    /// are negated because offsetMax points outward, e.g. right 14 gives offsetMax.x of -14.
    /// </summary>
    public static void Stretch(RectTransform rt, float left = 0, float bottom = 0, float right = 0, float top = 0)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(left, bottom);
        rt.offsetMax = new Vector2(-right, -top);
    }

    /// <summary>
    /// A value of -1 leaves that setting untouched. A width or height sets both the preferred and
    /// the minimum size, so layout groups won't shrink the element below it. An existing
    /// LayoutElement is reused.
    /// </summary>
    public static LayoutElement Size(Component c, float width = -1, float height = -1, float flexWidth = -1, float flexHeight = -1)
    {
        LayoutElement le = c.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
        if (width >= 0) le.preferredWidth = le.minWidth = width;
        if (height >= 0) le.preferredHeight = le.minHeight = height;
        if (flexWidth >= 0) le.flexibleWidth = flexWidth;
        if (flexHeight >= 0) le.flexibleHeight = flexHeight;
        return le;
    }

    public static Image Panel(Transform parent, string name, Color color)
    {
        var img = Rect(name, parent).gameObject.AddComponent<Image>();
        img.color = color;
        return img;
    }

    public static HorizontalLayoutGroup Row(Transform parent, float height = RowHeight, float spacing = 6)
    {
        var group = Rect("Row", parent).gameObject.AddComponent<HorizontalLayoutGroup>();
        group.spacing = spacing;
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = false;
        group.childForceExpandHeight = true;
        group.childAlignment = TextAnchor.MiddleLeft;
        // A fixed height with flexHeight 0 stops the parent column from stretching the row. A
        // height of zero or less leaves the row's height to the layout.
        if (height > 0) Size(group, height: height, flexHeight: 0);
        return group;
    }

    public static VerticalLayoutGroup Column(Transform parent, float spacing = 6, RectOffset padding = null)
    {
        var group = Rect("Column", parent).gameObject.AddComponent<VerticalLayoutGroup>();
        group.spacing = spacing;
        group.padding = padding ?? new RectOffset();
        group.childControlWidth = group.childControlHeight = true;
        group.childForceExpandWidth = true;
        group.childForceExpandHeight = false;
        return group;
    }

    public static TextMeshProUGUI Label(Transform parent, string text, float size = FontSize, Color? color = null,
        TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft, bool wrap = false)
    {
        var tmp = Rect("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
        if (Font != null) tmp.font = Font;
        if (FontMaterial != null) tmp.fontSharedMaterial = FontMaterial;
        tmp.fontSize = size;
        tmp.color = color ?? Text;
        tmp.alignment = align;
        tmp.enableWordWrapping = wrap;
        // Unwrapped text is cut off with an ellipsis. Labels ignore raycasts so they don't catch
        // clicks or hover meant for the button or row beneath them.
        tmp.overflowMode = wrap ? TextOverflowModes.Overflow : TextOverflowModes.Ellipsis;
        tmp.raycastTarget = false;
        tmp.richText = true;
        tmp.text = text;
        return tmp;
    }

    public static Button Button(Transform parent, string text, Action onClick, float width = -1, Color? textColor = null, string hint = null)
    {
        // the button look of the game's pause menu
        var bg = Panel(parent, "Button", Color.white);
        bg.sprite = _buttonSprite;
        bg.type = _buttonSprite != null ? _buttonType : Image.Type.Simple;
        // While the object is inactive, the new Button's Awake and OnEnable wait until
        // reactivation, after its colours, target and navigation are set.
        bg.gameObject.SetActive(false);
        var button = bg.gameObject.AddComponent<Button>();
        button.targetGraphic = bg;
        button.transition = Selectable.Transition.ColorTint;
        button.colors = ButtonColors;
        Navigation nav = button.navigation;
        // With no navigation, arrow keys and gamepad input don't move selection between panel
        // widgets.
        nav.mode = Navigation.Mode.None;
        button.navigation = nav;
        if (onClick != null) button.onClick.AddListener(() => onClick());
        bg.gameObject.SetActive(true);
        TextMeshProUGUI label = Label(bg.transform, text, FontSize, textColor ?? ButtonText, TextAlignmentOptions.Center);
        Stretch(label.rectTransform, left: 8, right: 8);
        if (width > 0) Size(button, width: width);
        else Size(button, width: label.preferredWidth + 28);
        if (hint != null) Hint(button, hint);
        return button;
    }

    /// <summary>Change an already built button's text and colour.</summary>
    public static void SetButtonText(Button button, string text, Color? color = null)
    {
        TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
        if (label == null) return;
        label.text = text;
        if (color.HasValue) label.color = color.Value;
    }

    public static TMP_InputField Input(Transform parent, string placeholder, float width = -1)
    {
        // the field look of the game's own chat window
        var bg = Panel(parent, "Input", InputColor);
        bg.sprite = _inputSprite;
        bg.type = _inputSprite != null ? _inputType : Image.Type.Simple;
        GameObject go = bg.gameObject;
        // Deactivated for the same reason, so the TMP_InputField starts with its viewport, text
        // and placeholder already wired.
        go.SetActive(false);
        RectTransform area = Rect("Text Area", go.transform);
        Stretch(area, left: 10, bottom: 4, right: 10, top: 4);
        // Clips long input to the area inside the 10 by 4 padding.
        area.gameObject.AddComponent<RectMask2D>();
        TextMeshProUGUI ph = Label(area, placeholder, FontSize, TextDim);
        ph.fontStyle = FontStyles.Italic;
        Stretch(ph.rectTransform);
        TextMeshProUGUI txt = Label(area, "");
        Stretch(txt.rectTransform);
        var field = go.AddComponent<TMP_InputField>();
        field.textViewport = area;
        field.textComponent = txt;
        field.placeholder = ph;
        field.targetGraphic = bg;
        field.lineType = TMP_InputField.LineType.SingleLine;
        field.caretColor = Text;
        field.customCaretColor = true;
        field.selectionColor = new Color(1f, 0.82f, 0.3f, 0.35f);
        // Typed tags are shown literally instead of being formatted.
        field.richText = false;
        if (Font != null) field.fontAsset = Font;
        field.pointSize = FontSize;
        Navigation nav = field.navigation;
        nav.mode = Navigation.Mode.None;
        field.navigation = nav;
        go.SetActive(true);
        if (width > 0) Size(field, width: width);
        else Size(field, flexWidth: 1);
        return field;
    }

    /// <summary>A scroll area for a long list, returning its content transform.</summary>
    public static RectTransform Scroll(Transform parent, out ScrollRect scroll)
    {
        Image bg = Panel(parent, "Scroll", SectionColor);
        Size(bg, flexWidth: 1, flexHeight: 1);
        scroll = bg.gameObject.AddComponent<ScrollRect>();
        scroll.horizontal = false;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        // One wheel notch scrolls by about one row.
        scroll.scrollSensitivity = RowHeight;
        RectTransform viewport = Rect("Viewport", bg.transform);
        // The 14-unit right inset leaves room for the 10-wide scrollbar plus a 4-unit gap.
        Stretch(viewport, 0, 0, right: 14);
        viewport.gameObject.AddComponent<RectMask2D>();
        RectTransform content = Rect("Content", viewport);
        // Content is anchored to the viewport's top with a top pivot, so as the size fitter grows
        // it to the column's preferred height, it extends downward, and Clamped scrolling stops at
        // both ends.
        content.anchorMin = new Vector2(0, 1);
        content.anchorMax = Vector2.one;
        content.pivot = new Vector2(0.5f, 1);
        content.offsetMin = content.offsetMax = Vector2.zero;
        VerticalLayoutGroup col = content.gameObject.AddComponent<VerticalLayoutGroup>();
        col.spacing = 6;
        col.padding = new RectOffset(10, 10, 10, 10);
        col.childControlWidth = col.childControlHeight = true;
        col.childForceExpandWidth = true;
        col.childForceExpandHeight = false;
        content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        Image sbBg = Panel(bg.transform, "Scrollbar", new Color(0, 0, 0, 0.3f));
        RectTransform sbRt = sbBg.rectTransform;
        sbRt.anchorMin = new Vector2(1, 0);
        sbRt.anchorMax = Vector2.one;
        sbRt.pivot = new Vector2(1, 0.5f);
        // Anchored to the right edge over the full height, with a width of 10 from sizeDelta.
        sbRt.sizeDelta = new Vector2(10, 0);
        sbRt.anchoredPosition = Vector2.zero;
        RectTransform sliding = Rect("Sliding Area", sbRt);
        Stretch(sliding);
        Image handle = Panel(sliding, "Handle", new Color(1f, 1f, 1f, 0.35f));
        Stretch(handle.rectTransform);
        var scrollbar = sbBg.gameObject.AddComponent<Scrollbar>();
        scrollbar.handleRect = handle.rectTransform;
        scrollbar.targetGraphic = handle;
        // BottomToTop matches the ScrollRect's vertical position, where 1 is the top.
        scrollbar.direction = Scrollbar.Direction.BottomToTop;
        Navigation nav = scrollbar.navigation;
        nav.mode = Navigation.Mode.None;
        scrollbar.navigation = nav;

        scroll.viewport = viewport;
        scroll.content = content;
        scroll.verticalScrollbar = scrollbar;
        // Permanent keeps the scrollbar visible even when the content fits.
        scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
        return content;
    }

    public static GridLayoutGroup Grid(Transform parent, float cellWidth, int columns, float cellHeight = RowHeight)
    {
        var grid = Rect("Grid", parent).gameObject.AddComponent<GridLayoutGroup>();
        // Cells have a fixed size and the column count is fixed, so the number of rows follows the
        // child count: 7 children in 3 columns make 3 rows.
        grid.cellSize = new Vector2(cellWidth, cellHeight);
        grid.spacing = new Vector2(6, 6);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = columns;
        return grid;
    }

    public static void Hint(Component c, string text)
    {
        // Reuses an existing HoverHint, so a second call replaces the text.
        HoverHint h = c.gameObject.GetComponent<HoverHint>() ?? c.gameObject.AddComponent<HoverHint>();
        h.Text = text;
    }

    public static void Clear(Transform t)
    {
        // Runs backwards because children are removed by index. Deactivating first takes each
        // child out of layout and view at once, since Destroy only takes effect at the end of the
        // frame.
        for (int i = t.childCount - 1; i >= 0; i--)
        {
            GameObject go = t.GetChild(i).gameObject;
            go.SetActive(false);
            UnityEngine.Object.Destroy(go);
        }
    }
}

/// <summary>Shows a hint in the shared bar when the pointer rests on a row or a tool.</summary>
internal class HoverHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public string Text;
    /// <summary>
    /// Entering shows this text in the shared bar and leaving clears it with null.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) => DevPanel.SetHint(Text);
    public void OnPointerExit(PointerEventData eventData) => DevPanel.SetHint(null);
}

/// <summary>Moves the window with its top bar, keeping it on the screen.</summary>
internal class DragMove : MonoBehaviour, IDragHandler
{
    public RectTransform Target;
    public Canvas Canvas;

    public void OnDrag(PointerEventData e)
    {
        // The pointer delta is in screen pixels; dividing by the scale factor turns it into canvas
        // units.
        Target.anchoredPosition += e.delta / Canvas.scaleFactor;
        KeepOnScreen(Target);
    }

    /// <summary>
    /// The number of pixels of the window that must stay on screen at the left, right and bottom.
    /// </summary>
    private const float Margin = 80f;

    /// <summary>Keep at least a part of the given window visible, in anchored units of its own canvas.</summary>
    public static void KeepOnScreen(RectTransform window)
    {
        // World corners are treated as screen pixels. Index 0 is bottom-left, 1 top-left and 2
        // top-right. A right edge under 80 pushes the window right and a left edge past width
        // minus 80 pushes it left. A top above the screen pushes it down and a top under 80 pushes
        // it up. For example, a right edge at x 30 gives a 50-pixel push, which is 25 units at
        // scale 2.
        if (window == null) return;
        Canvas canvas = window.GetComponentInParent<Canvas>();
        float scale = canvas != null ? canvas.scaleFactor : 1f;
        Vector3[] corners = new Vector3[4];
        window.GetWorldCorners(corners);
        Vector2 push = Vector2.zero;
        if (corners[2].x < Margin) push.x = Margin - corners[2].x;
        else if (corners[0].x > Screen.width - Margin) push.x = Screen.width - Margin - corners[0].x;
        if (corners[1].y > Screen.height) push.y = Screen.height - corners[1].y;
        else if (corners[1].y < Margin) push.y = Margin - corners[1].y;
        if (push != Vector2.zero) window.anchoredPosition += push / scale;
    }
}

/// <summary>Grows or shrinks the window from its bottom right corner.</summary>
internal class DragResize : MonoBehaviour, IDragHandler
{
    public RectTransform Target;
    public Canvas Canvas;
    public Vector2 Min = new Vector2(860, 520);

    public void OnDrag(PointerEventData e)
    {
        // The y delta is negated because dragging down reports a negative y and should make the
        // window taller. Vector2.Max clamps each axis to Min, so the size never drops below 860 by
        // 520. The position moves by the pivot's share of the change, so the top left corner stays.
        Vector2 size = Target.sizeDelta + new Vector2(e.delta.x, -e.delta.y) / Canvas.scaleFactor;
        Vector2 before = Target.sizeDelta;
        Target.sizeDelta = Vector2.Max(size, Min);
        Target.anchoredPosition += Vector2.Scale(Target.sizeDelta - before, new Vector2(Target.pivot.x, Target.pivot.y - 1));
    }
}
