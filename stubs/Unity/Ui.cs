// Stand-in of Unity's uGUI (UnityEngine.UI): controls keep what is set and fire their events as Unity does;
// layout components only hold their values.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI;

public abstract class Graphic : UIBehaviour
{
    public Color color { get; set; } = Color.white;

    public bool raycastTarget { get; set; } = true;

    public RectTransform rectTransform => transform as RectTransform;
}

public abstract class MaskableGraphic : Graphic
{
}

public class Image : MaskableGraphic
{
    public enum Type
    {
        Sliced = 1
    }

    public Sprite sprite { get; set; }

    public Type type { get; set; }

    public bool preserveAspect { get; set; }
}

public struct SpriteState
{
    public Sprite highlightedSprite { get; set; }

    public Sprite pressedSprite { get; set; }

    public Sprite selectedSprite { get; set; }

    public Sprite disabledSprite { get; set; }
}

public struct Navigation
{
    public enum Mode
    {
        None = 0
    }

    public Mode mode { get; set; }
}

public class Selectable : UIBehaviour
{
    public enum Transition
    {
        SpriteSwap = 2
    }

    public Graphic targetGraphic { get; set; }

    /// <summary>The target graphic when it is an Image.</summary>
    public Image image => targetGraphic as Image;

    /// <summary>
    /// Starts at 0, Unity's None, while a new Unity Selectable uses ColorTint.
    /// </summary>
    public Transition transition { get; set; }

    public SpriteState spriteState { get; set; }

    /// <summary>
    /// Starts with mode None, while a new Unity Selectable has Automatic navigation.
    /// </summary>
    public Navigation navigation { get; set; }

    public bool interactable { get; set; } = true;
}

public class Button : Selectable
{
    public class ButtonClickedEvent : UnityEvent
    {
    }

    /// <summary>A click is onClick.Invoke().</summary>
    public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
}

public class Toggle : Selectable
{
    public class ToggleEvent : UnityEvent<bool>
    {
    }

    bool _isOn = true;

    public Graphic graphic { get; set; }

    public ToggleEvent onValueChanged { get; } = new ToggleEvent();

    /// <summary>Setting it fires onValueChanged, but only when the value changes.</summary>
    public bool isOn
    {
        get => _isOn;
        set
        {
            if (_isOn == value) return;
            _isOn = value;
            // Unity also fades graphic in or out here and applies the toggle group; this stub does
            // neither.
            onValueChanged.Invoke(value);
        }
    }

    public void SetIsOnWithoutNotify(bool value) => _isOn = value;
}

public class Slider : Selectable
{
    public enum Direction
    {
        LeftToRight = 0
    }

    public class SliderEvent : UnityEvent<float>
    {
    }

    float _value;

    public RectTransform fillRect { get; set; }

    public RectTransform handleRect { get; set; }

    public Direction direction { get; set; }

    public SliderEvent onValueChanged { get; } = new SliderEvent();

    /// <summary>Clamped to the slider's range, 0 to 1; setting it fires onValueChanged when it changes.</summary>
    public float value
    {
        get => _value;
        set
        {
            float clamped = Mathf.Clamp01(value);
            if (_value == clamped) return;
            // Unity also moves fillRect and handleRect to match; here they stay as set.
            _value = clamped;
            onValueChanged.Invoke(clamped);
        }
    }

    public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp01(input);
}

public class Scrollbar : Selectable
{
    public enum Direction
    {
        BottomToTop = 2
    }

    public Direction direction { get; set; }

    public RectTransform handleRect { get; set; }
}

public class ScrollRect : UIBehaviour
{
    public enum MovementType
    {
        Clamped = 2
    }

    public enum ScrollbarVisibility
    {
        Permanent = 0
    }

    public RectTransform viewport { get; set; }

    public RectTransform content { get; set; }

    public bool horizontal { get; set; } = true;

    public bool vertical { get; set; } = true;

    /// <summary>
    /// Starts at 0, Unity's Unrestricted, while a new Unity ScrollRect is Elastic.
    /// </summary>
    public MovementType movementType { get; set; }

    public float scrollSensitivity { get; set; } = 1f;

    public Scrollbar verticalScrollbar { get; set; }

    public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

    /// <summary>0 is the bottom of the content, 1 the top; held as set.</summary>
    public float verticalNormalizedPosition { get; set; } = 1f;
}

public class LayoutElement : UIBehaviour
{
    public float minWidth { get; set; } = -1f;

    public float minHeight { get; set; } = -1f;

    public float preferredWidth { get; set; } = -1f;

    public float preferredHeight { get; set; } = -1f;

    public float flexibleWidth { get; set; } = -1f;

    public float flexibleHeight { get; set; } = -1f;
}

public abstract class LayoutGroup : UIBehaviour
{
    public RectOffset padding { get; set; } = new RectOffset();

    public TextAnchor childAlignment { get; set; }
}

public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
{
    public float spacing { get; set; }

    public bool childControlWidth { get; set; }

    public bool childControlHeight { get; set; }

    public bool childForceExpandWidth { get; set; } = true;

    public bool childForceExpandHeight { get; set; } = true;
}

public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
{
}

public class ContentSizeFitter : UIBehaviour
{
    public enum FitMode
    {
        PreferredSize = 2
    }

    public FitMode horizontalFit { get; set; }

    public FitMode verticalFit { get; set; }
}

public class CanvasScaler : UIBehaviour
{
    public enum ScaleMode
    {
        ScaleWithScreenSize = 1
    }

    public ScaleMode uiScaleMode { get; set; }

    public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);

    public float matchWidthOrHeight { get; set; }
}

public class GraphicRaycaster : UIBehaviour
{
}

public class RectMask2D : UIBehaviour
{
}

public static class LayoutRebuilder
{
    /// <summary>No layout runs here.</summary>
    public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
    {
    }
}
