// Stand-in of Unity's UnityEngine.EventSystems: UIBehaviour, the current EventSystem and the drag callback.
using System.Collections.Generic;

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
