using System;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevToolsUnlocked
{
    // Builds UI without an asset bundle: the font usually comes from the game's own chat, and the
    // sprites are copied from the game's pause menu, so everything looks the same.
    internal static class UiKit
    {
        public static TMP_FontAsset Font;
        public static Material FontMaterial;

        public static Color Text = new Color(0.93f, 0.93f, 0.90f);
        public static Color TextDim = new Color(0.93f, 0.93f, 0.90f, 0.55f);
        public static Color Danger = new Color(1f, 0.45f, 0.38f);
        public static Color Accent = new Color(1f, 0.82f, 0.30f);
        public static Color PanelColor = new Color(0.07f, 0.08f, 0.10f, 0.96f);
        public static Color SectionColor = new Color(1f, 1f, 1f, 0.05f);

        static Sprite _buttonSprite;
        static Image.Type _buttonType = Image.Type.Sliced;
        static readonly Color ButtonText = new Color(0.93f, 0.93f, 0.90f);
        static readonly ColorBlock ButtonColors = new ColorBlock
        {
            normalColor = new Color(0.20f, 0.23f, 0.29f, 1f),
            highlightedColor = new Color(0.30f, 0.35f, 0.44f, 1f),
            pressedColor = new Color(0.45f, 0.38f, 0.16f, 1f),
            selectedColor = new Color(0.20f, 0.23f, 0.29f, 1f),
            disabledColor = new Color(0.14f, 0.15f, 0.18f, 0.6f),
            colorMultiplier = 1f,
            fadeDuration = 0.08f
        };

        static Sprite _inputSprite;
        static Image.Type _inputType = Image.Type.Sliced;
        static readonly Color InputColor = new Color(0.03f, 0.035f, 0.05f, 0.85f);

        public const float RowHeight = 40f;
        public const float FontSize = 22f;
        public const float SmallFont = 17f;

        public static bool FoundGameStyle { get; private set; }

        // Borrow the look of the game's own chat and pause menu.
        public static void Resolve()
        {
            if (FoundGameStyle) return;
            try
            {
                var chat = Get<ChatManager>(typeof(ChatManager), "_instance", null);
                var message = Get<TextMeshProUGUI>(typeof(ChatManager), "_messageText", chat);
                if (message != null && message.font != null)
                {
                    Font = message.font;
                    // The shared material is taken together with its font, since a TMP material is
                    // tied to that font's atlas.
                    FontMaterial = message.fontSharedMaterial;
                }

                if (Font == null) Font = TMP_Settings.defaultFontAsset;

                var input = Get<TMP_InputField>(typeof(ChatManager), "_chatInputField", chat);
                var inputGraphic = input != null ? input.GetComponent<Image>() : null;
                if (inputGraphic != null && inputGraphic.sprite != null)
                {
                    _inputSprite = inputGraphic.sprite;
                    // A sprite with a border is drawn sliced so its corners keep their shape at
                    // any size. Without a border, slicing would do nothing, so the game's own
                    // image type is kept.
                    _inputType = inputGraphic.sprite.border != Vector4.zero ? Image.Type.Sliced : inputGraphic.type;
                }

                var pause = Get<PauseManager>(typeof(PauseManager), "_instance", null);
                var mainMenu = Get<GameObject>(typeof(PauseManager), "_mainMenuButton", pause);
                var button = mainMenu != null ? mainMenu.GetComponentInChildren<Button>(true) : null;
                if (button != null)
                {
                    var graphic = button.targetGraphic as Image ?? button.GetComponent<Image>();
                    if (graphic != null && graphic.sprite != null)
                    {
                        _buttonSprite = graphic.sprite;
                        _buttonType = graphic.sprite.border != Vector4.zero ? Image.Type.Sliced : graphic.type;
                    }

                    var text = button.GetComponentInChildren<TextMeshProUGUI>(true);
                    // This runs only if the chat had no font and the TMP default font asset is
                    // also missing, because the fallback above has already filled Font.
                    if (Font == null && text != null && text.font != null) Font = text.font;

                    // This is set only when a pause-menu button is found. Until then every call
                    // reads the chat again, and the font may be replaced.
                    FoundGameStyle = true;
                    Plugin.Log.LogInfo("Panel style from the game: font " + (Font?.name) + ", button sprite " + (_buttonSprite?.name ?? "none") + ", input sprite " + (_inputSprite?.name ?? "none"));
                }
            }
            catch (Exception e)
            {
                // A partial read is kept. Font and the sprites may still be null, and every
                // builder falls back when they are.
                Plugin.Log.LogWarning("Could not read the game's UI style: " + e.Message);
            }
        }

        static T Get<T>(Type type, string field, object instance) where T : class
        {
            var f = AccessTools.Field(type, field);
            // An instance field needs an instance. A missing ChatManager or PauseManager therefore
            // gives null down the chain instead of throwing.
            if (f == null || (!f.IsStatic && instance == null)) return null;
            return f.GetValue(f.IsStatic ? null : instance) as T;
        }

        public static RectTransform Rect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform)) { layer = 5 }; // UI layer
            // With false, the new element keeps its local position and scale instead of being
            // offset by the parent's world transform.
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static void Stretch(RectTransform rt, float left = 0f, float bottom = 0f, float right = 0f, float top = 0f)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(left, bottom);
            // Right and top are insets, so they are negated. For example, Stretch(rt, 10, 4, 10,
            // 4) gives offsetMin (10, 4) and offsetMax (-10, -4).
            rt.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// A negative argument leaves that setting unchanged. Min is set equal to preferred so a
        /// layout can't shrink the element below it.
        /// </summary>
        public static LayoutElement Size(Component c, float width = -1f, float height = -1f, float flexWidth = -1f, float flexHeight = -1f)
        {
            var le = c.GetComponent<LayoutElement>() ?? c.gameObject.AddComponent<LayoutElement>();
            if (width >= 0f) le.preferredWidth = le.minWidth = width;
            if (height >= 0f) le.preferredHeight = le.minHeight = height;
            if (flexWidth >= 0f) le.flexibleWidth = flexWidth;
            if (flexHeight >= 0f) le.flexibleHeight = flexHeight;
            return le;
        }

        public static Image Panel(Transform parent, string name, Color color)
        {
            var img = Rect(name, parent).gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        public static HorizontalLayoutGroup Row(Transform parent, float height = RowHeight, float spacing = 6f)
        {
            var group = Rect("Row", parent).gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = spacing;
            group.childControlWidth = group.childControlHeight = true;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = true;
            group.childAlignment = TextAnchor.MiddleLeft;
            if (height > 0) Size(group, height: height, flexHeight: 0f);
            return group;
        }

        public static VerticalLayoutGroup Column(Transform parent, float spacing = 6f, RectOffset padding = null)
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
            var l = Rect("Label", parent).gameObject.AddComponent<TextMeshProUGUI>();
            if (Font != null) l.font = Font;
            if (FontMaterial != null) l.fontSharedMaterial = FontMaterial;
            l.fontSize = size;
            l.color = color ?? Text;
            l.alignment = align;
            l.enableWordWrapping = wrap;
            l.overflowMode = wrap ? TextOverflowModes.Overflow : TextOverflowModes.Ellipsis;
            // Labels don't catch pointer events, so hover and clicks over a button's text reach
            // the button's image.
            l.raycastTarget = false;
            l.richText = true;
            l.text = text;
            return l;
        }

        public static Button Button(Transform parent, string text, Action onClick, float width = -1f, Color? textColor = null, string hint = null)
        {
            // The white base lets the ColorBlock tints show as set, because tinting multiplies
            // them with the graphic's color.
            var image = Panel(parent, "Button", Color.white);
            image.sprite = _buttonSprite;
            image.type = _buttonSprite != null ? _buttonType : Image.Type.Simple;
            // The button stays inactive while its Button component is set up, so the component's
            // Awake and OnEnable run only after the colors, transition and navigation are in
            // place.
            image.gameObject.SetActive(false);

            var b = image.gameObject.AddComponent<Button>();
            b.targetGraphic = image;
            b.transition = Selectable.Transition.ColorTint;
            b.colors = ButtonColors;
            var nav = b.navigation;
            // With navigation off, keyboard and gamepad input never move the selection onto these
            // controls.
            nav.mode = Navigation.Mode.None;
            b.navigation = nav;
            if (onClick != null)
            {
                b.onClick.AddListener(() => onClick());
            }

            image.gameObject.SetActive(true);

            var label = Label(image.transform, text, FontSize, textColor ?? ButtonText, TextAlignmentOptions.Center);
            Stretch(label.rectTransform, 8f, 0f, 8f);
            if (width > 0f) Size(b, width: width);
            else Size(b, label.preferredWidth + 28f);
            if (hint != null) Hint(b, hint);
            return b;
        }

        public static void SetButtonText(Button button, string text, Color? color = null)
        {
            var label = button.GetComponentInChildren<TextMeshProUGUI>(true);
            if (label == null) return;
            label.text = text;
            if (color != null) label.color = color.Value;
        }

        public static TMP_InputField Input(Transform parent, string placeholder, float width = -1f)
        {
            var image = Panel(parent, "Input", InputColor);
            image.sprite = _inputSprite;
            image.type = _inputSprite != null ? _inputType : Image.Type.Simple;

            var go = image.gameObject;
            // As with buttons, the field is built while inactive so TMP_InputField wakes only once
            // its viewport, text, placeholder and font are assigned.
            go.SetActive(false);

            var area = Rect("Text Area", go.transform);
            Stretch(area, 10f, 4f, 10f, 4f);
            // RectMask2D clips text that scrolls past the padded area.
            area.gameObject.AddComponent<RectMask2D>();

            // The placeholder is added before the text so the typed text draws on top of it.
            var ph = Label(area, placeholder, FontSize, TextDim);
            ph.fontStyle = FontStyles.Italic;
            Stretch(ph.rectTransform);

            var text = Label(area, "", FontSize);
            Stretch(text.rectTransform);

            var field = go.AddComponent<TMP_InputField>();
            field.textViewport = area;
            field.textComponent = text;
            field.placeholder = ph;
            field.targetGraphic = image;
            field.lineType = TMP_InputField.LineType.SingleLine;
            field.caretColor = Text;
            field.customCaretColor = true;
            field.selectionColor = new Color(1f, 0.82f, 0.3f, 0.35f);
            // Rich text is off so typed tags appear literally.
            field.richText = false;
            if (Font != null) field.fontAsset = Font;
            field.pointSize = FontSize;
            var nav = field.navigation;
            nav.mode = Navigation.Mode.None;
            field.navigation = nav;
            go.SetActive(true);

            if (width > 0f) Size(field, width: width);
            else Size(field, flexWidth: 1f);
            return field;
        }

        // A scrolling column with a visible bar on the right. Returns the column inside it.
        public static RectTransform Scroll(Transform parent, out ScrollRect scroll)
        {
            var container = Panel(parent, "Scroll", SectionColor);
            Size(container, flexWidth: 1f, flexHeight: 1f);

            scroll = container.gameObject.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            // One wheel notch scrolls about one row.
            scroll.scrollSensitivity = RowHeight;

            var viewport = Rect("Viewport", container.transform);
            // The 14-unit right inset leaves room for the 10-unit scrollbar plus a 4-unit gap.
            Stretch(viewport, 0f, 0f, 14f, 0f);
            viewport.gameObject.AddComponent<RectMask2D>();

            var content = Rect("Content", viewport);
            // Anchored to the top with a top pivot, the content grows downward while the fitter
            // sets its height from its children.
            content.anchorMin = new Vector2(0f, 1f);
            content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            content.offsetMin = content.offsetMax = Vector2.zero;
            var layout = content.gameObject.AddComponent<VerticalLayoutGroup>();
            layout.spacing = 6f;
            layout.padding = new RectOffset(10, 10, 10, 10);
            layout.childControlWidth = layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var bar = Panel(container.transform, "Scrollbar", new Color(0f, 0f, 0f, 0.3f));
            var barRect = bar.rectTransform;
            // The bar hugs the right edge at full height and is 10 units wide.
            barRect.anchorMin = new Vector2(1f, 0f);
            barRect.anchorMax = Vector2.one;
            barRect.pivot = new Vector2(1f, 0.5f);
            barRect.sizeDelta = new Vector2(10f, 0f);
            barRect.anchoredPosition = Vector2.zero;

            var area = Rect("Sliding Area", barRect);
            Stretch(area);
            var handle = Panel(area, "Handle", new Color(1f, 1f, 1f, 0.35f));
            Stretch(handle.rectTransform);

            var scrollbar = bar.gameObject.AddComponent<Scrollbar>();
            scrollbar.handleRect = handle.rectTransform;
            scrollbar.targetGraphic = handle;
            // BottomToTop matches the ScrollRect's vertical position, where 0 is the bottom and 1
            // is the top.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            var nav = scrollbar.navigation;
            nav.mode = Navigation.Mode.None;
            scrollbar.navigation = nav;

            scroll.viewport = viewport;
            scroll.content = content;
            scroll.verticalScrollbar = scrollbar;
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            return content;
        }

        public static GridLayoutGroup Grid(Transform parent, float cellWidth, int columns, float cellHeight = RowHeight)
        {
            var grid = Rect("Grid", parent).gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(cellWidth, cellHeight);
            grid.spacing = new Vector2(6f, 6f);
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // The grid does not size its cells to fit. It needs columns × cellWidth plus 6 for
            // each gap, so 3 columns of 100 need 312.
            grid.constraintCount = columns;
            return grid;
        }

        public static void Hint(Component c, string text)
        {
            var hint = c.gameObject.GetComponent<HoverHint>() ?? c.gameObject.AddComponent<HoverHint>();
            hint.Text = text;
        }

        // Reliable content reset: children still alive for a frame would count toward the layout size.
        public static void Clear(Transform t)
        {
            // Destroy only takes effect at the end of the frame, so each child is also deactivated
            // at once to take it out of the layout now.
            for (var i = t.childCount - 1; i >= 0; i--)
            {
                var child = t.GetChild(i).gameObject;
                child.SetActive(false);
                UnityEngine.Object.Destroy(child);
            }
        }
    }

    internal class HoverHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public string Text;

        public void OnPointerEnter(PointerEventData eventData) => DevPanel.SetHint(Text);
        /// <summary>
        /// Leaving always clears the hint, whichever control set it.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) => DevPanel.SetHint(null);
    }

    internal class DragMove : MonoBehaviour, IDragHandler
    {
        public RectTransform Target;
        public Canvas Canvas;

        public void OnDrag(PointerEventData e)
        {
            // The pointer delta is in screen pixels and is divided into canvas units. At scale 2,
            // a 20-pixel drag moves the panel 10 units.
            Target.anchoredPosition += e.delta / Canvas.scaleFactor;
        }
    }

    internal class DragResize : MonoBehaviour, IDragHandler
    {
        public RectTransform Target;
        public Canvas Canvas;
        public Vector2 Min = new Vector2(860f, 520f);

        public void OnDrag(PointerEventData e)
        {
            // Dragging down gives a negative y delta, which is negated so the height grows.
            var size = Target.sizeDelta + new Vector2(e.delta.x, -e.delta.y) / Canvas.scaleFactor;
            // Each axis is clamped on its own, so the panel never gets smaller than Min, which
            // defaults to 860 × 520.
            Target.sizeDelta = Vector2.Max(size, Min);
        }
    }
}
