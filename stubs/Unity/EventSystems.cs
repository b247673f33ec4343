// Stand-in of Unity's UnityEngine.EventSystems: UIBehaviour, the current EventSystem and the drag callback; for the
// host program and tests, the user's clicks, typing and slides on the open canvases, and the texts those show.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine.EventSystems;

public abstract class UIBehaviour : MonoBehaviour
{
}

public class EventSystem : UIBehaviour
{
    static readonly List<EventSystem> s_systems = new();

    public EventSystem()
    {
        s_systems.Add(this);
    }

    /// <summary>The latest event system that is enabled on an active object; null while there is none.</summary>
    public static EventSystem current
    {
        get
        {
            s_systems.RemoveAll(system => system == null);
            for (int index = s_systems.Count - 1; index >= 0; index--)
                if (s_systems[index].isActiveAndEnabled)
                    return s_systems[index];
            return null;
        }
    }

    internal static void Clear() => s_systems.Clear();

    /// <summary>
    /// The user clicks the button or toggle labelled with that text, the first on the screen (see Find), or the first
    /// after the text <paramref name="after"/> (the first text equal to it, else starting with it): a button is
    /// clicked, a toggle flips. A click needs a current event system, a raycaster on the control's canvas and an
    /// interactable control, as in Unity.
    /// </summary>
    public static void Click(string label, string after = null)
    {
        Dictionary<Selectable, string> captions = Captions();
        (Selectable control, Canvas canvas) = Find<Selectable>(label, control => captions.GetValueOrDefault(control), "button or toggle", after);
        Reach(control, canvas, label);
        if (control is Toggle toggle) toggle.isOn = !toggle.isOn;
        else ((Button)control).onClick.Invoke();
    }

    /// <summary>The user types the text into the input field with that placeholder (or, with none, the label just before
    /// it), then leaves the field, which ends the edit.</summary>
    public static void Type(string hint, string text)
    {
        (TMP_InputField field, Canvas canvas) = Find<TMP_InputField>(hint, FieldLabel, "input field");
        Reach(field, canvas, hint);
        field.text = text;
        field.onEndEdit.Invoke(field.text);
    }

    /// <summary>The user drags the slider with that label (the text just before it) to the value, 0 to 1.</summary>
    public static void Slide(string label, float value)
    {
        (Slider slider, Canvas canvas) = Find<Slider>(label, LabelBefore, "slider");
        Reach(slider, canvas, label);
        slider.value = value;
    }

    /// <summary>What the open canvases show, canvas by canvas, top to bottom: each text with its rich-text tags left
    /// out; empty texts, placeholders of filled fields and anything under a CanvasGroup of alpha 0 are not shown.</summary>
    public static List<string> VisibleTexts()
    {
        List<string> texts = new List<string>();
        foreach ((TMP_Text text, Canvas _) in OnScreen<TMP_Text>())
        {
            string shown = Shown(text).Trim();
            TMP_InputField field = text.GetComponentInParent<TMP_InputField>();
            if (shown.Length > 0 && !(field != null && ReferenceEquals(field.placeholder, text) && field.text.Length > 0))
                texts.Add(shown);
        }
        return texts;
    }

    // The control whose label equals the text (spaces collapsed), else the first whose label starts with it; with
    // after, only the controls that come after that text on the screen.
    static (T, Canvas) Find<T>(string label, Func<T, string> labelOf, string what, string after = null) where T : Selectable
    {
        Dictionary<Component, int> order = new Dictionary<Component, int>();
        foreach ((Component component, Canvas _) in OnScreen<Component>()) order[component] = order.Count;
        int from = -1;
        if (after != null)
        {
            TMP_Text mark = Match(OnScreen<TMP_Text>(), after, text => Shown(text)).Item1
                ?? throw new ArgumentException("no text '" + after + "' on the screen");
            from = order[mark];
        }
        (T, Canvas) found = Match(OnScreen<T>().FindAll(control => order[control.Item1] > from), label, labelOf);
        return found.Item1 != null
            ? found
            : throw new ArgumentException("no " + what + " '" + label + "' on the screen" + (after == null ? string.Empty : " after '" + after + "'"));
    }

    static (T, Canvas) Match<T>(List<(T, Canvas)> candidates, string label, Func<T, string> labelOf) where T : Component
    {
        string wanted = Collapse(label);
        (T, Canvas) prefixed = default;
        foreach ((T candidate, Canvas canvas) in candidates)
        {
            string own = Collapse(labelOf(candidate) ?? string.Empty);
            if (own.Length == 0) continue;
            if (own == wanted) return (candidate, canvas);
            if (prefixed.Item1 == null && own.StartsWith(wanted, StringComparison.Ordinal)) prefixed = (candidate, canvas);
        }
        return prefixed;
    }

    static void Reach(Selectable control, Canvas canvas, string label)
    {
        GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
        if (current == null || raycaster == null || !raycaster.enabled)
            throw new ArgumentException("'" + label + "' takes no clicks (no event system, or no raycaster on its canvas)");
        if (!control.interactable || !control.enabled)
            throw new ArgumentException("'" + label + "' is locked (not interactable)");
    }

    // The shown texts of each button and toggle: its caption, or every text of a row that is itself a button (a button
    // inside such a row has its own).
    static Dictionary<Selectable, string> Captions()
    {
        Dictionary<Selectable, string> captions = new Dictionary<Selectable, string>();
        foreach ((TMP_Text text, Canvas _) in OnScreen<TMP_Text>())
            if (text.GetComponentInParent<Selectable>() is Selectable control && (control is Button || control is Toggle))
                captions[control] = captions.TryGetValue(control, out string before) ? before + " " + Shown(text) : Shown(text);
        return captions;
    }

    static string FieldLabel(TMP_InputField field) =>
        field.placeholder is TMP_Text placeholder && Collapse(Shown(placeholder)).Length > 0 ? Shown(placeholder) : LabelBefore(field);

    // The nearest earlier sibling that is a text: the label a row puts before its control.
    static string LabelBefore(Component control)
    {
        Transform parent = control.transform.parent;
        if (parent == null) return null;
        int index = 0;
        while (parent.GetChild(index) != control.transform) index++;
        for (index--; index >= 0; index--)
        {
            GameObject sibling = parent.GetChild(index).gameObject;
            if (sibling.activeInHierarchy && sibling.GetComponent<TMP_Text>() is TMP_Text text && Collapse(Shown(text)).Length > 0)
                return Shown(text);
        }
        return null;
    }

    // The components of type T that are shown: on active objects under an enabled root canvas, in screen order.
    static List<(T, Canvas)> OnScreen<T>() where T : Component
    {
        List<(T, Canvas)> found = new List<(T, Canvas)>();
        foreach (GameObject root in GameObject.Live.ToArray())
            if (root.transform.parent == null && root.activeInHierarchy && root.GetComponent<Canvas>() is Canvas canvas && canvas.enabled)
                Collect(root, canvas, found);
        return found;
    }

    static void Collect<T>(GameObject gameObject, Canvas canvas, List<(T, Canvas)> found) where T : Component
    {
        if (!gameObject.activeInHierarchy || gameObject.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f) return;
        foreach (T component in gameObject.GetComponents<T>())
            if (!(component is Behaviour behaviour) || behaviour.enabled)
                found.Add((component, canvas));
        for (int index = 0; index < gameObject.transform.childCount; index++)
            Collect(gameObject.transform.GetChild(index).gameObject, canvas, found);
    }

    static string Shown(TMP_Text text) => text.richText ? Regex.Replace(text.text, "<[^<>]+>", string.Empty) : text.text;

    static string Collapse(string text) => Regex.Replace(text, @"\s+", " ").Trim();
}

public interface IDragHandler
{
    void OnDrag(PointerEventData eventData);
}

public class PointerEventData
{
    public PointerEventData(EventSystem eventSystem)
    {
    }

    /// <summary>How far the pointer moved since the last event, in screen pixels.</summary>
    public Vector2 delta { get; set; }
}
