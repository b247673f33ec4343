// Stand-in of Unity's TextMeshPro package (TMPro): text components and the input field keep what is set, and the input field
// fires its events as TextMeshPro does; fonts and sprite assets are only held.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro;

public enum TextAlignmentOptions
{
    TopRight = 260,
    Center = 514,
    MidlineLeft = 4097,
    MidlineRight = 4100
}

public enum TextWrappingModes
{
    NoWrap = 0,
    Normal = 1
}

public enum TextOverflowModes
{
    Overflow = 0
}

public enum FontStyles
{
    Normal = 0
}

public abstract class TMP_Asset : ScriptableObject
{
}

public class TMP_FontAsset : TMP_Asset
{
}

public class TMP_Sprite
{
    public string name;
    public float width;
    public float height;
    public float yOffset;
    public float xAdvance;
    public float scale;
    public Sprite sprite;
}

public class TMP_SpriteAsset : TMP_Asset
{
    public Texture spriteSheet { get; set; }

    public Material material { get; set; }

    public List<TMP_Sprite> spriteInfoList { get; set; }

    public void UpdateLookupTables()
    {
    }
}

public static class MaterialReferenceManager
{
    public static void AddSpriteAsset(TMP_SpriteAsset spriteAsset)
    {
    }
}

public static class TMP_Settings
{
    /// <summary>Never null: the overlay builds nothing without a font.</summary>
    public static TMP_FontAsset defaultFontAsset { get; set; } = new TMP_FontAsset { name = "LiberationSans SDF" };
}

public abstract class TMP_Text : MaskableGraphic
{
    /// <summary>What the label shows; the host reads the open window through it.</summary>
    public string text { get; set; } = string.Empty;

    public TMP_FontAsset font { get; set; }

    public float fontSize { get; set; } = 36f;

    public FontStyles fontStyle { get; set; }

    public bool richText { get; set; } = true;

    public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

    public TextOverflowModes overflowMode { get; set; }

    public TextAlignmentOptions alignment { get; set; }

    public float outlineWidth { get; set; }

    public Color32 outlineColor { get; set; }

    public Material fontSharedMaterial { get; set; }

    public void ForceMeshUpdate()
    {
    }
}

public class TextMeshProUGUI : TMP_Text
{
}

public class TMP_InputField : Selectable
{
    public enum LineType
    {
        SingleLine = 0
    }

    public enum ContentType
    {
        IntegerNumber = 2
    }

    public class OnChangeEvent : UnityEvent<string>
    {
    }

    public class SubmitEvent : UnityEvent<string>
    {
    }

    string _text = string.Empty;

    public RectTransform textViewport { get; set; }

    public TMP_Text textComponent { get; set; }

    public Graphic placeholder { get; set; }

    public TMP_FontAsset fontAsset { get; set; }

    public Color caretColor { get; set; }

    public bool customCaretColor { get; set; }

    public Color selectionColor { get; set; }

    public bool richText { get; set; } = true;

    public LineType lineType { get; set; }

    public ContentType contentType { get; set; }

    /// <summary>False unless the host or a test says the user is typing in it.</summary>
    public bool isFocused { get; set; }

    public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

    /// <summary>Fired when editing ends; a test ends an edit with onEndEdit.Invoke(text).</summary>
    public SubmitEvent onEndEdit { get; } = new SubmitEvent();

    /// <summary>Setting it fires onValueChanged when the text changes.</summary>
    public string text
    {
        get => _text;
        set
        {
            string next = value ?? string.Empty;
            if (_text == next) return;
            _text = next;
            ShowText();
            onValueChanged.Invoke(next);
        }
    }

    public void SetTextWithoutNotify(string input)
    {
        _text = input ?? string.Empty;
        ShowText();
    }

    // The text component shows what the field holds, so the window reads the same either way.
    void ShowText()
    {
        if (textComponent != null) textComponent.text = _text;
    }
}
