// Stand-in for TextMeshPro (TMPro): text and input field holders without rendering, written for this project's build and tests.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro;

public class TMP_FontAsset : ScriptableObject { }

public class TMP_Settings
{
    public static TMP_FontAsset defaultFontAsset { get; set; } = new() { name = "Default" };
}

public enum TextAlignmentOptions { MidlineLeft, Center, TopLeft }

public enum TextOverflowModes { Overflow, Ellipsis }

[Flags]
public enum FontStyles { Normal = 0, Bold = 1, Italic = 2 }

public class TMP_Text : MaskableGraphic
{
    public string text { get; set; } = "";
    public TMP_FontAsset font = TMP_Settings.defaultFontAsset;
    public Material fontSharedMaterial;
    public float fontSize = 36f;
    public FontStyles fontStyle;
    public TextAlignmentOptions alignment;
    public bool enableWordWrapping = true;
    public TextOverflowModes overflowMode;
    public bool richText = true;
    /// <summary>
    /// A rough estimate, not a measurement: 10 characters at the default size of 36 give 10 × 36 ×
    /// 0.5 = 180. TextMeshPro measures the font's actual glyphs.
    /// </summary>
    public float preferredWidth => (text?.Length ?? 0) * fontSize * 0.5f;
}

public class TextMeshProUGUI : TMP_Text { }

public class TMP_InputField : Selectable
{
    public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

    string _text = "";
    bool _focused;
    public RectTransform textViewport;
    public TMP_Text textComponent;
    public Graphic placeholder;
    public LineType lineType;
    public Color caretColor, selectionColor;
    public bool customCaretColor, richText = true;
    public TMP_FontAsset fontAsset;
    public float pointSize;
    public int caretPosition, stringPosition;

    public string text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            if (textComponent != null) textComponent.text = _text;
        }
    }

    public bool isFocused => _focused && isActiveAndEnabled && EventSystem.current != null
                             && EventSystem.current.currentSelectedGameObject == gameObject;

    public void ActivateInputField()
    {
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        _focused = true;
    }

    public void DeactivateInputField() => _focused = false;
}
