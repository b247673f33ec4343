using System.Collections.Generic;
using UnityEngine;

namespace PeakSentinel.Detection;

/// <summary>
/// Remembers the item actions last noted for a holder, so an effect on them
/// within a few seconds can be put down to one of those actions.
/// </summary>
public sealed class CookingEchoes
{
    const float EchoSeconds = 3f;

    private readonly Dictionary<Character, (float At, ItemAction[] Actions)> _echoes = new();

    public void Note(Character holder, ItemAction[] actions)
    {
        // Each note replaces the holder's earlier actions, so only the latest batch can explain an
        // effect.
        if (holder != null && actions != null) _echoes[holder] = (Time.time, actions);
    }

    public bool Explains<T>(Character victim) where T : ItemAction
    {
        // An echo older than 3 seconds explains nothing. A match needs a noted action of type T or
        // a type derived from it.
        if (victim == null || !_echoes.TryGetValue(victim, out var echo) || Time.time - echo.At > EchoSeconds) return false;

        foreach (var action in echo.Actions)
            if (action is T) return true;

        return false;
    }
}
