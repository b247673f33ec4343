using UnityEngine;
using UnityEngine.EventSystems;

namespace PeakSentinel.Ui;

/// <summary>Drags its target around, in canvas units, for as long as the mouse is held.</summary>
public sealed class DragHandle : MonoBehaviour, IDragHandler
{
    private RectTransform _target;
    private Canvas _canvas;

    public void Initialize(RectTransform target, Canvas canvas)
    {
        _target = target;
        _canvas = canvas;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The delta is in screen pixels. At scale factor 2, a 20-pixel drag moves the target 10
        // canvas units.
        _target.anchoredPosition += eventData.delta / _canvas.scaleFactor;
    }
}
