// Stand-in of the game's environment components that move characters (their per-step methods are patched):
// AntiSphere, WindChillZone, PlayerMoveZone, VenusFlyTrap, WaterfallTrigger and ScoutCannon; and
// ClimbModifierSurface, a surface that changes the cost of climbing it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The anti-gravity sphere: the characters inside float.</summary>
public class AntiSphere : MonoBehaviour
{
    public float radius = 10f;

    /// <summary>The characters inside the sphere at the last physics step.</summary>
    public List<Character> ACTIVE_CHARACTERS = new List<Character>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        ACTIVE_CHARACTERS.Clear();
        foreach (Character character in Character.AllCharacters)
        {
            if (character != null && (character.Center - transform.position).sqrMagnitude <= radius * radius)
            {
                ACTIVE_CHARACTERS.Add(character);
            }
        }
    }
}

/// <summary>A zone of cold wind that blows characters about while it is active.</summary>
public class WindChillZone : MonoBehaviour
{
    public bool windActive;

    public Bounds windZoneBounds;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
    }
}

/// <summary>A zone that pushes the characters inside it.</summary>
public class PlayerMoveZone : MonoBehaviour
{
    public Bounds zoneBounds;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
    }
}

/// <summary>The carnivorous plant: it holds the nearest character within reach.</summary>
public class VenusFlyTrap : MonoBehaviour
{
    public float reach = 2f;

    private Character _targetPlayer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        _targetPlayer = null;
        float nearest = reach * reach;
        foreach (Character character in Character.AllCharacters)
        {
            if (character == null)
            {
                continue;
            }
            float distance = (character.Center - transform.position).sqrMagnitude;
            if (distance <= nearest)
            {
                nearest = distance;
                _targetPlayer = character;
            }
        }
    }
}

/// <summary>A waterfall's trigger; a ragdolling one knocks over whoever stands in it.</summary>
public class WaterfallTrigger : MonoBehaviour
{
    public bool ragdoll;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnTriggerStay(Collider other)
    {
    }
}

/// <summary>The scout cannon: it shoots the character in it up the mountain.</summary>
public class ScoutCannon : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPCA_LaunchTarget(int targetID)
    {
    }
}

public class ClimbModifierSurface : MonoBehaviour
{
    public float staminaUsageMultiplier = 1f;
}
